/*
 * Defines the TimePeriod record and helpers that load period definitions from a database table and
 * shift a date by a number of periods. GetTimePeriods queries only for the Distribution category.
 * Every other category, including null, returns an empty list, so the overload without a category
 * always returns empty. AddInterval maps each TimePeriodEnum member onto an invariant-calendar
 * addition, counting a quarter as 3 months and a semester as 6.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using TALLENEX.TM.Framework.DAL;
using System.Globalization;

using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Service.Common
{
    /// <summary>
    /// Model defines a container whichc manages an individual time lag period
    /// </summary>
    public class TimePeriod
    {
        /// <summary>
        /// Public fields rather than properties. ID holds the enum value converted from
        /// time_period_id.
        /// </summary>
        public TimePeriodEnum ID;
        public string Name;
        public string Label;

        public TimePeriod(){}
        public TimePeriod(TimePeriodEnum id, string name, string label)
        {
            ID = id;
            Name = name;
            Label = label;
        }
    }

    /// <summary>
    /// Helps provide many related methods to help with time period management
    /// </summary>
    public static class TimePeriodHelper
    {
        /// <summary>
        /// Returns a list of time periods for a given category
        /// </summary>
        /// <param name="ddl"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public static List<TimePeriod> GetTimePeriods(string category, DDLService ddl)
        {
            List<TimePeriod> periods = new List<TimePeriod>();
            String sql = "";

            // Only Distribution has a query, and the match is case-sensitive. "distribution" falls
            // to the default and returns an empty list without touching the database.
            switch(category)
            {
                case "Distribution":
                    sql = @"SELECT time_period_id,
                                time_period_name,
                                time_period_label
                            FROM adm.distribution_interval_period";
                    break;

                default:
                    return periods;
            }
            
            // The repository's reader must be a SqlDataReader, or the cast throws
            // InvalidCastException. The reader is disposed once the while loop ends.
            using (SqlDataReader dr = (SqlDataReader)ddl.ApplicationRepository.ExecuteReaderQuery(sql))
            while( dr.Read() )
            {
                // time_period_id must arrive as bigint, because unboxing to long throws
                // InvalidCastException for an int or a NULL column; the value is then narrowed to
                // int before the enum cast. A NULL name or label becomes an empty string, since
                // DBNull.ToString returns "".
                TimePeriod period = new TimePeriod(
                    (TimePeriodEnum)(int)(long)dr["time_period_id"],
                    dr["time_period_name"].ToString(),
                    dr["time_period_label"].ToString()
                );

                periods.Add(period);
            }

            return periods;
        }

        /// <summary>
        /// Returns the time periods when no category is given
        /// </summary>
        /// <param name="ddl"></param>
        /// <returns></returns>
        public static List<TimePeriod> GetTimePeriods(DDLService ddl)
        {
            return GetTimePeriods(null, ddl);
        }

        /// <summary>
        /// Calculates a date starting from another date plus the trailing or lagging number
        /// of time period specified in times, intervalPeriod
        /// </summary>
        /// <param name="from">The date to start the calculation from</param>
        /// <param name="interval">The number of time periods to calculate</param>
        /// <param name="intervalPeriod">The type of period</param>
        /// <returns></returns>
        public static DateTime AddInterval(DateTime from, int interval, TimePeriodEnum intervalPeriod)
        {
            DateTime calcDate;
            // The invariant culture's calendar is Gregorian, so results do not depend on the
            // thread's culture. Additions that leave the DateTime range throw
            // ArgumentOutOfRangeException.
            Calendar calendar = CultureInfo.InvariantCulture.Calendar;

            switch (intervalPeriod)
            {
                case TimePeriodEnum.Millisecond:
                    calcDate = calendar.AddMilliseconds(from, interval);
                    break;

                case TimePeriodEnum.Second:
                    calcDate = calendar.AddSeconds(from, interval);
                    break;

                case TimePeriodEnum.Minute:
                    calcDate = calendar.AddMinutes(from, interval);
                    break;

                case TimePeriodEnum.Hour:
                    calcDate = calendar.AddHours(from, interval);
                    break;

                case TimePeriodEnum.Day:
                    calcDate = calendar.AddDays(from, interval);
                    break;

                case TimePeriodEnum.Week:
                    calcDate = calendar.AddWeeks(from, interval);
                    break;

                case TimePeriodEnum.Month:
                    // Month arithmetic clamps to the end of the target month, so the 31st moved
                    // one month into a 30-day month lands on the 30th.
                    calcDate = calendar.AddMonths(from, interval);
                    break;

                case TimePeriodEnum.Quarter:
                    // Two quarters become AddMonths(from, 6). A negative interval moves the date
                    // backwards.
                    calcDate = calendar.AddMonths(from, interval * 3);
                    break;

                case TimePeriodEnum.Semester:
                    calcDate = calendar.AddMonths(from, interval * 6);
                    break;

                case TimePeriodEnum.Year:
                    calcDate = calendar.AddYears(from, interval);
                    break;

                default:
                    // An enum value not listed here returns the current local time and ignores
                    // both from and interval.
                    calcDate = DateTime.Now;
                    break;
            }

            return calcDate;
        }
    }
}
