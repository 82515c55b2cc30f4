using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using System;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Represents a child of a Logic rule.
    /// </summary>
    public class RuleChild : IRuleChild
    {
        /// <summary>
        /// Gets or sets the value or descriptor of a child of a Logic Rule.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the type of the child of a Logic Rule.
        /// </summary>
        public ParameterType Type { get; set; }

        /// <summary>
        /// Constructor for RuleChild.
        /// </summary>
        /// <param name="text">The text or descriptor used for this node.</param>
        /// <param name="type">The node type.</param>
        public RuleChild(string text, ParameterType type)
        {
            // No check is made on text, so a null text can be stored.
            Text = text;
            Type = type;
        }

        /// <summary>
        /// Constructor for RuleChild.
        /// </summary>
        /// <param name="text">The text or descriptor used for this node. The type is set to Function</param>
        public RuleChild(string text)
        {
            // A child made with only a text is treated as a function reference.
            Text = text;
            Type = ParameterType.Rule;
        }
    }
}
