using System;
using System.Collections.Generic;
using System.Text;
using Project.Data;
using UnityEngine;

namespace Project.Core
{
    /// <summary>
    /// Generates one day's schedule + personnel database at runtime, so each
    /// playthrough gets a different mix of visitors.
    ///
    /// Roles per day:
    ///   * scientists    — two on the first night, three after. Full identity
    ///     data, matches the database.
    ///   * 3 normal      — ordinary staff from the run's roster, cards match the
    ///     database.
    ///   * forged cards  — one on night one, one or two on night two, two from
    ///     night three. They come from a stranger, someone off tonight's list,
    ///     or a forged copy of a card of tonight's staff.
    ///
    /// Skinwalkers can also hide INSIDE a real visitor's identity
    /// (ScheduleNPCType.SkinwalkerDisguised): one on night one, two on night
    /// two, three from night three. Night one only uses the inside-double kind.
    /// </summary>
    public static class ShiftPlanGenerator
    {
        /// <summary>
        /// Folder under a Resources directory holding the scientist assets for Resources.LoadAll.
        /// </summary>
        private const string ScientistResourcePath = "Scientists";

        // Shifted minutes count from the start of the shift.
        private const int FirstArrivalMinute = 10;
        /// <summary>
        /// The 500 minutes between the first and the last arrival are what the per-event spacing
        /// divides.
        /// </summary>
        private const int LastArrivalMinute = 510;
        private const int LatestDepartureMinute = 660;
        private const int TaskJitterMinutes = 30;

        // A new run = a fresh seed: a different cast and arrival order each
        // playthrough.
        private static int runSeed;

        /// <summary>
        /// Fresh-night salt: each attempt reshuffles who comes and when,
        /// without changing the run seed.
        /// </summary>
        private static int attemptSalt;

        /// <summary>
        /// Zero means no run has started yet, so the first read starts one.
        /// </summary>
        public static int RunSeed
        {
            get
            {
                if (runSeed == 0)
                {
                    NewRun();
                }

                return runSeed;
            }
        }

        public static void NewRun()
        {
            // Range's int upper bound is exclusive, so the seed is never zero and never reads as
            // unset. A new run also drops any attempt salt, so night one replays from the seed
            // alone.
            runSeed = UnityEngine.Random.Range(1, int.MaxValue);
            attemptSalt = 0;
        }

        /// <summary>Reshuffle tonight without changing the run seed.</summary>
        public static void NewAttempt()
        {
            // Only the per-night random reads the salt. The scientist rotation and the staff
            // roster depend on the run seed alone, so a retry keeps the same cast and reshuffles
            // the night.
            attemptSalt = UnityEngine.Random.Range(1, int.MaxValue);
        }

        /// <summary>Used by a save to reproduce this playthrough exactly.</summary>
        public static void RestoreRun(int seed)
        {
            // Zero is the unset marker, so it leaves the current seed in place.
            if (seed != 0)
            {
                runSeed = seed;
            }
        }

        public class DayPlan
        {
            public DailyScheduleSO Schedule;
            public PersonnelDatabaseSO Database;
        }

        /// <summary>
        /// Returns null when no scientist assets exist, so the caller keeps its schedule asset. The
        /// same seed, day and salt give the same plan.
        /// </summary>
        public static DayPlan Build(int day, DailyScheduleSO baseSchedule)
        {
            ScientistDataSO[] pool = Resources.LoadAll<ScientistDataSO>(ScientistResourcePath);
            // Sorting by name makes the seeded shuffle independent of the order the assets load
            // in.
            Array.Sort(pool, delegate (ScientistDataSO a, ScientistDataSO b)
            {
                return string.CompareOrdinal(a.name, b.name);
            });

            if (pool.Length == 0)
            {
                Debug.LogWarning("[SHIFT PLAN] Resources/Scientists altında bilim insanı yok; takvim asset'i kullanılacak.");
                return null;
            }

            string date = GameCalendar.DateForDay(day);
            // Run, day and salt are mixed into one seed for everything random tonight.
            var random = new System.Random((RunSeed * 31) + (day * 7919) + (attemptSalt * 104729));

            // Who works which night.
            var rotation = new List<ScientistDataSO>(pool);
            // This random gets the run seed alone, so the rotation order is the same every night
            // of a run.
            Shuffle(rotation, new System.Random(RunSeed));

            int scientistTonight = day <= 1 ? 2 : 3;
            var scientists = new List<ScientistDataSO>();
            // Each night slides one step along the rotation, wrapping by modulo. Day 1 takes
            // entries 0 and 1; day 3 takes 2, 3 and 4. Day 0 or less counts as day 1.
            int offset = Mathf.Max(0, day - 1);
            for (int i = 0; i < scientistTonight; i++)
            {
                scientists.Add(rotation[(offset + i) % rotation.Count]);
            }

            // Personnel database: the run's staff roster, dealt three to
            // tonight; the rest stay off tonight's list.
            var roster = new List<StaffRoster.Member>(StaffRoster.ForRun(RunSeed));
            Shuffle(roster, random);
            // Needs at least three roster members. With RosterSize 8, five stay off tonight's
            // list.
            var normalPeople = roster.GetRange(0, 3);
            var offRoster = roster.GetRange(3, roster.Count - 3);

            var visits = new List<Visit>();
            foreach (ScientistDataSO scientist in scientists)
            {
                visits.Add(new Visit
                {
                    Card = scientist.IdentityData.Clone(date),
                    Scientist = scientist,
                    Type = ScheduleNPCType.Scientist
                });
            }

            foreach (StaffRoster.Member person in normalPeople)
            {
                visits.Add(new Visit
                {
                    Card = person.Card.Clone(date),
                    Type = ScheduleNPCType.NormalPerson
                });
            }

            // Only the real visitors are shuffled; forged cards and hidden doubles are inserted
            // into this order afterwards.
            Shuffle(visits, random);

            // Forged cards: one on night one, one or two on night two, two
            // from night three.
            int skinwalkerTonight = day >= 3 ? 2 : (day == 2 ? 1 + random.Next(2) : 1);

            // On night one this single disguise is always an inside double.
            int hiddenTonight = Mathf.Clamp(day, 1, 3); // one on night one, three from night three
            int eventCount = visits.Count + skinwalkerTonight + hiddenTonight;
            // Counts planned events, but exit swaps add none. Night one: 2 + 3 + 1 + 1 = 7 events,
            // 500 / 7 = 71 minutes apart.
            int spacing = 500 / eventCount;

            var events = new List<Visit>(visits);
            var badCards = new StringBuilder();
            for (int i = 0; i < skinwalkerTonight; i++)
            {
                IDCardData card = MakeBadCard(random, normalPeople, offRoster, day, date, out string description);
                badCards.Append(" [" + card.EmployeeName + ": " + description + "]");

                var bad = new Visit
                {
                    Card = card,
                    Type = ScheduleNPCType.NormalPerson
                };

                // The upper bound is exclusive, so Count + 1 lets a forged card land at the very
                // end.
                int position = random.Next(events.Count + 1);
                events.Insert(position, bad);
            }

            // Hidden Skinwalkers wear a real visitor's paperwork, in one of
            // three ways:
            //   - inside double: appears shortly after the real person;
            //   - replaces:      the real person never arrives tonight;
            //   - exit swap:     the real visitor is swapped when leaving.
            var replacedEvents = new List<(Visit original, Visit clone)>();
            // Disguises are drawn from real visitors only. Each source is used at most once
            // because the loop walks distinct shuffled entries.
            var disguiseSources = new List<Visit>(visits);
            Shuffle(disguiseSources, random);

            var disguiseLog = new StringBuilder();
            for (int i = 0; i < hiddenTonight && i < disguiseSources.Count; i++)
            {
                Visit source = disguiseSources[i];
                // The cast depends on the enum order InsideDouble, Replacement, ExitSwap.
                DisguiseKind kind = (DisguiseKind)(day <= 1 ? 0 : random.Next(3));
                disguiseLog.Append($" {source.Card.EmployeeName} ({kind})");

                if (kind == DisguiseKind.ExitSwap)
                {
                    // An exit swap adds no event. It only flags the real visitor's arrival entry.
                    source.SwapsAtExit = true;
                    continue;
                }

                var hidden = new Visit
                {
                    Card = source.Card.Clone(date),
                    Scientist = source.Scientist,
                    Type = ScheduleNPCType.SkinwalkerDisguised
                };

                if (kind == DisguiseKind.Replacement)
                {
                    // The real person never arrives: replace their own slot.
                    int slot = events.IndexOf(source);
                    // The real person loses their event and so gets no arrival entry. They stay in
                    // visits, so the database still lists them.
                    events[slot] = hidden;
                    // Times are assigned only below, so the pair is fixed up after the arrival
                    // loop.
                    replacedEvents.Add((source, hidden)); // time resolved later
                }
                else
                {
                    // Also appears: shortly after their own slot — maybe while
                    // the original is still there (the twin situation).
                    int after = events.IndexOf(source) + 1;
                    // The double lands zero to two places after the source, capped so it can also
                    // be appended at the end.
                    int pos = random.Next(after, Mathf.Min(after + 3, events.Count + 1));
                    events.Insert(pos, hidden);
                }
            }

            // Debug answer key: names tonight's hidden Skinwalkers and forged cards.
            Debug.Log($"<color=#ff8855>[SHIFT PLAN]</color> Day {day} gizlenmis Skinwalker:{disguiseLog} | sahte kartlar:{badCards}");

            // Arrivals: evenly spaced with a little jitter.
            var arrivals = new List<ScheduleEntry>();
            // Keyed by Visit reference, since Visit overrides no equality.
            var arrivalOf = new Dictionary<Visit, int>();
            for (int i = 0; i < events.Count; i++)
            {
                int arrival = FirstArrivalMinute + (spacing * i) + random.Next(-8, 9);
                // Jitter can push the first arrival under minute 10 (10 - 8 = 2), so the clamp
                // pulls it back.
                arrival = Mathf.Clamp(arrival, FirstArrivalMinute, LastArrivalMinute);

                arrivalOf[events[i]] = arrival;
                // Only real visitors leave. Forged cards and hidden doubles get -1, meaning no
                // departure.
                int departure = visits.Contains(events[i])
                    ? Mathf.Min(arrival + random.Next(90, 221), LatestDepartureMinute)
                    : -1;
                events[i].Departure = departure;

                arrivals.Add(MakeArrival(events[i], arrival, departure));
            }

            // Replacements: the real person's record takes the clone's arrival
            // time, and both share one departure.
            foreach ((Visit original, Visit clone) in replacedEvents)
            {
                // Arrivals still hold one entry per event in event order, so the clone's index is
                // also its entry's index.
                int slot = events.IndexOf(clone);
                // The replaced person has no event of their own. Their record borrows the clone's
                // time, so every visit has an arrival for sorting and for the database.
                arrivalOf[original] = arrivalOf[clone];
                original.Departure = Mathf.Min(arrivalOf[clone] + random.Next(90, 221), LatestDepartureMinute);
                clone.Departure = original.Departure;
                // The clone's entry was built with departure -1 and has to be rebuilt with the
                // shared departure.
                arrivals[slot] = MakeArrival(clone, arrivalOf[clone], clone.Departure);
            }

            // Non-arrival events from the schedule asset, shifted by up to
            // half an hour.
            if (baseSchedule != null)
            {
                foreach (ScheduleEntry entry in baseSchedule.Entries)
                {
                    // Identity-check entries are skipped because the arrival entries above replace
                    // them.
                    if (entry == null || entry.EventType == ScheduleEventType.NPCArrival)
                    {
                        continue;
                    }

                    // The shifted time stays between minute 10 and minute 570 of the shift.
                    MinuteToClock(
                        Mathf.Clamp(ToShift(entry.TriggerHour, entry.TriggerMinute) + random.Next(-TaskJitterMinutes, TaskJitterMinutes + 1),
                            FirstArrivalMinute, 570),
                        out int hour, out int minute);
                    arrivals.Add(entry.WithTime(hour, minute));
                }
            }

            // Sorting by shift minutes puts times after midnight after evening ones. List.Sort is
            // not stable, so entries on the same minute may come in either order.
            arrivals.Sort(delegate (ScheduleEntry a, ScheduleEntry b)
            {
                return ToShift(a.TriggerHour, a.TriggerMinute).CompareTo(ToShift(b.TriggerHour, b.TriggerMinute));
            });

            var schedule = ScriptableObject.CreateInstance<DailyScheduleSO>();
            schedule.name = $"Schedule_Day{day}_Run";
            schedule.Configure(day, arrivals);

            var sortedVisits = new List<Visit>(visits);
            // Every visit has an arrivalOf entry: from its own event or from its replacement
            // clone.
            sortedVisits.Sort(delegate (Visit a, Visit b)
            {
                return arrivalOf[a].CompareTo(arrivalOf[b]);
            });

            // Researcher line: scientists carry their specialization; ordinary
            // staff get their roster note.
            var records = new List<PersonnelRecord>();
            foreach (Visit visit in sortedVisits)
            {
                // Records are built only from real visitors, so forged cards and hidden doubles
                // never appear in the database.
                string researcher = visit.Scientist != null
                    ? visit.Scientist.Specialization
                    : StaffRoster.NoteFor(RunSeed, visit.Card.EmployeeId);

                records.Add(new PersonnelRecord(
                    visit.Card,
                    researcher,
                    Clock(arrivalOf[visit]),
                    Clock(visit.Departure)));
            }

            var database = ScriptableObject.CreateInstance<PersonnelDatabaseSO>();
            database.name = $"PersonnelDatabase_Day{day}_Run";
            database.SetRecords(records);

            return new DayPlan { Schedule = schedule, Database = database };
        }

        private sealed class Visit
        {
            public IDCardData Card;
            public ScientistDataSO Scientist; // null for everyone who isn't a scientist
            public ScheduleNPCType Type;
            /// <summary>
            /// -1 means no departure time.
            /// </summary>
            public int Departure = -1;
            public bool SwapsAtExit; // swapped when leaving
        }

        /// <summary>
        /// Order matters: Build casts random.Next(3) to this enum.
        /// </summary>
        private enum DisguiseKind
        {
            InsideDouble, // appears in addition to the real person
            Replacement,  // the real person never shows; this one takes the slot
            ExitSwap      // swapped when leaving
        }
        /// <summary>
        /// A negative departure yields an entry without a departure, with end time 0:00.
        /// </summary>
        private static ScheduleEntry MakeArrival(Visit visit, int arrival, int departure)
        {
            MinuteToClock(arrival, out int at, out int atMinute);

            int end = 0;
            int endMinute = 0;
            if (departure >= 0)
            {
                MinuteToClock(departure, out end, out endMinute);
            }

            return ScheduleEntry.CreateArrival(
                at,
                atMinute,
                visit.Type,
                visit.Card,
                visit.Scientist,
                departure >= 0,
                end,
                endMinute,
                visit.SwapsAtExit);
        }

        private static IDCardData MakeBadCard(
            System.Random random,
            List<StaffRoster.Member> todaysStaff,
            List<StaffRoster.Member> offRoster,
            int day,
            string date,
            out string description)
        {
            // One in five is a whole wrong person (a stranger or someone not
            // on tonight's list); the rest forge a card of tonight's staff.
            if (random.Next(5) == 0)
            {
                // An empty off-roster list forces a stranger, so offRoster is never indexed when
                // empty.
                bool stranger = offRoster.Count == 0 || random.Next(2) == 0;
                IDCardData fake = stranger
                    ? StaffRoster.CreateStranger(random, RunSeed).Clone(date)
                    : offRoster[random.Next(offRoster.Count)].Card.Clone(date);

                description = stranger ? "kayitsiz kisi" : "bu gece listede yok";
                return fake;
            }

            // Tonight's staff always holds three people here, so the index is valid.
            StaffRoster.Member holder = todaysStaff[random.Next(todaysStaff.Count)];
            return CardForgery.Forge(holder.Card.Clone(date), day, random, out description);
        }

        private static void Shuffle<T>(List<T> list, System.Random random)
        {
            // Fisher–Yates: each element swaps with a random index at or below it.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int swapIndex = random.Next(i + 1);
                T swap = list[swapIndex];
                list[swapIndex] = list[i];
                list[i] = swap;
            }
        }

        private static string Clock(int shiftMinute)
        {
            if (shiftMinute < 0)
            {
                return string.Empty;
            }

            MinuteToClock(shiftMinute, out int hour, out int minute);
            return $"{hour:D2}:{minute:D2}";
        }

        /// <summary>
        /// Example with a 22:00 start: shift minute 130 gives 1450 % 1440 = 10, which is 00:10.
        /// </summary>
        private static void MinuteToClock(int shiftMinute, out int hour, out int minute)
        {
            // Shifted minutes count from the start of the shift (21:00 without a TimeManager).
            TimeManager time = TimeManager.Instance;
            int startMinutes = 21 * 60;

            if (time != null)
            {
                string start = time.FormatShiftMinutes(0);
                // Reads the start back from the clock's "HH:MM" text, characters 0–1 and 3–4. Any
                // other shape keeps 21:00.
                if (start.Length >= 5 && int.TryParse(start.Substring(0, 2), out int h) && int.TryParse(start.Substring(3, 2), out int m))
                {
                    startMinutes = (h * 60) + m;
                }
            }

            int total = (startMinutes + shiftMinute) % 1440;
            hour = total / 60;
            minute = total % 60;
        }

        private static int ToShift(int hour, int minute)
        {
            TimeManager time = TimeManager.Instance;
            // The fallback uses the same 21:00 start as MinuteToClock, so the two convert back and
            // forth consistently.
            return time != null
                ? time.ToShiftMinutes(hour, minute)
                : ((hour * 60) + minute - (21 * 60) + 1440) % 1440;
        }
    }
}
