/*
 * Produces an altered copy of an ID card and a short "before>after" summary of what was altered.
 * Forge picks one or two fault kinds from a pool that depends on the day and passes each one to
 * Apply. Apply sends it to a string mutator (Typo, ChangeDigits, SwapDigits, LookalikeDigit,
 * ChangePrefix, OtherDepartment, WrongDate) or to a photo change, and builds the new card through
 * With. Apply returns null when a fault has nothing to work on in this card. Repeated or failed
 * picks are retried within a fixed number of attempts. If none succeeds, an ID digit change is
 * forced so that at least one change is recorded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Project.Data;
using Project.UI;
using UnityEngine;
using Random = System.Random;

namespace Project.Core
{
    /// <summary>
    /// Gün ilerledikçe kimlik kartlarına sızan basit sahtecilik. Gerçek veri değişmiyor; bu sınıf
    /// yalnızca karttaki yansımayı değiştiriyor. Yapılan değişiklikler kısa bir özetle döndürülür.
    /// </summary>
    public static partial class CardForgery
    {
        /// <summary>
        /// Kinds of alteration that Apply handles. The three Date members share one branch, and
        /// this order is the order of AllFaults, which random picks index into.
        /// </summary>
        private enum Fault
        {
            NameTypo,
            IdDigits,
            IdSwap,
            IdLookalike,
            IdPrefix,
            DateDay,
            DateMonth,
            DateYear,
            Department,
            DepartmentTypo,
            PhotoSilhouette,
            PhotoColor
        }

        /// <summary>
        /// Pool for day 1 and earlier. It leaves out IdLookalike, IdPrefix, DateMonth,
        /// DepartmentTypo and PhotoColor.
        /// </summary>
        private static readonly Fault[] BasicFaults =
        {
            Fault.NameTypo,
            Fault.IdDigits,
            Fault.IdSwap,
            Fault.DateDay,
            Fault.DateYear,
            Fault.Department,
            Fault.PhotoSilhouette
        };

        /// <summary>
        /// Every Fault value, used from day 2 onward. Forge draws a uniform index into this array,
        /// so each kind has the same chance per draw.
        /// </summary>
        private static readonly Fault[] AllFaults = (Fault[])Enum.GetValues(typeof(Fault));

        /// <summary>
        /// Maps a lowercase letter to the letters it may be replaced with by the substitution typo.
        /// Any letter not found here, after lowering, falls back to the vowels in ApplyTypo.
        /// </summary>
        private static readonly Dictionary<char, string> Lookalikes = new()
        {
            { 'a', "oe" }, { 'b', "dh" }, { 'c', "eo" }, { 'd', "b" }, { 'e', "ca" }, { 'f', "t" },
            { 'g', "q" }, { 'h', "nb" }, { 'i', "lj" }, { 'j', "i" }, { 'k', "h" }, { 'l', "it" },
            { 'm', "n" }, { 'n', "mhr" }, { 'o', "ac" }, { 'p', "q" }, { 'q', "g" }, { 'r', "n" },
            { 's', "z" }, { 't', "fl" }, { 'u', "vn" }, { 'v', "u" }, { 'w', "v" }, { 'y', "v" }, { 'z', "s" }
        };

        /// <summary>
        /// Digits that have a letter counterpart. LookalikeDigit only touches digits listed here,
        /// so an ID whose digits are all 3, 4, 7 or 9 gets no lookalike fault.
        /// </summary>
        private static readonly Dictionary<char, char> DigitLookalikes = new()
        {
            { '0', 'O' }, { '1', 'I' }, { '2', 'Z' }, { '5', 'S' }, { '8', 'B' }, { '6', 'G' }
        };

        /// <param name="day">Şu anki iş günü (1, 1. gün).</param>
        /// <param name="summary">İş Emri'nde gösterilecek kısa özet ("isim harfi, sicil rakamı").</param>
        public static IDCardData Forge(IDCardData real, int day, Random random, out string summary)
        {
            // A day of 1 or less draws from the basic pool, and day 2 and later from every fault.
            Fault[] pool = day <= 1 ? BasicFaults : AllFaults;
            // One fault by default. From day 2 there is a 20% chance of two, while day 1 always
            // gets exactly one.
            int count = day >= 2 && random.NextDouble() < 0.2 ? 2 : 1;

            // card is replaced after each successful fault, so a second fault works on the output
            // of the first, and its summary shows the already changed value as the "before" part.
            IDCardData card = real;
            HashSet<Fault> used = new();
            StringBuilder parts = new();

            // Up to 30 draws. A draw is spent without effect when the fault is already used or
            // Apply returns null, so the loop can end with fewer faults than count.
            for (int attempts = 0; attempts < 30 && used.Count < count; attempts++)
            {
                Fault fault = pool[random.Next(pool.Length)];
                // This blocks the same kind twice, but different ID faults, such as IdDigits and
                // then IdSwap, can still both hit the ID.
                if (used.Contains(fault))
                {
                    continue;
                }

                IDCardData next = Apply(card, fault, day, random, out string change);
                if (next == null)
                {
                    continue;
                }

                card = next;
                used.Add(fault);
                // Entries are joined with ", ", e.g. "isim 'A'>'B', sicil 'X'>'Y'".
                if (parts.Length > 0)
                {
                    parts.Append(", ");
                }

                parts.Append(change);
            }

            // Hiç değişiklik yapılamadıysa en azından bir rakam farkı garanti.
            if (used.Count == 0)
            {
                // If IdDigits fails here (empty ID or no digits), change stays null. The ID then
                // gets a literal "0" appended and the summary reads "ID".
                IDCardData fallback = Apply(card, Fault.IdDigits, day, random, out string change);
                if (fallback == null)
                {
                    fallback = card.With(null, card.EmployeeId + "0", null, null, null, null, null, null, null, null);
                }

                card = fallback;
                parts.Append(change ?? "ID");
            }

            summary = parts.ToString();
            return card;
        }

        /// <summary>
        /// Returns a copy of card with one field altered and sets change to a "label
        /// 'old'&gt;'new'" text. It returns null, with change left null, when the fault cannot
        /// apply: empty text, no usable digits or prefix, a typo that left the text equal, or no
        /// differing photo found. Only the targeted argument of With is non-null.
        /// </summary>
        private static IDCardData Apply(IDCardData card, Fault fault, int day, Random random, out string change)
        {
            change = null;
            switch (fault)
            {
                case Fault.NameTypo:
                    {
                        // Day 1 always makes two edits. Later days make one or two, since Next(2)
                        // returns 0 or 1.
                        int edits = day <= 1 ? 2 : 1 + random.Next(2);
                        string mutated = Typo(card.EmployeeName, edits, random);
                        if (mutated == null)
                        {
                            return null;
                        }

                        change = "isim '" + card.EmployeeName + "'>'" + mutated + "'";
                        return card.With(mutated, null, null, null, null, null, null, null, null, null);
                    }
                case Fault.IdDigits:
                    {
                        // Same rule as names: two digit changes on day 1, and one or two
                        // afterwards.
                        int changes = day <= 1 ? 2 : 1 + random.Next(2);
                        string mutated = ChangeDigits(card.EmployeeId, changes, random);
                        if (mutated == null)
                        {
                            return null;
                        }

                        change = "sicil '" + card.EmployeeId + "'>'" + mutated + "'";
                        return card.With(null, mutated, null, null, null, null, null, null, null, null);
                    }
                case Fault.IdSwap:
                    {
                        string mutated = SwapDigits(card.EmployeeId, random);
                        if (mutated == null)
                        {
                            return null;
                        }

                        change = "sicil '" + card.EmployeeId + "'>'" + mutated + "'";
                        return card.With(null, mutated, null, null, null, null, null, null, null, null);
                    }
                case Fault.IdLookalike:
                    {
                        string mutated = LookalikeDigit(card.EmployeeId, random);
                        if (mutated == null)
                        {
                            return null;
                        }

                        change = "sicil '" + card.EmployeeId + "'>'" + mutated + "'";
                        return card.With(null, mutated, null, null, null, null, null, null, null, null);
                    }
                case Fault.IdPrefix:
                    {
                        string mutated = ChangePrefix(card.EmployeeId, random);
                        if (mutated == null)
                        {
                            return null;
                        }

                        change = "sicil '" + card.EmployeeId + "'>'" + mutated + "'";
                        return card.With(null, mutated, null, null, null, null, null, null, null, null);
                    }
                case Fault.DateDay:
                case Fault.DateMonth:
                case Fault.DateYear:
                    {
                        // The date branch never returns null. The new date is built from day and
                        // the fault kind, and the card's own ShiftDate only appears in the
                        // summary.
                        string mutated = WrongDate(day, fault, random);
                        change = "tarih '" + card.ShiftDate + "'>'" + mutated + "'";
                        return card.With(null, null, null, mutated, null, null, null, null, null, null);
                    }
                case Fault.Department:
                    {
                        // Never null, because OtherDepartment keeps drawing until the name differs
                        // from the card's.
                        string mutated = OtherDepartment(card.Department, random);
                        change = "birim '" + card.Department + "'>'" + mutated + "'";
                        return card.With(null, null, mutated, null, null, null, null, null, null, null);
                    }
                case Fault.DepartmentTypo:
                    {
                        string mutated = Typo(card.Department, 1, random);
                        if (mutated == null)
                        {
                            return null;
                        }

                        change = "birim '" + card.Department + "'>'" + mutated + "'";
                        return card.With(null, null, mutated, null, null, null, null, null, null, null);
                    }
                case Fault.PhotoSilhouette:
                    {
                        // The reference look. A PhotoSeed of 0 means the photo comes from the
                        // name, and any other seed uses seed plus gender.
                        string realSignature = card.PhotoSeed != 0
                            ? IDPhotoGenerator.Signature(card.PhotoSeed, card.Gender)
                            : IDPhotoGenerator.SignatureForName(card.EmployeeName);

                        // Cinsiyeti sabit tut; yalnızca silüet görsel olarak farklı olsun.
                        for (int tries = 0; tries < 40; tries++)
                        {
                            // Seeds are drawn from 1 to int.MaxValue - 1, so the result is never
                            // 0. The loop stops at the first seed whose signature differs and
                            // gives up with null after 40 seeds that all match.
                            int mutatedSeed = card.PhotoSeed != 0
                                ? IDPhotoGenerator.SameGenderSeed(random.Next(1, int.MaxValue), card.PhotoSeed)
                                : random.Next(1, int.MaxValue);
                            if (IDPhotoGenerator.Signature(mutatedSeed, card.Gender) != realSignature)
                            {
                                change = "fotograf silueti";
                                return card.With(null, null, null, null, null, mutatedSeed, null, null, null, null);
                            }
                        }

                        return null;
                    }
                case Fault.PhotoColor:
                    {
                        // Hue moves 0.12 to 0.30 around the wheel in a random direction and is
                        // wrapped by Repeat, e.g. 0.95 + 0.20 gives 0.15. Saturation and value are
                        // raised to at least 0.45 and 0.6.
                        Color.RGBToHSV(card.PhotoColorPlaceholder, out float hue, out float sat, out float val);
                        float shift = (0.12f + (float)random.NextDouble() * 0.18f) * (random.Next(2) == 0 ? -1f : 1f);
                        Color mutated = Color.HSVToRGB(Mathf.Repeat(hue + shift, 1f), Mathf.Max(0.45f, sat), Mathf.Max(0.6f, val));
                        change = "fotograf rengi";
                        return card.With(null, null, null, null, mutated, null, null, null, null, null);
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Each of up to 20 rounds starts again from the original text and applies edits separate
        /// ApplyTypo calls. The first result that differs ordinally is returned. Text with no
        /// letters never changes, so it always ends in null.
        /// </summary>
        public static string Typo(string text, int edits, Random random)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // Düzenleme metni değiştirmediyse en fazla 20 kez yeniden dene; yine aynıysa null dön.
            for (int attempt = 0; attempt < 20; attempt++)
            {
                List<char> chars = new(text);
                for (int e = 0; e < edits; e++)
                {
                    ApplyTypo(chars, random);
                }

                string mutated = new string(chars.ToArray());
                if (!string.Equals(mutated, text, StringComparison.Ordinal))
                {
                    return mutated;
                }
            }

            return null;
        }

        /// <summary>
        /// Makes one edit at a randomly chosen letter, never a space or digit, based on a roll of
        /// 0–99. Below 40 it substitutes, 40–64 swaps with the next letter or inserts a copy, 65–81
        /// deletes, and 82 or more doubles the letter. The list is changed in place, and nothing
        /// happens if it holds no letters.
        /// </summary>
        private static void ApplyTypo(List<char> chars, Random random)
        {
            List<int> letters = new();
            for (int i = 0; i < chars.Count; i++)
            {
                if (char.IsLetter(chars[i]))
                {
                    letters.Add(i);
                }
            }

            if (letters.Count == 0)
            {
                return;
            }

            int position = letters[random.Next(letters.Count)];
            int kind = random.Next(100);
            if (kind < 40)
            {
                char letter = char.ToLowerInvariant(chars[position]);
                if (!Lookalikes.TryGetValue(letter, out string options))
                {
                    options = "aeiou";
                }

                char replacement = options[random.Next(options.Length)];
                // An uppercase letter gets an uppercase replacement, so "Ali" can become "Oli" but
                // not "oli".
                chars[position] = char.IsUpper(chars[position]) ? char.ToUpperInvariant(replacement) : replacement;
            }
            else if (kind < 65)
            {
                // A swap needs a following letter that differs ignoring case and has the same
                // case, so the swap always changes the text and never moves a capital inward.
                // Otherwise a lowercase copy is inserted, e.g. "Anna" at index 1 becomes "Annna".
                if (position + 1 < chars.Count && char.IsLetter(chars[position + 1])
                    && char.ToLowerInvariant(chars[position]) != char.ToLowerInvariant(chars[position + 1])
                    && char.IsUpper(chars[position]) == char.IsUpper(chars[position + 1]))
                {
                    (chars[position], chars[position + 1]) = (chars[position + 1], chars[position]);
                }
                else
                {
                    chars.Insert(position + 1, char.ToLowerInvariant(chars[position]));
                }
            }
            else if (kind < 82)
            {
                // A letter preceded by a letter is removed itself. A letter with no letter before
                // it removes the next letter instead. A letter with no letter on either side is
                // kept, so this roll can leave the text unchanged.
                if (position != 0 && char.IsLetter(chars[position - 1]))
                {
                    chars.RemoveAt(position);
                }
                else if (position + 1 < chars.Count && char.IsLetter(chars[position + 1]))
                {
                    chars.RemoveAt(position + 1);
                }
            }
            else
            {
                // The inserted copy is lowercase, e.g. doubling the 'A' of "Ali" gives "Aali".
                char doubled = char.IsUpper(chars[position]) ? char.ToLowerInvariant(chars[position]) : chars[position];
                chars.Insert(position + 1, doubled);
            }
        }

        /// <summary>
        /// Indexes of all characters that char.IsDigit accepts, in order, so the mutators below
        /// leave letters and separators such as the dash alone.
        /// </summary>
        private static List<int> DigitPositions(string id)
        {
            List<int> positions = new();
            for (int i = 0; i < id.Length; i++)
            {
                if (char.IsDigit(id[i]))
                {
                    positions.Add(i);
                }
            }

            return positions;
        }

        /// <summary>
        /// Changes count distinct digit positions, each to a different random 0–9 digit. Used
        /// positions are removed from the list, so a digit is never changed twice. With count 2,
        /// "AB-7" changes only the 7.
        /// </summary>
        private static string ChangeDigits(string id, int count, Random random)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            List<int> positions = DigitPositions(id);
            if (positions.Count == 0)
            {
                return null;
            }

            char[] chars = id.ToCharArray();
            // En fazla rakam sayısı kadar pozisyon değişebilir.
            count = Mathf.Clamp(count, 1, positions.Count);
            for (int e = 0; e < count; e++)
            {
                int pick = random.Next(positions.Count);
                int position = positions[pick];
                positions.RemoveAt(pick);
                char original = chars[position];
                char replacement;
                // Redraws until the new digit differs from the old one, so every chosen position
                // really changes.
                do
                {
                    replacement = (char)('0' + random.Next(10));
                }
                while (replacement == original);

                chars[position] = replacement;
            }

            return new string(chars);
        }

        /// <summary>
        /// Swaps one pair of differing digits chosen uniformly from all such pairs, not only
        /// neighbours. For "AB-112" the pairs are (3,5) and (4,5), and (3,5) gives "AB-211". It
        /// returns null when no two digits differ.
        /// </summary>
        private static string SwapDigits(string id, Random random)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            List<int> positions = DigitPositions(id);
            List<(int, int)> differentPairs = new();
            for (int x = 0; x < positions.Count; x++)
            {
                for (int y = x + 1; y < positions.Count; y++)
                {
                    if (id[positions[x]] != id[positions[y]])
                    {
                        differentPairs.Add((positions[x], positions[y]));
                    }
                }
            }

            if (differentPairs.Count == 0)
            {
                return null;
            }

            (int positionA, int positionB) = differentPairs[random.Next(differentPairs.Count)];
            char[] chars = id.ToCharArray();
            (chars[positionA], chars[positionB]) = (chars[positionB], chars[positionA]);
            return new string(chars);
        }

        /// <summary>
        /// Swaps one listed digit for its letter. "AB-105" can become "AB-I05", "AB-1O5" or
        /// "AB-10S".
        /// </summary>
        private static string LookalikeDigit(string id, Random random)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            List<int> candidates = new();
            for (int i = 0; i < id.Length; i++)
            {
                if (DigitLookalikes.ContainsKey(id[i]))
                {
                    candidates.Add(i);
                }
            }

            if (candidates.Count == 0)
            {
                return null;
            }

            int position = candidates[random.Next(candidates.Count)];
            char[] chars = id.ToCharArray();
            chars[position] = DigitLookalikes[chars[position]];
            return new string(chars);
        }

        /// <summary>
        /// Alters only the text before the first dash and keeps the dash and the rest. It returns
        /// null when there is no dash or the dash is at index 0 or 1.
        /// </summary>
        private static string ChangePrefix(string id, Random random)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            int dash = id.IndexOf('-');
            if (dash < 2)
            {
                return null;
            }

            string prefix = id.Substring(0, dash);
            string suffix = id.Substring(dash);
            string newPrefix;
            int mode = random.Next(2);
            // Half the time two adjacent prefix characters are swapped, e.g. "AB-12" becomes
            // "BA-12", with null if they are equal. Otherwise another department's prefix from
            // StaffRoster is used, redrawn until it differs.
            if (mode == 0 && prefix.Length >= 2)
            {
                // Yer değiştirme: prefix'in yan yana iki harfi takas edilir.
                int index = random.Next(prefix.Length - 1);
                if (prefix[index] == prefix[index + 1])
                {
                    return null;
                }

                char[] chars = prefix.ToCharArray();
                (chars[index], chars[index + 1]) = (chars[index + 1], chars[index]);
                newPrefix = new string(chars);
            }
            else
            {
                do
                {
                    newPrefix = StaffRoster.Departments[random.Next(StaffRoster.Departments.Length)].Prefix;
                }
                while (newPrefix == prefix);
            }

            return newPrefix + suffix;
        }

        /// <summary>
        /// Draws names from StaffRoster.Departments until one differs from current.
        /// </summary>
        private static string OtherDepartment(string current, Random random)
        {
            string changed;
            do
            {
                changed = StaffRoster.Departments[random.Next(StaffRoster.Departments.Length)].Name;
            }
            while (changed == current);

            return changed;
        }
    }
}
