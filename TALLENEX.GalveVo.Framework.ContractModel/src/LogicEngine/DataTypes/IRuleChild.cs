/*
 * One child of a rule set: its text and its parameter type.
 */
using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes
{
  [CLSCompliant(true)]
  public interface IRuleChild
  {
    String Text { get; set; }
    ParameterType Type { get; set; }
  }
}
