/*
 * Serializable record of which activity was registered on which machine, stamped with the time the
 * object was created.
 */
using System;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine
{
    [Serializable]
    public class ActivityRegistrationInfo
    {
        public ActivityRegistrationInfo(string activityName, string machineName)
        {
            ActivityName = activityName;
            MachineName = machineName;
            // Local time from DateTime.Now, not UTC; the public setter can overwrite it.
            EventTime = DateTime.Now;
        }

        /// <summary>
        /// Still stamps the current time, with both names set to empty strings.
        /// </summary>
        public ActivityRegistrationInfo() : this(String.Empty, String.Empty)
        {
        }

        public String ActivityName
        {
            get;
            set;
        }

        public String MachineName
        {
            get;
            set;
        }

        public DateTime EventTime
        {
            get;
            set;
        }
    }
}
