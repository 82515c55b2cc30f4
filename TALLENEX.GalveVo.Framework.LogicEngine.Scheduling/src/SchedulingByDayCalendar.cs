/*
 * A calendar that matches days by day of the week. It converts a UTC time into the calendar's
 * named system time zone and then checks whether the local weekday is in WeekDays.
 */
using System;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class SchedulingByDayCalendar : ISchedulingCalendar
    {

        /// <summary>
        /// Leaves WeekDays null, so it must be set before DayIsOnCalendar is called, or the loop
        /// throws.
        /// </summary>
        public SchedulingByDayCalendar()
        {
        }

        /// <summary>
        /// Copies weekDays into a new list. A null argument gives an empty calendar that matches no
        /// day.
        /// </summary>
        public SchedulingByDayCalendar(int id, string calendarName, List<DayOfWeek> weekDays, string timeZone)
        {
            this.Id = id;
            this.Name = calendarName;
            this.TimeZoneName = timeZone;
            this.WeekDays = new List<DayOfWeek>();
            if (weekDays != null)
            {
                this.WeekDays.AddRange(weekDays);
            }
        }

        public bool DayIsOnCalendar(DateTime day)
        {
            // This will take it into the proper time zone.
            TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(TimeZoneName);
            // The input is treated as UTC, and a value with Kind Local makes this call throw. For
            // example, Monday 02:00 UTC in a zone at UTC-5 is Sunday 21:00 local, so the check
            // matches Sunday, not Monday.
            DateTime localtime = TimeZoneInfo.ConvertTimeFromUtc(day, timeZone);
            foreach (DayOfWeek weekDay in WeekDays)
            {
                if (weekDay == localtime.DayOfWeek)
                {
                    return true;
                }
            }

            return false;
        }


        public int Id { get; set; }

        public string Name { get; set; }


        public string TimeZoneName { get; set; }


        public List<DayOfWeek> WeekDays { get; set; }
    }
}
