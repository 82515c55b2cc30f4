/*
 * Names two truth tests, numbered from one so zero matches neither.
 */
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public enum ConditionOperator
    {
        IsTrue = 1,
        IsFalse = 2
    }
}
