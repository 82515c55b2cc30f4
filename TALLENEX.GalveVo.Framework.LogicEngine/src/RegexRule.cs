using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel;
using System.Text.RegularExpressions;
using TALLENEX.GalveVo.Framework.Composition;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine;
using TALLENEX.GalveVo.Framework.LogicEngine.Properties;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Repository;
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Represents the Regex rule.
    /// </summary>
    public class RegexRule : LogicRule
    {
        /// <summary>
        /// Constructor for RegexRule.
        /// </summary>
        public RegexRule()
            : base("Regex", ResultType.String, RuleType.Internal, "Internal")
        {
        }

        /// <summary>
        /// Executes the rule, providing Regular Expression functionality.
        /// </summary>
        /// <param name="parameters">A list of parameters to be used in the rule. This is as follows:
        /// [0]: The expression to use.
        /// [1]: The text to apply the expression to.
        /// [2]: The replacement string.
        /// This method uses the Regex.Replace method.</param>
        /// <returns>A string in which the appropriate replacements have taken place.</returns>
        public override object Execute(IList<object> parameters)
        {
            // The three items are pattern, input and replacement, in that order.
            if (parameters == null) throw new ArgumentNullException("parameters");

            if (parameters.Count != 3) throw new ArgumentException(Resources.RegexTakesThreeParametersMessage, "parameters");

            // A new Regex is built for every call, and an invalid pattern throws when it is built.
            var r = new Regex((string)parameters[0]);
            // Every match is replaced, and the replacement string may use group references such as
            // $1.
            return r.Replace((string)parameters[1], (string)parameters[2]);
        }
    }
}
