/*
 * Declares a rule entry whose parameter type is set to Boolean when it is created new.
 */
namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    using ContractModel.LogicEngine.DataTypes;

    public class ConditionRuleAction : RuleEntry
    {
        public ConditionRuleAction()
        {
            Type = ParameterType.Boolean;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one sets no Type and leaves all setup to the
        /// base constructor.
        /// </summary>
        public ConditionRuleAction(RuleDeserializingPackage serializationPackage)
            : base(serializationPackage)
        {
        }
    }
}
