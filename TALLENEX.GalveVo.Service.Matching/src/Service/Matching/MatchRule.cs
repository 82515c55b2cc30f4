/*
 * Wraps a LogicRule whose RulesInSet children have fixed positions: index 0 holds the action text,
 * index 1 the scope, and any further children are attribute names. The constructors either copy
 * those children into Action, Scope and Attributes or create a new LogicRule from a name.
 * AsLogicRule writes the properties back to the same BaseRule. Edits to Action, Scope or
 * Attributes reach BaseRule only when AsLogicRule runs, but Priority is written to BaseRule
 * straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.TM.Framework.DDL;


namespace TALLENEX.GalveVo.Service.Matching
{
    /// <summary>
    /// Helper class to simplify interacting with the base LogicRule class
    /// Contains same info, just easier to use
    /// </summary>
    public class MatchRule
    {
        public enum QualityType
        {
            Good = 1,
            Fair = 2,
            Poor = 3,
            Fail = 4,
            Garbage = 999
        }

        public LogicRule BaseRule
        {
            get;
            private set;
        }

        /// <summary>
        /// Main constructor to import from existing logic rules
        /// </summary>
        /// <param name="rule"></param>
        public MatchRule(LogicRule rule)
        {
            // For a null rule, BaseRule and Attributes stay null, so any member that reads them
            // throws NullReferenceException.
            if (rule == null)
                return;

            BaseRule = rule;
            Attributes = new List<string>();

            // The rule needs at least two children, or this line throws
            // ArgumentOutOfRangeException. For example, children "1", "Global", "Surname" and
            // "DOB" give Action "1", Scope "Global" and Attributes [Surname, DOB].
            Action = rule.RulesInSet[0].Text;
            Scope = rule.RulesInSet[1].Text;
            for (int i = 2; i < rule.RulesInSet.Count; i++)
                Attributes.Add(rule.RulesInSet[i].Text);
        }

        /// <summary>
        /// Overloaded constructor if using this purely to get action/scope/attribute field names
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="CreateForImport"></param>
        public MatchRule(LogicRule rule, bool CreateForImport)
        {
            if (rule == null)
                return;

            BaseRule = rule;

            // When CreateForImport is true, only BaseRule is set, and Action, Scope and Attributes
            // stay null.
            if (!CreateForImport)
            {
                Attributes = new List<string>();

                Action = rule.RulesInSet[0].Text;
                Scope = rule.RulesInSet[1].Text;
                for (int i = 2; i < rule.RulesInSet.Count; i++)
                    Attributes.Add(rule.RulesInSet[i].Text);
            }
        }
        /// <summary>
        /// Constructor to create a new rule in the required format - either made up or from metadata
        /// </summary>
        /// <param name="name"></param>
        public MatchRule(string name)
        {
            // A new rule has no children until AsLogicRule fills them from the properties.
            BaseRule = new LogicRule(name,
                                     ResultType.Literal,
                                     RuleType.MatchRule, 
                                     MatchingRuleHelper.MatchingProcessName);

            Attributes = new List<string>();           
        }

        public int Id
        {
            get
            {
                return BaseRule.RuleVersionId;
            }
        }
        public int AlternateId
        {
            get
            {
                return BaseRule.RuleId;
            }
        }

        public string Name
        {
            get
            {
                return BaseRule.Name;
            }
        }
      
        /// <summary>
        /// Returns the enum names in declaration order, from Good through Garbage.
        /// </summary>
        public static string[] GetQualityTypes()
        {
            return Enum.GetNames(typeof(QualityType));
        }

        public string Action
        {
            get;
            set;
        }
        public QualityType Quality
        {
            get
            {
                int qualityValue;
                // Text that is not a number gives Fail. Numbers are cast without a range check, so
                // "1" gives Good ("Good Match"), while "5" gives an undefined value that
                // QualityName prints as "5 Match".
                if (!int.TryParse(Action, out qualityValue))
                    return QualityType.Fail;
                else
                    return (QualityType)qualityValue;
            }
        }
        public string QualityName
        {
            get
            {
                return string.Format("{0} Match", Quality);
            }
        }
        public string Scope
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike Action and Scope, Priority has no copy of its own and reads and writes BaseRule
        /// directly.
        /// </summary>
        public int Priority
        {
            get
            {
                return BaseRule.Priority;
            }
            set
            {
                BaseRule.Priority = value;
            }
        }
        public List<string> Attributes
        {
            get;
            set;
        }
        public string EntityName
        {
            get;
            set;
        }
        public string AttributesAsText
        {
            get
            {
                //If no EntityName is present just use the names as-is
                if (string.IsNullOrEmpty(EntityName))
                    return string.Join(";", Attributes.ToArray());

                // Returns labels in the entity's attribute order, not in the order of Attributes,
                // and skips any name the entity does not define. An EntityName that is not in the
                // model makes the lookup fail.
                return string.Join(";", new DDLService().LDM.Entities[EntityName].Attributes
                                                .Where(a => Attributes.Contains(a.AttributeName))
                                                .Select(a => a.AttributeLabel).ToArray());
            } 
        }

        public LogicRule AsLogicRule()
        {
            // Builds the children in the order the constructors read them back: action, then
            // scope, then each attribute. This replaces the whole list and returns the same
            // BaseRule object, not a copy.
            List<IRuleChild> child = new List<IRuleChild>();

            child.Add(new RuleChild(Action));
            child.Add(new RuleChild(Scope));

            foreach (string attribute in Attributes)
                child.Add(new RuleChild(attribute));

            BaseRule.RulesInSet = child;

            return BaseRule;
        }
    }
}
