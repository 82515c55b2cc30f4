/*
 * One parameter a rule expects: its description, order, result type, whether it repeats, and a
 * string form of it.
 */
using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes
{
  [CLSCompliant(true)]
  public interface IExpectedParameter
  {
    string Description { get; set; }
    Int32 Order { get; set; }
    ResultType Type { get; set; }
    Boolean IsRepeating { get; set; }
    string ToExpectedParameterString();
  }
}
