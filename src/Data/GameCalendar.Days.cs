using System.Globalization;

namespace Project.Data
{
    public static partial class GameCalendar
    {
        /// <summary>
        /// The in-game year; ages on the cards are counted back from it.
        /// </summary>
        public static int CurrentYear => StartDate.Year;

        /// <summary>
        /// Night 1 falls on StartDate; each night after it is one day later.
        /// </summary>
        public static string DateForDay(int day)
        {
            return StartDate.AddDays(day - 1).ToString(Format, CultureInfo.InvariantCulture);
        }
    }
}
