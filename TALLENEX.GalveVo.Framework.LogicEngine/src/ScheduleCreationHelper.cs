/*
 * Converts between SchedulingRuleTemplate and LogicRule so that scheduling definitions can be
 * handled as ordinary rules. SchedulingRuleAsRule packs the template's eight settings into result
 * parameters at fixed indexes, joining each list into one string with a pipe.
 * LogicRuleAsSchedulingRule reverses this, reading each parameter by index and splitting the lists
 * again. LogicRulesToSchedulingRules applies that reverse mapping to a whole list. The two
 * single-rule methods share one parameter layout and must be kept in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Maps scheduling templates onto generic LogicRule instances and back, storing each field as a
    /// positional parameter.
    /// </summary>
    public class ScheduleCreationHelper
    {
        /// <summary>
        /// Joins list parameters on save and splits them on load, so a list of "a" and "b" is
        /// stored as "a|b".
        /// </summary>
        private const string Separator = "|";

        private LogicEngineAdmin admin;

        public ScheduleCreationHelper(string connectionString)
        {
            admin = new LogicEngineAdmin(connectionString);

        }

        public LogicRule SchedulingRuleAsRule(SchedulingRuleTemplate rule)
        {

            // Order is fixed: LogicRuleAsSchedulingRule reads parameters back by index 0 to 7, so
            // both methods must change together.
            List<TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ILogicParameter> parameters = new List<TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ILogicParameter>()
            {
                new LogicParameter(rule.Active.ToString(),ResultType.Logical,ParameterType.Result),
                new LogicParameter(rule.Schedule,ResultType.String,ParameterType.Result),
                new LogicParameter(rule.DataSourceDetails,ResultType.String,ParameterType.Result),
                new LogicParameter(rule.RetrySchedule,ResultType.String,ParameterType.Result),
                new LogicParameter(String.Join(Separator,rule.FtpRetryLocations.ToArray()),ResultType.String,ParameterType.Result),
                new LogicParameter(String.Join(Separator,rule.FolderRetryLocations.ToArray()),ResultType.String,ParameterType.Result),
                new LogicParameter(String.Join(Separator,rule.Calendars.ToArray()),ResultType.String,ParameterType.Result),
                new LogicParameter(rule.OverrideCalendar,ResultType.String,ParameterType.Result)
            };          
            // The rule is created with type Scheduling and no child rules, so everything it holds
            // lives in the parameter list built above.
            LogicRule logicrule = new LogicRule(rule.RuleVersionId, rule.RuleId, rule.Name, ResultType.String, RuleType.Scheduling, new List<IRuleChild>(), parameters, "Scheduling", null, false, null, rule.Note, rule.Keywords, rule.Enabled, rule.Priority);
            // Internal keywords are copied in after construction because the constructor call
            // takes no argument for them.
            logicrule.InternalKeywords.AddRange(rule.InternalKeywords);

            return logicrule;
            
        }

        /// <summary>
        /// Expects a rule built by SchedulingRuleAsRule; string entries that are empty after
        /// splitting are discarded, so "a||b" gives two locations.
        /// </summary>
        public SchedulingRuleTemplate LogicRuleAsSchedulingRule(LogicRule rule)
        {
            // Each joined string is split back into a list; an empty list was stored as "" and
            // comes back as an empty list.
            List<string> ftpRetryLocations = new List<string>(((string) rule.Parameters[4].Data).Split(Separator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            List<string> folderRetryLocations = new List<string>(((string) rule.Parameters[5].Data).Split(Separator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            List<string> calendars = new List<string>(((string) rule.Parameters[6].Data).Split(Separator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            // Active was stored through bool.ToString(), so Convert.ToBoolean turns "True" or
            // "False" back into the flag.
            SchedulingRuleTemplate schedulingrule = new SchedulingRuleTemplate(rule.RuleVersionId,rule.RuleId, rule.Name, Convert.ToBoolean(rule.Parameters[0].Data), (string)rule.Parameters[1].Data, (string)rule.Parameters[2].Data, (string)rule.Parameters[3].Data, ftpRetryLocations, folderRetryLocations, calendars, (string)rule.Parameters[7].Data, rule.Note, rule.Keywords, rule.InternalKeywords, rule.Enabled, rule.Priority);

            return schedulingrule;
        }

        public List<SchedulingRuleTemplate> LogicRulesToSchedulingRules(List<LogicRule> rules)
        {
            List<SchedulingRuleTemplate> schedulingRulesList = new List<SchedulingRuleTemplate>();
            // The output keeps input order; a rule with fewer than eight parameters makes the
            // conversion fail when a missing index is read.
            foreach (LogicRule rule in rules)
            {
                schedulingRulesList.Add(LogicRuleAsSchedulingRule(rule));
            }

            return schedulingRulesList;

        }
    }
}
