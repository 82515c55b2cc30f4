using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel;
using System.Linq;
using TALLENEX.GalveVo.Framework.Composition;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine;
using TALLENEX.GalveVo.Framework.LogicEngine.Properties;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Repository;
using System.Globalization;
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// The MacroExpansionRule class represents a rule to dynamically build strings representing SQL statements.
    /// </summary>
    public class MacroExpansionRule : LogicRule
    {
        /// <summary>
        /// Constructor for MacroExpansionRule.
        /// </summary>
        public MacroExpansionRule()
            : base("MacroExpansion", ResultType.String, RuleType.Internal, "Internal")
        {
        }

        /// <summary>
        /// Executes the rule.
        /// </summary>
        /// <param name="parameters">A list of parameters to be used in the rule. This is as follows:
        /// [0] the 'macro' string. Portions of this string to be replaced are prefixed by %.
        /// eg %1
        /// [1..n] substitution strings, each replacing the matching %n in [0].
        /// </param>
        /// <returns>A string in which the portions of the 'macro' are substituted.</returns>
        public override object Execute(IList<object> parameters)
        {
            // The macro string and at least one substitution are required.
            if (parameters == null) throw new ArgumentNullException("parameters");
            // A list with only the macro string is refused, even though it would need no
            // substitution.
            if (parameters.Count < 2) throw new ArgumentException(Resources.InsufficientMacroParameters, "parameters");

            // The macro must be a string; each substitution must also be a string, or the cast in
            // the loop fails.
            var output = (string)parameters[0];

            // The for loop bulds the string from the end to the front so that
            // double digit substitutions are handled correctly.
            // i.e. if we start at the front, we can replace %1 in %10 and be left with 0, but if we
            // go from the end, the %10 is replaced first.
            for (var i = parameters.Count - 1; 1 <= i; i--)
            {
                // Parameter i replaces every "%i" marker; with eleven substitutions, "%10" and
                // "%11" are replaced before "%1", so "%10" is never read as "%1" followed by 0.
                output = output.Replace("%" + i.ToString(CultureInfo.InvariantCulture), (string)parameters[i]);
            }
            return output;
        }
    }
}
