/*
 * Constant rule named False that ignores its parameters and always returns false.
 */
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
	public class FalseRule: LogicRule
	{
		public FalseRule()
			: base("False", ResultType.Logical, RuleType.Constant, @"Internal")
		{}
		public override object Execute(IList<object> parameters)
		{
			return false;
		}
	}
}
