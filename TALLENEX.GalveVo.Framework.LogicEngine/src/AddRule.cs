/*
 * Adds up any number of parameters as decimals for the rule named "Add", which is registered with
 * a Number result.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class AddRule : LogicRule
    {  const string PARAMETER_PROBLEMS_MESSAGE = "Add rule expects parameters";
        public AddRule()
            : base("Add", ResultType.Number, RuleType.External, InternalProcessName)
        {
        }

        public override object Execute(IList<object> parameters)
        {
            // A null list throws, but an empty list returns 0.
            if (parameters == null)
                throw new ArgumentNullException("parameters", PARAMETER_PROBLEMS_MESSAGE);

            decimal res = 0;
            foreach (var param in parameters)
            {
                // Convert.ToDecimal turns a null entry into 0 and throws on values it cannot
                // convert; for example, 2, 3 and null sum to 5.
                res += Convert.ToDecimal(param);
            }
            return res;
        }
    }
}
