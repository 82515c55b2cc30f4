using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.TM.Framework.DDL;
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.Service.Import.LogicRules
{
    public class ImportMatchingRuleHelper
    {
        /// <summary>
        /// All rules are read and written under this process name.
        /// </summary>
        public static readonly string MatchingProcessName = "ImportMatching";
        public LogicEngineAdmin LogicEngineAdmin { get; private set; }

        /// <summary>
        /// Since the LogicEngineAdmin was moved to a class with a Singleton instance, we need a username to 
        /// differentiate the users that modified and added the rule.
        /// 
        /// But since we don't manage users yet, we may put the same for now. 
        /// We need to change the DAL to:
        /// a) access the LogicEngineAdmin via Singleton
        /// b) receive a username for managing updates.
        /// </summary>
        private string _userId = "0";
        private static string LogicEngineAdminConnectionString
            = DDLService.GetConnectionString(DDLService.Connections.LogicEngine);

        public ImportMatchingRuleHelper(LogicEngineAdmin logicEngineAdmin)
        {
            LogicEngineAdmin = logicEngineAdmin;
        }

        public ImportMatchingRuleHelper()
            : this(new LogicEngineAdmin(LogicEngineAdminConnectionString))
        {
        }

        public List<ImportMatchingRule> GetAllMatchingRules()
        {
            List<LogicRule> rules = LogicEngineAdmin.GetRules(MatchingProcessName, string.Empty);

            List<ImportMatchingRule> importMatchingRule = new List<ImportMatchingRule>();

            foreach (LogicRule rule in rules)
            {
                // Only top level matching rules are wrapped; child match rules under the same
                // process are skipped.
                if (rule.RuleType == RuleType.MatchingRule)
                    importMatchingRule.Add(new ImportMatchingRule(rule));
            }

            return importMatchingRule;
        }

        public ImportMatchingRule GetMatchingRuleByMasterRuleId(int masterRuleId)
        {
            LogicRule rule = LogicEngineAdmin.GetRuleByAlternateId(masterRuleId);


            return new ImportMatchingRule(rule);
        }

        public ImportMatchingRule GetMatchingRuleByVersionedRuleId(int versionedRuleId)
        {
            LogicRule rule = LogicEngineAdmin.GetRuleByVersionId(versionedRuleId);

            return new ImportMatchingRule(rule);
        }

        /// <summary>
        /// Loads every matching rule and returns the first whose entity equals the argument, or
        /// null when none does.
        /// </summary>
        public ImportMatchingRule GetMatchingRuleByEntityId(string entity)
        {
            List<LogicRule> rules = LogicEngineAdmin.GetRules(MatchingProcessName, string.Empty);

            List<ImportMatchingRule> importMatchingRule = new List<ImportMatchingRule>();

            foreach (LogicRule rule in rules)
            {
                if (rule.RuleType == RuleType.MatchingRule)
                    importMatchingRule.Add(new ImportMatchingRule(rule));
            }

            foreach (ImportMatchingRule imr in importMatchingRule)
            {
                if (imr.Entity == entity)
                    return imr;
            }

            return null;
        }

        #region MatchRulesMethods

        public ImportMatchRule GetMatchRuleByName(string name)
        {
            LogicRule rule = LogicEngineAdmin.GetRule(name, MatchingProcessName, string.Empty);

            return new ImportMatchRule(rule);
        }

        public ImportMatchRule GetMatchRuleByMasterRuleId(int masterRuleId)
        {
            LogicRule rule = LogicEngineAdmin.GetRuleByAlternateId(masterRuleId);


            return new ImportMatchRule(rule);
        }

        #endregion

        #region LogicRuleMethods
        /// <summary>
        /// Children are added before the parent so the names the parent refers to already exist.
        /// </summary>
        public int AddRule(ImportMatchingRule matchingRule)
        {
            foreach (ImportMatchRule importMatchRule in matchingRule.ImportMatchRules)
            {
                AddRule(importMatchRule);
            }

            return LogicEngineAdmin.AddRule(matchingRule.AsLogicRule(), _userId);
        }

        public int AddRule(ImportMatchRule matchRule)
        {
            return LogicEngineAdmin.AddRule(matchRule.AsLogicRule(), _userId);
        }

        public void UpdateRule(ImportMatchingRule matchingRule)
        {
            LogicEngineAdmin.UpdateRule(matchingRule.AsLogicRule(), _userId);
        }

        /// <summary>
        /// This validates the updated matching rules from the case where you update a
        /// MatchingRule in order to remove a MatchRule. In this case it disables the MatchingRule
        /// (because the version of the child-MatchRule is out of date) and creates the MatchRule
        /// again. 
        /// The part for creating a new child-MatchRule does not increment it's version because it does
        /// not check if it's content is different in this method.
        /// </summary>
        /// <param name="matchingRule"></param>
        public void UpdateMatchingRuleAndMatchRules(ImportMatchingRule matchingRule)
        {
            // The parent is serialised before its children are disabled, so its child list
            // reflects the current match rules.
            LogicRule parentRule = matchingRule.AsLogicRule();
            LogicEngineAdmin.DisableChildRules(parentRule);

            // Each child is added again after being disabled, rather than updated in place.
            foreach (ImportMatchRule matchRule in matchingRule.ImportMatchRules)
                AddRule(matchRule);

            LogicEngineAdmin.UpdateRule(parentRule, _userId);
        }

        public void UpdateRule(ImportMatchRule matchRule)
        {
            LogicEngineAdmin.UpdateRule(matchRule.AsLogicRule(), _userId);
        }

        /// <summary>
        /// Children are deleted first and the parent last, so no parent outlives its children by a
        /// failure midway.
        /// </summary>
        public void DeleteRule(ImportMatchingRule matchingRule)
        {
            foreach (ImportMatchRule importMatchRule in matchingRule.ImportMatchRules)
            {
                LogicEngineAdmin.DeleteRule(importMatchRule.AlternateId);
            }
            LogicEngineAdmin.DeleteRule(matchingRule.AlternateId);
        }

        public void DeleteMatchRule(ImportMatchRule matchRule)
        {
            LogicEngineAdmin.DeleteRule(matchRule.AlternateId);
        }

        #endregion
    }
}
