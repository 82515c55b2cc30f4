using System;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Holiday calendar matched by month and day, every year, in the calendar's time zone.
    /// </summary>
    public class SchedulingCalendar : ISchedulingCalendar
    {

        public SchedulingCalendar()
        {
        }

        public SchedulingCalendar(int id, string calendarName, List<DateTime> holidays, string timeZone)
        {
            this.Id = id;
            this.Name = calendarName;
            this.TimeZoneName = timeZone;
            LoadDates(holidays);
        }

        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Stays null when the parameterless constructor is used, so DayIsOnCalendar would throw
        /// until it is set.
        /// </summary>
        public List<DateTime> Days { get; set; }

        public string TimeZoneName { get; set; }

        public bool DayIsOnCalendar(DateTime day)
        {
            // This will take it into the proper time zone.
            TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(TimeZoneName);
            DateTime localtime = TimeZoneInfo.ConvertTimeFromUtc(day, timeZone);
            foreach (DateTime holiday in Days)
            {
                // Compare month and day, so a holiday recurs every year, leap years included.
                if (holiday.Month == localtime.Month && holiday.Day == localtime.Day)
                {
                    return true;
                }
            }

            // We didn't match a month and day, so it's not on the calendar.
            return false;
        }

        /// <summary>
        /// Copies the list so the caller's list is not shared; null gives no holidays.
        /// </summary>
        private void LoadDates(List<DateTime> holidays)
        {
            this.Days = new List<DateTime>();
            if (holidays != null)
            {
                this.Days.AddRange(holidays);
            }
        }

    }
}
