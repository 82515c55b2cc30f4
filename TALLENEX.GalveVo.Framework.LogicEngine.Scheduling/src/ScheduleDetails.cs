/*
 * Serializable schedule records that carry an id, a name, a run time and a time-zone name. The
 * retry subtype adds an end time and a retry interval.
 */
using System;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    [Serializable]
    public class ScheduleDetails
    {
        public ScheduleDetails() : this(0, null, DateTime.MinValue, null)
        {
        }

        public ScheduleDetails(int id, string name, DateTime startTime, string timeZone)
        {
            this.Id = id;
            this.Name = name;
            this.RunTime = startTime;
            this.TimeZone = timeZone;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime RunTime { get; set; }
        public string TimeZone { get; set; }
    }


    [Serializable]
    public class RetryScheduleDetails : ScheduleDetails
    {
        /// <summary>
        /// RetryInterval is a byte, so it holds 0 to 255. ScheduleTimeAdmin reads it back with
        /// Convert.ToByte.
        /// </summary>
        public RetryScheduleDetails(int id, string name, DateTime startTime, DateTime endTime, byte retryInterval, string timeZone) :
            base(id, name, startTime, timeZone)
        {
            this.EndTime = endTime;
            this.RetryInterval = retryInterval;
        }

        /// <summary>
        /// Defaults are 0, null and DateTime.MinValue. ScheduleTimeAdmin cannot save
        /// DateTime.MinValue into a SQL datetime column without replacing it first.
        /// </summary>
        public RetryScheduleDetails() : this(0, null, DateTime.MinValue, DateTime.MinValue, 0, null)
        {
        }

        public DateTime EndTime { get; set; }
        public byte RetryInterval { get; set; }
    }
}
