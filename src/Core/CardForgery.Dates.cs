using System;
using System.Globalization;
using Project.Data;
using Random = System.Random;

namespace Project.Core
{
    public static partial class CardForgery
    {
        /// <summary>
        /// The night's real date with one part changed: the day of the month, the month or the
        /// year, as the fault says. The result never equals the real date.
        /// </summary>
        private static string WrongDate(int day, Fault fault, Random random)
        {
            DateTime real = GameCalendar.StartDate.AddDays(day - 1);
            int d = real.Day, m = real.Month, y = real.Year;
            switch (fault)
            {
                case Fault.DateDay:
                    // Days 1-28 exist in every month.
                    do { d = random.Next(1, 29); } while (d == real.Day);
                    break;
                case Fault.DateMonth:
                    do { m = random.Next(1, 13); } while (m == real.Month);
                    d = Math.Min(d, DateTime.DaysInMonth(y, m));
                    break;
                default:
                    y += random.Next(2) == 0 ? -random.Next(1, 4) : random.Next(1, 4);
                    d = Math.Min(d, DateTime.DaysInMonth(y, m));
                    break;
            }
            return new DateTime(y, m, d).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }
    }
}
