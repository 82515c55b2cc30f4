/*
 * Checks that TimePeriodHelper.AddInterval moves a date by a count of quarters, semesters, weeks,
 * years or months.
 */
using System;
using Xunit;

namespace TALLENEX.GalveVo.Service.Common.Tests
{
    public class TimePeriodHelperTests
    {
        [Theory]
        [InlineData(TimePeriodEnum.Quarter, 1, "2020-04-15")]
        [InlineData(TimePeriodEnum.Semester, -1, "2019-07-15")]
        [InlineData(TimePeriodEnum.Week, 2, "2020-01-29")]
        [InlineData(TimePeriodEnum.Year, 1, "2021-01-15")]
        public void AddsTheIntervalInItsUnit(TimePeriodEnum period, int interval, string expected)
        {
            // From the 15th: a quarter adds three months, a semester of -1 goes six months back
            // into the previous year, two weeks add 14 days, and a year adds twelve months.
            DateTime from = new DateTime(2020, 1, 15);

            Assert.Equal(DateTime.Parse(expected), TimePeriodHelper.AddInterval(from, interval, period));
        }

        [Fact]
        public void MonthsEndOnTheLastDayOfAShorterMonth()
        {
            // From the 31st, one month lands on the last day of a leap-year February, the 29th.
            Assert.Equal(new DateTime(2020, 2, 29), TimePeriodHelper.AddInterval(new DateTime(2020, 1, 31), 1, TimePeriodEnum.Month));
        }
    }
}
