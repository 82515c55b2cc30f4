using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.LogicEngine;
using Xunit;

namespace TALLENEX.GalveVo.Framework.LogicEngine.Scheduling.Tests
{
    public class SchedulingCalendarTests
    {
        // Mono on Linux reads the IANA time zone names.
        private const string NewYork = "America/New_York";

        private static DateTime Utc(int year, int month, int day, int hour)
        {
            return new DateTime(year, month, day, hour, 0, 0, DateTimeKind.Utc);
        }

        [Fact]
        public void HolidayMatchesTheDayOfYearInTheCalendarsTimeZone()
        {
            var calendar = new SchedulingCalendar(1, "US", new List<DateTime> { new DateTime(2023, 7, 4) }, NewYork);

            Assert.True(calendar.DayIsOnCalendar(Utc(2025, 7, 4, 15)));
            // 02:00 UTC on 5 July is still 4 July in New York, and 02:00 UTC on 4 July is 3 July.
            Assert.True(calendar.DayIsOnCalendar(Utc(2025, 7, 5, 2)));
            Assert.False(calendar.DayIsOnCalendar(Utc(2025, 7, 4, 2)));
        }

        [Fact]
        public void HolidayMatchesTheSameDateInALeapYear()
        {
            var calendar = new SchedulingCalendar(1, "US", new List<DateTime> { new DateTime(2023, 7, 4) }, NewYork);

            Assert.True(calendar.DayIsOnCalendar(Utc(2024, 7, 4, 15)));
            Assert.False(calendar.DayIsOnCalendar(Utc(2024, 7, 3, 15)));
        }

        [Fact]
        public void WeekdayIsTakenInTheCalendarsTimeZone()
        {
            var calendar = new SchedulingByDayCalendar(2, "Mondays", new List<DayOfWeek> { DayOfWeek.Monday }, NewYork);

            // Monday 4 March 2024: 15:00 UTC is Monday in New York, 02:00 UTC is still Sunday there.
            Assert.True(calendar.DayIsOnCalendar(Utc(2024, 3, 4, 15)));
            Assert.False(calendar.DayIsOnCalendar(Utc(2024, 3, 4, 2)));
        }
    }
}
