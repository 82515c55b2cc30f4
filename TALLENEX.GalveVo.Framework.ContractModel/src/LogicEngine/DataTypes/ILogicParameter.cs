/*
 * Read-only view of one parameter given to a rule: its data, result type, parameter type and rule
 * name.
 */
using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes
{
  [CLSCompliant(true)]
  public interface ILogicParameter
  {
    Object Data { get; }
    ResultType DataType { get; }
    ParameterType ParameterType { get; }
		String RuleName { get; }
  }
}
