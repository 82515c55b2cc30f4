/*
 * Gives an editable, structured view of a conditional rule (conditions, default actions, default
 * and simple return entries, usings) on top of a LogicRule. Rule properties pass straight through
 * to BaseRule. Deserialize reads BaseRule's flat child list in a fixed order through one shared
 * RuleDeserializingPackage cursor, and AsLogicRule writes the structure back in the same order.
 * Any change to one order must be made in the other, or later fields will read the wrong children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class ConditionalRule
    {
        /// <summary>
        /// Every pass-through property reads from and writes to this rule, so the wrapper and the
        /// rule always share identity, process and scopes.
        /// </summary>
        public LogicRule BaseRule;

        public string Name { get { return BaseRule.Name; } }
        public string Process { get { return BaseRule.Process; } set { BaseRule.Process = value; } }
        public string Note { get { return BaseRule.Note; } set { BaseRule.Note = value; } }
        /// <summary>
        /// Both AlternateId and MasterRuleId return the same RuleId.
        /// </summary>
        public int AlternateId { get { return BaseRule.RuleId; } }
        public int MasterRuleId { get { return BaseRule.RuleId; } }
        public string SubProcess { get { return BaseRule.SubProcess; } set { BaseRule.SubProcess = value; } }

        public List<ConditionRuleCondition> Conditions { get; set; }
        public List<ConditionRuleAction> DefaultActions { get; set; }
        public RuleEntry DefaultReturnRule { get; set; }

        public bool IsSimple { get; set; }
        public RuleEntry SimpleReturnRule { get; set; }

        /// <summary>
        /// Both Id and VersionedRuleId return RuleVersionId.
        /// </summary>
        public long Id { get { return BaseRule.RuleVersionId; } }
        public long VersionedRuleId { get { return BaseRule.RuleVersionId; } }

        /// <summary>
        /// The Scopes list is treated as one value, where 0 means no scope. Setting 5 leaves [5],
        /// setting 0 empties the list, and reading returns only the first entry.
        /// </summary>
        public long Scope
        {
            get
            {
                if (Scopes.Count < 1)
                    return 0;

                return Scopes[0];
            }
            set
            {
                Scopes.Clear();
                if (value != 0)
                    Scopes.Add(value);
            }
        }

        /// <summary>
        /// This is the same list object held by BaseRule, so changes made here change the rule.
        /// </summary>
        public List<long> Scopes { get { return BaseRule.Scopes; } }

        public List<string> Usings;

        /// <summary>
        /// The structured fields are built at once from the rule's current children.
        /// </summary>
        public ConditionalRule(LogicRule rule)
        {
            BaseRule = rule;
            Deserialize();
        }

        /// <summary>
        /// When CreateForImport is true, nothing is read: the collections start empty and both
        /// return entries start as empty Number entries, ready to be filled in.
        /// </summary>
        public ConditionalRule(LogicRule rule, bool CreateForImport)
        {
            BaseRule = rule;

            if (!CreateForImport)
            {
                Deserialize();
            }
            else
            {
                Conditions = new List<ConditionRuleCondition>();
                DefaultActions = new List<ConditionRuleAction>();
                DefaultReturnRule = new RuleEntry(ParameterType.Number, "");
                SimpleReturnRule = new RuleEntry(ParameterType.Number, "");
                Usings = new List<string>();
            }
        }

        /// <summary>
        /// Creates a new rule with a Logical result and Conditional type, an empty process and
        /// empty structured fields.
        /// </summary>
        public ConditionalRule(string name)
        {
            Conditions = new List<ConditionRuleCondition>();
            DefaultActions = new List<ConditionRuleAction>();
            DefaultReturnRule = new RuleEntry(ParameterType.Number, "");
            SimpleReturnRule = new RuleEntry(ParameterType.Number, "");
            Usings = new List<string>();

            BaseRule = new LogicRule(name, ResultType.Logical, RuleType.Conditional, "");
        }

        /// <summary>
        /// The cursor is shared by every Deserialize step, so each step continues from where the
        /// previous one stopped.
        /// </summary>
        private RuleDeserializingPackage deserializingPackage;

        /// <summary>
        /// Returns BaseRule itself, not a copy, after replacing its RulesInSet with freshly
        /// serialized children.
        /// </summary>
        public LogicRule AsLogicRule()
        {
            LogicRule ret = BaseRule;
            ret.RulesInSet = GetRulesInSet();
            return ret;
        }

        /// <summary>
        /// For a simple rule with nothing else set, the result is: the IsSimple flag, the simple
        /// return entry's children, "0" conditions, "0" default actions, the default return entry's
        /// children, and "0" usings.
        /// </summary>
        private List<IRuleChild> GetRulesInSet()
        {
            List<IRuleChild> res = new List<IRuleChild>();
            
            res.AddRange(TurnSimpleStuffIntoChildren());
            res.AddRange(TurnConditionsIntoChildren());
            res.AddRange(TurnDefaultsIntoChildren());
            res.AddRange(TurnUsingsIntoChildren());

            return res;
        }

        private void Deserialize()
        {
            // A new package is created on each call, so reading always starts at the first child.
            deserializingPackage = new RuleDeserializingPackage(BaseRule);

            DeserializeSimpleStuff();
            DeserializeConditions();
            DeserializeDefaults();
            DeserializeUsings();
        }

        private List<IRuleChild> TurnConditionsIntoChildren()
        {
            List<IRuleChild> ret = new List<IRuleChild>();
            // The count comes first so the reader knows how many conditions follow; two conditions
            // give "2" followed by each condition's own children.
            ret.Add(new RuleChild(Conditions.Count.ToString()));
            foreach (var condition in Conditions)
            {
                ret.AddRange(condition.GetRulesInSet());
            }
            return ret;
        }

        private void DeserializeConditions()
        {
            // Each ConditionRuleCondition consumes its own children from the shared package.
            int ccount = deserializingPackage.GetNextChildInt();
            Conditions = new List<ConditionRuleCondition>();
            for (int i = 0; i < ccount; i++)
            {
                Conditions.Add(new ConditionRuleCondition(deserializingPackage));
            }
        }

        private List<IRuleChild> TurnDefaultsIntoChildren()
        {
            List<IRuleChild> res = new List<IRuleChild>();
            res.AddRange(TurnDefaultActionsIntoChildren());
            // The default return entry is written after the default actions, which is the same
            // order DeserializeDefaults reads them in.
            res.AddRange(DefaultReturnRule.GetRulesInSet());
            return res;
        }

        private void DeserializeDefaults()
        {
            DeserializeDefaultActions();
            DefaultReturnRule = new RuleEntry(deserializingPackage);
        }

        private List<IRuleChild> TurnDefaultActionsIntoChildren()
        {
            List<IRuleChild> ret = new List<IRuleChild>();
            ret.Add(new RuleChild(DefaultActions.Count.ToString()));
            foreach (var action in DefaultActions)
            {
                ret.AddRange(action.GetRulesInSet());
            }
            return ret;
        }

        private List<IRuleChild> TurnUsingsIntoChildren()
        {
            List<IRuleChild> ret = new List<IRuleChild>();
            // The count is written before the names; each name is stored as a Number-typed child.
            ret.Add(new RuleChild(Usings.Count.ToString()));

            foreach (var u in Usings)
            {
                ret.Add(new RuleChild(u, ParameterType.Number));
            }

            return ret;
        }

        private void DeserializeUsings()
        {
            Usings = new List<string>();

            int ucount = deserializingPackage.GetNextChildInt();

            for (int i = 0; i < ucount; i++)
            {
                Usings.Add(deserializingPackage.GetNextChildString());
            }
        }

        private void DeserializeDefaultActions()
        {
            DefaultActions = new List<ConditionRuleAction>();

            int dcount = deserializingPackage.GetNextChildInt();

            for (int i = 0; i < dcount; i++)
            {
                DefaultActions.Add(new ConditionRuleAction(deserializingPackage));
            }

        }

        private List<IRuleChild> TurnSimpleStuffIntoChildren()
        {
            List<IRuleChild> ret = new List<IRuleChild>();
            // IsSimple is written as "1" or "0", which GetNextChildBool reads back.
            ret.Add(new RuleChild(BoolOperations.BoolToInt(IsSimple).ToString(), ParameterType.Number));
            ret.AddRange(SimpleReturnRule.GetRulesInSet());
            return ret;
        }

        private void DeserializeSimpleStuff()
        {
            IsSimple = deserializingPackage.GetNextChildBool();
            SimpleReturnRule = new RuleEntry(deserializingPackage);
        }
    }
}
