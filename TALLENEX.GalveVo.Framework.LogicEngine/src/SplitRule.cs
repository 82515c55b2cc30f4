/*
 * Exposes substring extraction as a framework rule. Execute reads the source text, a zero-based
 * start index and a length from the first three parameters and returns that slice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Common;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class SplitRule : LogicRule
    {
        
        public SplitRule(string process, string subProcess)
            : base(0, "Split", ResultType.Number, RuleType.FrameworkCombine, new List<IRuleChild>(), new List<TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ILogicParameter>(), process, subProcess, false, null, null, null, true, 0)
        {

        }

        /// <summary>
        /// Parameters after the third are ignored. The index and length go through Convert.ToInt32,
        /// so numeric strings are accepted. For ("ABCDEF", 2, 3) the result is "CDE". Substring
        /// throws ArgumentOutOfRangeException when start plus length passes the end of the text.
        /// </summary>
        public override object Execute(IList<object> parameters)
        {
            if (parameters == null || parameters.Count < 3) throw new ArgumentException("split requires 3 parameters ( string, startpos, length )");
            string source = (string)parameters[0];
            int start = Convert.ToInt32(parameters[1]);
            int length = Convert.ToInt32(parameters[2]);
            return source.Substring(start,length);
        }

    }

}
