using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using TALLENEX.GalveVo.Framework.Composition;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine.Properties;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Repository;
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Provides a facility to store known rules so that they are referenceable when needed.
    /// </summary>
    public class RulesCache
    {
        /// <summary>
        /// Most members lock on this object so that both dictionaries change together; both
        /// GetRules overloads read without it.
        /// </summary>
        object knownRulesMutex = new object();

        /// <summary>
        /// The list of rules stored as a dictionary so they can be retrieved by name.
        /// </summary>
        private Dictionary<string, LogicRule> knownRules = new Dictionary<string, LogicRule>();

        /// <summary>
        /// The list of rules stored as a dictionary so they can be retrieved by unique rule id.
        /// </summary>
        private Dictionary<int, LogicRule> knownRulesById = new Dictionary<int, LogicRule>();

        /// <summary>
        /// Constructor for RulesCache.
        /// </summary>
        public RulesCache()
        {
            AddInternalRules();
        }

        /// <summary>
        /// Adds all of the knwon defined rules.
        /// </summary>
        private void AddInternalRules()
        {
            // Ids 1 to 9 belong to the built-in rules, with 7 left free; adding a duplicate name
            // or id throws.
            AddRule("True", new TrueRule(), 1);
            AddRule("False", new FalseRule(), 2);
            AddRule("MacroExpansion", new MacroExpansionRule(), 3);
            // Increment is added by name only, so Get by id cannot find it.
            knownRules.Add("Increment".ToUpper(), new IncrementRule());
            AddRule("Lowercase", new LowercaseRule(), 4);
            AddRule("Concat", new ConcatenationRule("Internal", ""), 5);
            AddRule("Split", new SplitRule("Internal", ""), 6);
            AddRule("ReturnValue", new ReturnValueRule(), 8);
            AddRule("Regex", new RegexRule(), 9);
            // SpExecute is also added by name only.
            AddRule("SpExecute", new LogicRule("SpExecute", ResultType.Data,
                                               RuleType.StoredProcedureWithoutResultSet, "Global"));
        }

        /// <summary>
        /// Adds the specified rule to the cache list.
        /// </summary>
        public void AddRule(string ruleName, LogicRule rule, int ruleId)
        {
            lock (knownRulesMutex)
            {
                // Names are stored upper-cased, so lookups ignore case.
                knownRules.Add(ruleName.ToUpper(), rule);
                knownRulesById.Add(ruleId, rule);
            }
        }

        public void AddRule(LogicRule rule)
        {
            lock (knownRulesMutex)
            {
                // A rule whose name is already cached keeps the first entry, but it can still be
                // added by id below.
                if (!knownRules.ContainsKey(rule.Name.ToUpper()))
                {
                    knownRules.Add(rule.Name.ToUpper(), rule);
                }
                // The id check tests RuleVersionId but stores the rule under RuleId, and a RuleId
                // already in use throws.
                if (rule.RuleVersionId > 0)
                {
                    knownRulesById.Add(rule.RuleId, rule);
                }
            }
         }

        public void AddRule(string ruleName, LogicRule rule)
        {
            lock (knownRulesMutex)
            {
                // This overload adds by name only and throws on a duplicate name.
                knownRules.Add(ruleName.ToUpper(), rule);
            }
        }

        /// <summary>
        /// Determines whether the rules cache contains the specified rule.
        /// </summary>
        public bool ContainsRule(string ruleName)
        {
            lock (knownRulesMutex)
            {
                return knownRules.ContainsKey(ruleName.ToUpper());
            }
        }

        /// <summary>
        /// Gets the rule identified by name.
        /// </summary>
        public LogicRule Get(string ruleName)
        {
            lock (knownRulesMutex)
            {
                // The name is upper-cased here in the same way as when it was added.
                if (knownRules.ContainsKey(ruleName.ToUpper()))
                {
                    return knownRules[ruleName.ToUpper()];
                }
                else
                {
                    // An unknown name throws instead of returning null.
                    throw new ArgumentOutOfRangeException("ruleName", String.Format("{0} is not a valid rule.", ruleName));
                }
            }
        }

        /// <summary>
        /// Gets the rule identified by unique rule id.
        /// </summary>
        public LogicRule Get(int ruleId)
        {
            lock (knownRulesMutex)
            {
                if (knownRulesById.ContainsKey(ruleId))
                {
                    return knownRulesById[ruleId];
                }
                else
                {
                    throw new ArgumentOutOfRangeException("ruleId", String.Format("{0} is not a valid rule.", ruleId));
                }
            }
        }

        /// <summary>
        /// Gets an array of all known rule names.
        /// </summary>
        public string[] GetRuleNames()
        {
            lock (knownRulesMutex)
            {
                var ruleList = new List<string>();

                foreach (var rule in knownRules.Values)
                {
                    // Internal and internal dynamic rules are left out, so only the other cached
                    // rules are listed.
                    if (rule.RuleType != RuleType.InternalDynamicRule &&
                        rule.RuleType != RuleType.Internal)
                    {
                        ruleList.Add(rule.Name);
                    }
                }
                return ruleList.ToArray();
            }
        }

        /// <summary>
        /// Gets all rules for the specified process and/or subprocess.
        /// </summary>
        /// <param name="process">The process. May be null.</param>
        /// <param name="subProcess">The subprocess. May be null.</param>
        /// <returns>A collection of cached rules.</returns>
        public ICollection<LogicRule> GetRules(string process, string subProcess)
        {
            // A null process or subprocess matches all rules; matching on values is exact and
            // case-sensitive.
            IEnumerable<LogicRule> rules = knownRules.Values.Where(r =>
                                                                   (process == null || r.Process == process) &&
                                                                   (subProcess == null || r.SubProcess == subProcess));

            // The list is copied so callers get a result that later cache changes do not affect.
            return rules.ToList();
        }

        /// <summary>
        /// Gets all rules cached.
        /// </summary>
        /// <returns>A collection of the cached rules.</returns>
        public ICollection<LogicRule> GetRules()
        {
            IEnumerable<LogicRule> rules = knownRules.Values.Select(r => r);

            return rules.ToList();
        }
    }
}
