using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes;

namespace TALLENEX.GalveVo.Service.Matching
{
    public class MatchingRuleHelper
    {
        public static readonly string MatchingProcessName = "Matching";
        private MatchingHelpersManager matchingManager;
        public LogicEngineAdmin LogicEngineAdmin { get; private set; }
        
        /// <summary>
        /// Use this constructor to pass in a LogicEngineAdmin
        /// </summary>
        public MatchingRuleHelper(LogicEngineAdmin logicEngineAdmin)
        {
            LogicEngineAdmin = logicEngineAdmin;
            matchingManager = new MatchingHelpersManager();
        }
        /// <summary>
        /// Use this constructor to open a new LogicEngineAdmin
        /// </summary>
        public MatchingRuleHelper() : this(new LogicEngineAdmin(LogicEngineAdminConnectionString))
        {
        }

        /// <summary>
        /// Static initialisers run in order before any constructor, so this is set by the time the
        /// parameterless constructor uses it.
        /// </summary>
        private static string LogicEngineAdminConnectionString = DDLService.GetDefaultConnectionString();

        /// <summary>
        /// Gets all matching rules
        /// </summary>
        /// <returns></returns>
        public List<MatchingRule> GetAllMatchingRules()
        {
            // The process holds both MatchingRules and their child MatchRules, so the results have
            // to be filtered by rule type.
            List<LogicRule> rules = LogicEngineAdmin.GetRules(MatchingProcessName, string.Empty);
            List<MatchingRule> matchingRules = new List<MatchingRule>();
            foreach (LogicRule rule in rules)
            {
                //Only add MatchingRules, not MatchRules
                if (rule.RuleType == RuleType.MatchingRule)
                    matchingRules.Add(new MatchingRule(rule));
            }

            return matchingRules;
        }

        public MatchingRule GetMatchingRuleByMasterRuleId(int masterRuleId)
        {
            return new MatchingRule(LogicEngineAdmin.GetRuleByAlternateId(masterRuleId));
        }

        public MatchingRule GetMatchingRuleByVersionedRuleId(int versionedRuleId)
        {
            return new MatchingRule(LogicEngineAdmin.GetRuleByVersionId(versionedRuleId));
        }


        /// <summary>
        /// Gets the master matching rules of an entity, by interrogating all AbstractMatch LogicRules and comparing
        /// their first rule child with the name of the entity
        /// </summary>
        /// <param name="entityId"></param>
        /// <returns>
        /// A list with zero or more master MatchingRules, or null if the entity is not found
        /// </returns>
        public List<MatchingRule> GetMatchingRuleByEntityId(long entityId)
        {
            DDLService ddl = new DDLService(); 
            Entity ddlEntity = ddl.LDM.Entities.Where(e => e.ID == entityId).FirstOrDefault();
            if (ddlEntity == null) return null;
            string entityName = ddlEntity.EntityName;

            List<LogicRule> abstractMatches = LogicEngineAdmin.GetRules(MatchingProcessName, string.Empty);
            // Every AbstractMatch rule is fully deserialized, including a lookup for each child
            // MatchRule, before the entity filter is applied.
            List<MatchingRule> rulesAsMatching =
                abstractMatches.Where(r => r.RuleType == RuleType.MatchingRule).Select(r => new MatchingRule(r)).ToList();
            return rulesAsMatching.Where(m => m.Entity == entityName).ToList();
        }

        /// <summary>
        /// Gets a Match rule by name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public MatchRule GetMatchRuleByName(string name)
        {
            LogicRule rule = LogicEngineAdmin.GetRule(name, MatchingProcessName, string.Empty);
            return new MatchRule(rule);
        }

        public MatchRule GetMatchRuleByMasterRuleId(int masterRuleId)
        {
            return new MatchRule(LogicEngineAdmin.GetRuleByAlternateId(masterRuleId));
        }

        public MatchRule GetMatchRuleByVersionedRuleId(int versionedRuleId)
        {
            return new MatchRule(LogicEngineAdmin.GetRuleByVersionId(versionedRuleId));
        }

        /// <summary>
        /// Adds a matching rule (and its MatchRules) to the database.
        /// </summary>
        /// <param name="matchingRule"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public int AddRule(MatchingRule matchingRule, string userName)
        {
            // The children are added first so the engine holds them before the parent, which
            // refers to them by name.
            foreach (MatchRule rule in matchingRule.MatchRules)
            {
                AddRule(rule, userName);
            }

            return LogicEngineAdmin.AddRule(matchingRule.AsLogicRule(), userName);
        }

        /// <summary>
        /// Adds a match rule to the database.
        /// </summary>
        /// <param name="matchRule"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public int AddRule(MatchRule matchRule, string userName)
        {
            return LogicEngineAdmin.AddRule(matchRule.AsLogicRule(), userName);
        }


        /// <summary>
        /// Updating a MatchingRule will not update the child MatchRules
        /// To do this, you must call UpdateRule again for the child
        /// </summary>
        /// <param name="matchingRule"></param>
        /// <param name="userName"></param>
        public void UpdateRule(MatchingRule matchingRule, string userName)
        {
            // The rule's overrides are expired after it is saved, because they were made against
            // the old definition. Child MatchRules are neither saved nor expired here.
            LogicEngineAdmin.UpdateRule(matchingRule.AsLogicRule(), userName);

            // The overrides are matched by AlternateId, which is the stable rule id, so overrides
            // for every version of the rule are expired.
            var overrideService = new OverrideService();
            var expireRequest = new ExpireOverridesByProcessIdRequest
                                    {
                                        Activity = ActivityType.Matching,
                                        ProcessId = matchingRule.AlternateId,
                                        UserId = userName
                                    };
            overrideService.ExpireOverridesByProcessId(expireRequest);
        }


        /// <summary>
        /// Converts the MatchingRule to a LogicRule, disables its current child rules,
        /// adds each of its MatchRules, then calls UpdateRule on the LogicRule
        /// </summary>
        /// <param name="matchingRule"></param>
        /// <param name="userName"></param>
        public void UpdateMatchingRuleAndMatchRules(MatchingRule matchingRule, string userName)
        {
            LogicRule logicRule = matchingRule.AsLogicRule();

            // The current children are disabled before the new set is added, so children missing
            // from the new list stay disabled. Unlike UpdateRule(MatchingRule, string), this
            // method does not expire overrides.
            LogicEngineAdmin.DisableChildRules(logicRule);

            foreach (MatchRule rule in matchingRule.MatchRules)
            {
                AddRule(rule, userName);
            }

            // logicRule already holds the new child names from AsLogicRule, which ran before the
            // children were disabled and added.
            LogicEngineAdmin.UpdateRule(logicRule, userName);
        }

        public void UpdateRule(MatchRule matchRule, string userName)
        {
            LogicEngineAdmin.UpdateRule(matchRule.AsLogicRule(), userName);
        }

        /// <summary>
        /// Deletes a MatchingRule, and its child MatchRules
        /// </summary>
        /// <param name="matchingRule"></param>
        public void DeleteRule(MatchingRule matchingRule)
        {
            // Children are deleted by their stable rule id before the parent.
            foreach (MatchRule rule in matchingRule.MatchRules)
            {
                LogicEngineAdmin.DeleteRule(rule.AlternateId);
            }

            LogicEngineAdmin.DeleteRule(matchingRule.AlternateId);
        }

        public void DeleteMatchRule(MatchRule matchRule)
        {
            LogicEngineAdmin.DeleteRule(matchRule.AlternateId);
        }

        /// <summary>
        /// Gets all the possible status associated to the matching rule
        /// </summary>
        /// <returns></returns>
        public List<MatchingStatus> GetMatchingStatuses()
        {
            return matchingManager.GetMatchingStatuses();
        }
    }
}
