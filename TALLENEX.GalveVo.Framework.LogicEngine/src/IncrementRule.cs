/*
 * Constant rule that returns its first parameter, converted to decimal, plus one; e.g. 4 gives 5,
 * and null gives 1.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
	public class IncrementRule: LogicRule
	{
		public IncrementRule()
			: base("Increment", ResultType.Number, RuleType.Constant, @"Internal")
		{}
		public override object Execute(IList<object> parameters)
		{
			decimal x = Convert.ToDecimal(parameters[0]);
			return ++x;
		}
	}
}
