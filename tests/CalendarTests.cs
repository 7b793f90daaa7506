/*
 * Checks that the game calendar maps nights to dd.MM.yyyy dates and ages to birth years. It also
 * checks that a forged card with a changed shift date still holds a real date other than the
 * night's, and that its summary contains "tarih".
 */
using System;
using System.Globalization;
using Project.Core;
using Project.Data;
using UnityEngine;
using Xunit;

namespace Project.Tests
{
    public class CalendarTests
    {
        [Fact]
        public void NightOneIsTheStartDateAndDayTextsNormalize()
        {
            Assert.Equal("26.11.1991", GameCalendar.DateForDay(1));
            // Night 6 is five days after 26.11, and November has 30 days, so it falls on 01.12.
            Assert.Equal("01.12.1991", GameCalendar.DateForDay(6));
            Assert.Equal(GameCalendar.DateForDay(3), GameCalendar.Normalize(" day 3 "));
            // 34 years back from the calendar's year 1991 gives 1957.
            Assert.Equal("1957", GameCalendar.BirthYearForAge("34 years"));
        }

        [Fact]
        public void ForgedDatesAreValidDatesOtherThanTheNight()
        {
            // The fixed seed keeps all 720 forgeries (12 nights × 60) the same on every run.
            var random = new System.Random(7);
            int dateFaults = 0;
            for (int day = 1; day <= 12; day++)
            {
                string real = GameCalendar.DateForDay(day);
                var card = new IDCardData("Marcus Vance", "MNT-401", "Maintenance", real, Color.blue);
                for (int i = 0; i < 60; i++)
                {
                    IDCardData forged = CardForgery.Forge(card, day, random, out string summary);
                    if (forged.ShiftDate == real) continue;
                    dateFaults++;
                    DateTime a = DateTime.ParseExact(real, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                    DateTime b = DateTime.ParseExact(forged.ShiftDate, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                    Assert.NotEqual(a, b);
                    Assert.Contains("tarih", summary);
                }
            }
            Assert.True(dateFaults > 0);
        }
    }
}
