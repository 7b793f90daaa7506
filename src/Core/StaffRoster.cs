/*
 * Builds a fixed-size staff roster from a run seed and caches it, so every call with the same seed
 * returns the same people. ForRun is the single source: CreateStranger and NoteFor both go through
 * it, so either one can rebuild the cache when passed a different seed. CreatePerson draws one
 * card while enforcing unique names, IDs and photo looks through sets its caller fills beforehand.
 * The department table supplies each card's department name, ID prefix and candidate notes.
 */
using System;
using System.Collections.Generic;
using Project.Data;
using Project.UI;
using UnityEngine;

namespace Project.Core
{
    /// <summary>
    /// The facility's staff — named card people other than the scientists.
    /// Generated once per run from the seed: three are dealt to each night and
    /// get a shift slot, the rest stay off tonight's list. Each carries one
    /// generated "why am I here tonight" reason, so the records sheet has an
    /// answer for every ordinary person.
    /// </summary>
    public static class StaffRoster
    {
        /// <summary>
        /// ShiftPlanGenerator.Build deals the first three shuffled members to tonight. With eight
        /// members, five remain available as off-list forgery sources.
        /// </summary>
        public const int RosterSize = 8;

        public class Member
        {
            public IDCardData Card;
            public string Note;
        }

        public struct Department
        {
            public string Name;
            public string Prefix;
            public string[] Notes;
        }

        /// <summary>
        /// Each entry's Prefix forms card IDs such as "MNT-123". One of its Notes is picked per
        /// member and shown on the records sheet.
        /// </summary>
        public static readonly Department[] Departments =
        {
            new Department { Name = "Maintenance", Prefix = "MNT", Notes = new[]
            {
                "HVAC and generator maintenance.",
                "Ventilation shaft inspection.",
                "Plumbing repairs, lower level."
            }},
            new Department { Name = "Logistics", Prefix = "LOG", Notes = new[]
            {
                "Medical crate delivery clearance.",
                "Food stock inventory for containment.",
                "Night freight intake."
            }},
            new Department { Name = "Security", Prefix = "SEC", Notes = new[]
            {
                "Senior security escort for containment.",
                "Perimeter patrol, east fence.",
                "Armory inventory check."
            }},
            new Department { Name = "Medical", Prefix = "MED", Notes = new[]
            {
                "Night medic. Cell block health checks.",
                "Staff health screening.",
                "Sedative supply restock."
            }},
            new Department { Name = "Laboratory", Prefix = "LAB", Notes = new[]
            {
                "Lab technician. Sample transport.",
                "Tissue sample cataloguing.",
                "Centrifuge calibration."
            }},
            new Department { Name = "Engineering", Prefix = "ENG", Notes = new[]
            {
                "Door actuator diagnostics.",
                "Power grid load testing.",
                "Freight elevator service."
            }},
            new Department { Name = "Communications", Prefix = "COM", Notes = new[]
            {
                "Radio relay maintenance.",
                "Night switchboard operator.",
                "Antenna array inspection."
            }},
            new Department { Name = "Custodial", Prefix = "CUS", Notes = new[]
            {
                "Night cleaning, upper floor.",
                "Waste disposal, cell block.",
                "Corridor decontamination."
            }}
        };

        private static readonly string[] MaleNames =
        {
            "Marcus", "Viktor", "Jonas", "Tomas", "Daniel", "Peter", "Henrik", "Anton",
            "Mehmet", "Carlos", "Dmitri", "Owen", "Frank", "Leon", "Stefan", "Ivan",
            "Hugo", "Emil", "Rafael", "Kenji", "Samuel", "Gregor", "Nikolai", "Bruno"
        };

        private static readonly string[] FemaleNames =
        {
            "Elena", "Ayla", "Sarah", "Ingrid", "Maria", "Nadia", "Clara", "Hannah",
            "Zeynep", "Lucia", "Irina", "Greta", "Monika", "Rosa", "Vera", "Yuki",
            "Alma", "Judith", "Petra", "Olga"
        };

        private static readonly string[] Surnames =
        {
            "Vance", "Keller", "Demir", "Brandt", "Reyes", "Kline", "Holt", "Novak",
            "Fischer", "Lindqvist", "Morales", "Petrov", "Hart", "Kowalski", "Yilmaz",
            "Duarte", "Becker", "Sato", "Okafor", "Marsh", "Volkov", "Larsen", "Moreau",
            "Kaplan", "Weiss", "Hale", "Brennan", "Arslan", "Costa", "Nyberg", "Vogel",
            "Haddad"
        };

        /// <summary>
        /// Only the most recent seed is cached. Asking for a different seed rebuilds the roster and
        /// discards the old one.
        /// </summary>
        private static int cachedSeed;
        private static List<Member> cachedRoster;

        /// <summary>
        /// On a cache hit the same list instance is returned, so a caller that reorders it changes
        /// the cache. ShiftPlanGenerator.Build copies it before shuffling.
        /// </summary>
        public static List<Member> ForRun(int seed)
        {
            if (cachedRoster != null && cachedSeed == seed)
            {
                return cachedRoster;
            }

            // A fixed formula over the seed makes the roster reproducible for a restored run.
            // Loading scientists below draws no numbers, so it does not shift this sequence.
            var random = new System.Random((seed * 486187739) + 1013);
            var usedNames = new HashSet<string>();
            var usedIds = new HashSet<string>();
            var usedLooks = new HashSet<string>();

            // The scientists' looks are reserved, so no staff member shares
            // a scientist's face.
            foreach (ScientistDataSO scientist in Resources.LoadAll<ScientistDataSO>("Scientists"))
            {
                if (scientist != null && scientist.IdentityData != null)
                {
                    // Scientist looks enter usedLooks before any staff member is created, so every
                    // staff face check also counts against them.
                    usedLooks.Add(IDPhotoGenerator.SignatureForName(scientist.IdentityData.EmployeeName));
                }
            }

            var roster = new List<Member>();

            // Colours walk around the hue wheel (golden-angle steps): two
            // people next to each other never read as the same colour.
            float hue = (float)random.NextDouble();
            for (int i = 0; i < RosterSize; i++)
            {
                // The department is redrawn independently per member, so two members can share
                // one. Example: i = 2 and a draw of 7 give (2 + 7) % 8 = 1, which is Logistics.
                Department dept = Departments[(i + random.Next(Departments.Length)) % Departments.Length];

                // 0.381966 is the golden-angle share of a full turn. Starting at hue 0.9, the
                // steps go 0.281966, then 0.663932, and so on. Saturation falls in 0.55–0.90 and
                // value in 0.75–1.0.
                hue = (hue + 0.381966f) % 1f;
                Color color = Color.HSVToRGB(hue, 0.55f + ((float)random.NextDouble() * 0.35f), 0.75f + ((float)random.NextDouble() * 0.25f));

                IDCardData card = CreatePerson(random, dept, color, usedNames, usedIds, usedLooks);
                roster.Add(new Member
                {
                    Card = card,
                    Note = dept.Notes[random.Next(dept.Notes.Length)]
                });
            }

            // The cache is written only after the whole roster is built, so a partly built list is
            // never returned.
            cachedSeed = seed;
            cachedRoster = roster;
            return roster;
        }

        /// <summary>An off-rule person with a made-up number (impostor source).</summary>
        public static IDCardData CreateStranger(System.Random random, int seed)
        {
            // The exclusion sets are seeded from roster members only, so a stranger never repeats
            // a roster name, ID or face. The caller's random drives the draw, so the stranger
            // depends on that sequence as well as the seed.
            List<Member> taken = ForRun(seed);
            var usedNames = new HashSet<string>();
            var usedIds = new HashSet<string>();
            var usedLooks = new HashSet<string>();
            foreach (Member member in taken)
            {
                usedNames.Add(member.Card.EmployeeName);
                usedIds.Add(member.Card.EmployeeId);

                // A stranger never shares a roster member's look.
                usedLooks.Add(IDPhotoGenerator.Signature(member.Card.PhotoSeed, member.Card.Gender));
            }

            Department dept = Departments[random.Next(Departments.Length)];
            Color color = Color.HSVToRGB((float)random.NextDouble(), 0.6f, 0.9f);
            return CreatePerson(random, dept, color, usedNames, usedIds, usedLooks);
        }

        /// <summary>
        /// Linear search over the cached roster. Any ID not on it falls back to the generic
        /// clearance line.
        /// </summary>
        public static string NoteFor(int seed, string employeeId)
        {
            foreach (Member member in ForRun(seed))
            {
                if (member.Card.EmployeeId == employeeId)
                {
                    return member.Note;
                }
            }

            return "Standard facility clearance.";
        }

        /// <summary>ID prefix for a department name.</summary>
        public static string PrefixFor(string departmentName)
        {
            foreach (Department dept in Departments)
            {
                if (dept.Name == departmentName)
                {
                    return dept.Prefix;
                }
            }

            return "STF";
        }

        /// <summary>
        /// Each do-while redraws until HashSet.Add succeeds, which both tests for a duplicate and
        /// reserves the value for later calls sharing the same set. There are 24×32 male and 20×32
        /// female name combinations, and 900 numbers per ID prefix.
        /// </summary>
        private static IDCardData CreatePerson(
            System.Random random,
            Department dept,
            Color color,
            HashSet<string> usedNames,
            HashSet<string> usedIds,
            HashSet<string> usedLooks)
        {
            bool female = random.Next(2) == 0;

            string name;
            do
            {
                string first = female
                    ? FemaleNames[random.Next(FemaleNames.Length)]
                    : MaleNames[random.Next(MaleNames.Length)];
                name = first + " " + Surnames[random.Next(Surnames.Length)];
            }
            while (!usedNames.Add(name));

            string id;
            do
            {
                id = $"{dept.Prefix}-{random.Next(100, 1000)}";
            }
            while (!usedIds.Add(id));

            // Up to 40 tries for a face nobody else in the set wears.
            int photoSeed = 0;
            // If all 40 draws collide, the last photoSeed is kept anyway and the card is still
            // created.
            for (int attempt = 0; attempt < 40; attempt++)
            {
                photoSeed = IDPhotoGenerator.MakeSeed(random.Next(1, int.MaxValue), female);

                if (usedLooks.Add(IDPhotoGenerator.Signature(photoSeed, string.Empty)))
                {
                    break;
                }
            }

            return IDCardData.Create(
                name,
                id,
                dept.Name,
                string.Empty,
                color,
                photoSeed);
        }
    }
}
