/*
 * A rule named "Concat" that joins its parameters into a single Text result.
 */
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class ConcatenationRule : LogicRule
    {
        #region Constants

        public const string RuleName = "Concat";
        
        #endregion

        /// <summary>
        /// The rule id is 0, with no children or parameters, no inverted result, null data, note
        /// and keywords, enabled, and priority 0.
        /// </summary>
        public ConcatenationRule(string process, string subProcess) : base(0, RuleName, ResultType.Text, RuleType.External, new List<IRuleChild>(), new List<ILogicParameter>(), process, subProcess, false, null, null, null, true, 0)
        {
        }

        public override object Execute(IList<object> parameters)
        {
            // A null or empty list gives an empty string rather than an error.
            if (parameters == null || parameters.Count == 0)
            {
                return string.Empty;
            }
            else
            {
                string res = string.Empty;
                foreach (var param in parameters)
                {
                    // string.Concat turns null into an empty string, so "a", 1 and null give "a1".
                    res = string.Concat(res, param);
                }
                return res;
            }
        }
    }
}
