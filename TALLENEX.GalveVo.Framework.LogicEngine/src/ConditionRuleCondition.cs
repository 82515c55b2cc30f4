using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Defines the rule type for a Condition
    /// </summary>
    public class ConditionRuleCondition
    {
        /// <summary>
        /// The default rule to return if no action was executed
        /// </summary>
        private const string DEFAULT_RETURN_RULE = "False";

        /// <summary>
        /// List of scopes for the action
        /// </summary>
        public List<long> Scopes { get; private set; }

        /// <summary>
        /// Gets or sets the condition rule.
        /// </summary>
        /// <value>The condition rule.</value>
        public RuleEntry ConditionRule { get; set; }

        /// <summary>
        /// Gets or sets the true actions.
        /// </summary>
        /// <value>The true actions.</value>
        public List<ConditionRuleAction> TrueActions { get; set; }

        /// <summary>
        /// Gets or sets the true return rule.
        /// </summary>
        /// <value>The true return rule.</value>
        public RuleEntry TrueReturnRule { get; set; }

        /// <summary>
        /// Gets or sets the false actions.
        /// </summary>
        /// <value>The false actions.</value>
        public List<ConditionRuleAction> FalseActions { get; set; }

        /// <summary>
        /// Gets or sets the false return rule.
        /// </summary>
        /// <value>The false return rule.</value>
        public RuleEntry FalseReturnRule { get; set; }

        /// <summary>
        /// returns the entity scope id assoicated with this condition action.
        /// </summary>
        public long Scope
        {
            // Scope is a single-value view over Scopes: reading gives the first entry, or 0 when
            // the list is empty.
            get
            {
                if (Scopes.Count < 1)
                {
                    return 0;
                }
                return Scopes[0];
            }
            // Setting replaces the whole list, so any extra scopes are dropped; 0 means no scope
            // and leaves the list empty, so reading it back still gives 0.
            set
            {
                Scopes.Clear();
                if (value == 0)
                {
                    return;
                }
                Scopes.Add(value);
            }
        }

        /// <summary>
        /// Gets or sets the condition operator.
        /// </summary>
        /// <value>The condition operator.</value>
        public ConditionOperator ConditionOperator { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionRuleCondition"/> class.
        /// </summary>
        public ConditionRuleCondition()
        {
            Scopes = new List<long>();
            // A new condition starts as the rule "True" tested with IsTrue, so it holds until a
            // real condition rule is set.
            ConditionRule = new RuleEntry(ParameterType.Rule, "True", true);
            TrueActions = new List<ConditionRuleAction>();
            TrueReturnRule = new RuleEntry();
            FalseActions = new List<ConditionRuleAction>();
            FalseReturnRule = new RuleEntry();
            ConditionOperator = ConditionOperator.IsTrue;
        }

        /// <summary>
        /// Returns a List of IRuleChild objects, made up of all children contained within this rule.
        /// </summary>
        /// <returns></returns>
        public List<IRuleChild> GetRulesInSet()
        {
            // The order written here is the order the deserializing constructor reads back:
            // scopes, condition rule, true count and actions, true return rule, false count and
            // actions, false return rule, operator. Change both together or the stream will be
            // misread.
            List<IRuleChild> returnList = new List<IRuleChild>();
            returnList.AddRange(RuleSerializationHelper.GetRulesInSet(Scopes));
            returnList.AddRange(ConditionRule.GetRulesInSet());
            // Each action list is preceded by its count as text so the reader knows how many
            // actions follow; for example two true actions write "2" before their entries.
            returnList.Add(new RuleChild(TrueActions.Count.ToString()));
            foreach (ConditionRuleAction child in TrueActions)
            {
                returnList.AddRange(child.GetRulesInSet());
            }
            returnList.AddRange(TrueReturnRule.GetRulesInSet());
            returnList.Add(new RuleChild(FalseActions.Count.ToString()));
            foreach (ConditionRuleAction child in FalseActions)
            {
                returnList.AddRange(child.GetRulesInSet());
            }
            returnList.AddRange(FalseReturnRule.GetRulesInSet());
            // The operator is written as its integer value, so renumbering ConditionOperator
            // breaks previously flattened rules.
            returnList.Add(new RuleChild(((int)ConditionOperator).ToString()));

            return returnList;
        }

        /// <summary>
        /// Create a ConditionRuleCondition from the serialized stream.
        /// </summary>
        /// <param name="deserializingPackage">The deserializing package.</param>
        public ConditionRuleCondition(RuleDeserializingPackage deserializingPackage)
        {
            // Reads in the same order GetRulesInSet writes; each call consumes the next children
            // from the package.
            Scopes = deserializingPackage.GetNextListOfLongs();
            ConditionRule = new RuleEntry(deserializingPackage);
            int count = deserializingPackage.GetNextChildInt();
            TrueActions = new List<ConditionRuleAction>();
            for (int x = 0; x < count; x++)
            {
                TrueActions.Add(new ConditionRuleAction(deserializingPackage));
            }
            TrueReturnRule = new RuleEntry(deserializingPackage);
            count = deserializingPackage.GetNextChildInt();
            FalseActions = new List<ConditionRuleAction>();
            for (int x = 0; x < count; x++)
            {
                FalseActions.Add(new ConditionRuleAction(deserializingPackage));
            }
            FalseReturnRule = new RuleEntry(deserializingPackage);
            // The integer is cast straight to the enum, so an out-of-range number gives an
            // undefined ConditionOperator rather than an error.
            ConditionOperator = (ConditionOperator)deserializingPackage.GetNextChildInt();
        }

        /// <summary>
        /// Builds a copy from another condition. The rule entries and actions are new objects with
        /// cloned parameters, and Scopes is a new list holding the same scope ids.
        /// </summary>
        public ConditionRuleCondition(ConditionRuleCondition condRuleCondCopyFrom)
        {
            ConditionRule = new RuleEntry(ParameterType.Rule, "True", true);
            TrueActions = new List<ConditionRuleAction>();
            TrueReturnRule = new RuleEntry();
            FalseActions = new List<ConditionRuleAction>();
            FalseReturnRule = new RuleEntry();
            ConditionOperator = ConditionOperator.IsTrue;

            Scopes = new List<long>(condRuleCondCopyFrom.Scopes);

            {
                // Parameters are deep-copied so editing the copy's parameters does not alter the
                // source rule.
                ConditionRule.Parameters = condRuleCondCopyFrom.ConditionRule.Parameters.CloneParameters();

                ConditionRule.RuleId = condRuleCondCopyFrom.ConditionRule.RuleId;
                ConditionRule.Text = condRuleCondCopyFrom.ConditionRule.Text;
                ConditionRule.Type = condRuleCondCopyFrom.ConditionRule.Type;
            }

            TrueActions.AddRange(CreateConditionActions(condRuleCondCopyFrom, condRuleCondCopyFrom.TrueActions));

            {
                TrueReturnRule.RuleId = condRuleCondCopyFrom.TrueReturnRule.RuleId;
                TrueReturnRule.Parameters = condRuleCondCopyFrom.TrueReturnRule.Parameters.CloneParameters();
                TrueReturnRule.Text = condRuleCondCopyFrom.TrueReturnRule.Text;
                TrueReturnRule.Type = condRuleCondCopyFrom.TrueReturnRule.Type;
            }

            FalseActions.AddRange(CreateConditionActions(condRuleCondCopyFrom, condRuleCondCopyFrom.FalseActions));

            {
                FalseReturnRule.RuleId = condRuleCondCopyFrom.FalseReturnRule.RuleId;
                FalseReturnRule.Parameters = condRuleCondCopyFrom.FalseReturnRule.Parameters.CloneParameters();
                FalseReturnRule.Text = condRuleCondCopyFrom.FalseReturnRule.Text;
                FalseReturnRule.Type = condRuleCondCopyFrom.FalseReturnRule.Type;
            }

            ConditionOperator = condRuleCondCopyFrom.ConditionOperator;
        }

        /// <summary>
        /// Action copies keep RuleId, ExecuteByRuleName, Type and Text from the source, with
        /// cloned Parameters.
        /// The condition argument is not read.
        /// </summary>
        private List<ConditionRuleAction> CreateConditionActions(ConditionRuleCondition condition, List<ConditionRuleAction> condRuleCondCopyFromAction)
        {
            List<ConditionRuleAction> returnValValue = new List<ConditionRuleAction>();

            condRuleCondCopyFromAction.ForEach(item =>
            {
                ConditionRuleAction conRuAction = new ConditionRuleAction();
                conRuAction.RuleId = item.RuleId;
                conRuAction.ExecuteByRuleName = item.ExecuteByRuleName;
                conRuAction.Type = item.Type;
                conRuAction.Text = item.Text;

                conRuAction.Parameters = item.Parameters.CloneParameters();
                returnValValue.Add(conRuAction);

            });

            return returnValValue;
        }
    }
}
