/*
 * Contract for a named calendar with a time zone that says whether a given day falls on it.
 */
using System;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public interface ISchedulingCalendar
    {
        int Id { get; set; }

        string Name { get; set; }

        string TimeZoneName { get; set; }

        bool DayIsOnCalendar(DateTime day);
    }
}
