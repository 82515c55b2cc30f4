/*
 * Creates a fresh guard object for a GuardConditionType; ForEyes and DismissOnly are the only
 * mapped types.
 */
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Service.StateMachine.GuardConditions;

namespace TALLENEX.GalveVo.Service.StateMachine
{
    public static class GuardConditionFactory
    {
        public static IGuardCondition GuardCondtionInstance(GuardConditionType type)
        {
            switch (type)
            {
                case GuardConditionType.ForEyes:
                    {
                        return new ForEyesGuardCondition();
                    }
                case GuardConditionType.DismissOnly:
                    {
                        return new GuardConditions.DismissOnlyGuardCondition();
                    }
            }
            // Every other type, including values cast from unknown ids, yields null, so callers
            // must check the result before calling CheckCondition.
            return null;
        }
    }
}
