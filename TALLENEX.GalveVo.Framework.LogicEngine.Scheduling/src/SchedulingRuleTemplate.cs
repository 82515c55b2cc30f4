/*
 * A data holder for one version of a scheduling rule. It keeps schedule text, data-source details,
 * retry settings and locations, calendar names, an override calendar, notes, keywords, an enabled
 * flag and a priority.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class SchedulingRuleTemplate
    {
        /// <summary>
        /// Copies every list argument into a new list, so later changes to the caller's lists do
        /// not reach the template. A null list argument becomes an empty list, while null scalar
        /// strings are stored as given.
        /// </summary>
        public SchedulingRuleTemplate(int ruleVersionId, int ruleId, string name, bool active, string schedule, string dataSourceDetails, string retrySchedule, List<string> ftpRetryLocations, List<string> folderRetryLocations, List<string> calendarNames, string overrideCalendar, string note, List<string> keywords, List<string> internalKeywords, bool enabled, int priority)
        {
            this.RuleVersionId = ruleVersionId;
            this.RuleId = ruleId;
            this.Name = name;
            this.Active = active;
            this.Schedule = schedule;
            this.DataSourceDetails = dataSourceDetails;
            this.RetrySchedule = retrySchedule;
            this.Note = note;
            this.Enabled = enabled;
            this.Priority = priority;

            // The list properties have public setters, so this copy protects them only at
            // construction. Code that later assigns a property can still share a list or leave it
            // null.
            this.FtpRetryLocations = new List<string>();
            if (ftpRetryLocations != null)
            {
                this.FtpRetryLocations.AddRange(ftpRetryLocations);
            }

            this.FolderRetryLocations = new List<string>();
            if (folderRetryLocations != null)
            {
                this.FolderRetryLocations.AddRange(folderRetryLocations);
            }

            this.Keywords = new List<string>();
            if (keywords != null)
            {
                foreach (string keyword in keywords)
                {
                    this.Keywords.Add(keyword);
                }
            }

            this.InternalKeywords = new List<string>();
            if (internalKeywords != null)
            {
                foreach (string internalKeyword in internalKeywords)
                {
                    this.InternalKeywords.Add(internalKeyword);
                }
            }

            // Calendars holds calendar names only, copied from calendarNames. OverrideCalendar is
            // a separate single name and is not added to this list.
            this.Calendars = new List<string>();
            if (calendarNames != null)
            {
                foreach (string calendarName in calendarNames)
                {
                    this.Calendars.Add(calendarName);
                }
            }

            this.OverrideCalendar = overrideCalendar;
        }

        /// <summary>
        /// RuleVersionId and RuleId are kept separately, so one RuleId can appear in several
        /// templates, each with its own version id.
        /// </summary>
        public int RuleVersionId { get; set; }

        public int RuleId { get; set; }

        public string Name { get; set; }

        public bool Active { get; set; }

        public string Schedule { get; set; }

        public string DataSourceDetails { get; set; }

        public string RetrySchedule { get; set; }

        public List<string> FtpRetryLocations { get; set; }

        public List<string> FolderRetryLocations { get; set; }

        public string Note { get; set; }

        public bool Enabled { get; set; }

        public int Priority { get; set; }

        public List<string> Keywords { get; set; }

        public List<string> InternalKeywords { get; set; }

        public List<string> Calendars { get; set; }

        public string OverrideCalendar { get; set; }
    }
}
