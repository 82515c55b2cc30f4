using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes
{
  [CLSCompliant(true)]
  public enum ParameterType
  {
    /// <summary>
    /// Starts at 1, so 0 is not a valid parameter type.
    /// </summary>
    Static = 1,
    Rule = 2,
    Variable = 3,
    Attribute = 4,
    AttributeName = 5,
    /// <summary>
    /// Need a way to input a literal expression
    /// </summary>
    Expression = 6
  }
}
