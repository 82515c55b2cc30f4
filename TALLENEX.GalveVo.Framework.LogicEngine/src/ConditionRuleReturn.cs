using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Defines the entity condition return object.
    /// </summary>
    internal class ConditionRuleReturn
    {
        /// <summary>
        /// returns the ReturnValue(if any)
        /// </summary>
        public object ReturnValue { get; set; }
        /// <summary>
        /// Gets or sets the ConditionEvaluation
        /// </summary>
        public bool ConditionEvaluation { get; set; }
    }
}
