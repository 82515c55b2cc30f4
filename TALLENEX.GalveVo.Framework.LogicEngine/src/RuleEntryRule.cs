using System;
using System.Collections.Generic;
using System.Data.Linq;
using TALLENEX.GalveVo.Framework.Composition;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Repository;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Represents a logic rule made up of different 'statements' that can be retrieved, executed and reassembled.
    /// </summary>
    public class RuleEntryRule
    {
        /// <summary>
        /// The package is only set while Deserialize runs and is cleared afterwards.
        /// </summary>
        private RuleDeserializingPackage serializationPackage;

        /// <summary>
        /// Gets or sets the LogicRule that this Entry Rule entends.
        /// </summary>
        public LogicRule BaseRule { get; private set; }

        /// <summary>
        /// Gets or sets the first rule entry.
        /// </summary>
        public RuleEntry RuleEntry { get; set; }

        /// <summary>
        /// Gets or sets the defined resulting data type of this rule.
        /// </summary>
        public ResultType ResultType
        {
            get
            {
                // The result type is held by the base rule, so setting it here also changes the
                // rule that AsLogicRule returns.
                return BaseRule.ResultType;
            }
            set
            {
                BaseRule.ResultType = value;
            }
        }

        /// <summary>
        /// Gets the name of this rule.
        /// </summary>
        public string Name { get { return BaseRule.Name; } }

        /// <summary>
        /// Gets The keywords associated with this rule.
        /// </summary>
        public IList<string> Keywords { get { return BaseRule.Keywords; } }

        /// <summary>
        /// Constructor for EntryRule.
        /// </summary>
        /// <param name="name">The name of the entry rule.</param>
        public RuleEntryRule(string name)
        {
            // A new entry rule has a string result, no process and an empty root entry.
            BaseRule = new LogicRule(name, ResultType.String, RuleType.RuleEntry, "");
            RuleEntry = new RuleEntry();
        }

        /// <summary>
        /// Constructor for EntryRule.
        /// </summary>
        public RuleEntryRule(LogicRule logicRule)
        {
            // The given rule is kept as given, not copied, and its children are read into
            // RuleEntry at once.
            BaseRule = logicRule;
            Deserialize();
        }

        /// <summary>
        /// Gets the list of any parameters that can be received by this rule.
        /// </summary>
        public List<IExpectedParameter> GetExpectedParameters()
        {
            return BaseRule.GetExpectedParameters();
        }

        /// <summary>
        /// Sets the list of parameters that can be received by this rule.
        /// </summary>
        public void SetExpectedParameters(List<IExpectedParameter> expectedParameters)
        {
            BaseRule.SetExpectedParameters(expectedParameters);
        }

        private void Deserialize()
        {
            // The package reads the base rule's children and is used only to build the root entry.
            serializationPackage = new RuleDeserializingPackage(BaseRule);

            RuleEntry = new RuleEntry(serializationPackage);

            serializationPackage = null;
        }

        /// <summary>
        /// Serializes the entry rule.
        /// </summary>
        public LogicRule AsLogicRule()
        {
            // RulesInSet is rebuilt from the entry tree each time and replaces the old children,
            // so edits made directly to RulesInSet are lost.
            BaseRule.RulesInSet = RuleEntry.GetRulesInSet();
            return BaseRule;
        }
    }
}
