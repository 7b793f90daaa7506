/*
 * Helpers that turn loose card text into calendar values: Normalize maps "day N" text to
 * DateForDay(N) and otherwise only trims, while BirthYearForAge subtracts an age from CurrentYear.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Project.Data
{
    public static partial class GameCalendar
    {
        public static readonly DateTime StartDate = new DateTime(1991, 11, 26);

        private const string Format = "dd.MM.yyyy";
        private static readonly Regex DayPattern = new Regex(@"^\s*day\s*(-?\d+)\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public static string Normalize(string cardDate)
        {
            if (string.IsNullOrWhiteSpace(cardDate)) return string.Empty;

            // Matches forms such as "Day 3", " day3 " or "DAY -2"; anything else, such as "Day
            // 3b", falls through to the trimmed input.
            Match dayMatch = DayPattern.Match(cardDate);
            if (dayMatch.Success && int.TryParse(dayMatch.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int singleDay))
            {
                return DateForDay(singleDay);
            }

            return cardDate.Trim();
        }

        public static string BirthYearForAge(string age)
        {
            if (string.IsNullOrWhiteSpace(age)) return string.Empty;
            // Takes the first run of digits, so "34 years" gives 34 and the result is CurrentYear
            // minus 34; a run too large for int fails TryParse and yields an empty string.
            Match digits = Regex.Match(age, @"\d+");
            if (!digits.Success || !int.TryParse(digits.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int years))
            {
                return string.Empty;
            }
            return (CurrentYear - years).ToString(CultureInfo.InvariantCulture);
        }
    }
}
