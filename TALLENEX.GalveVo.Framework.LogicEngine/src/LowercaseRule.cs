using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel;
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
    /// Represents the Lowercase rule.
    /// </summary>
    public class LowercaseRule : LogicRule
    {
        /// <summary>
        /// The name of the internal rule.
        /// </summary>
        public const string RuleName = "Lowercase";
        
        /// <summary>
        /// Constructor for LowercaseRule.
        /// </summary>
        public LowercaseRule()
            : base(RuleName, ResultType.String, RuleType.Internal, "Internal")
        {
        }

        /// <summary>
        /// Executes the lowercase rule.
        /// </summary>
        /// <param name="parameters">A list of parameters supplied to this rule. Expects one parameter, a string to convert to lowercase.</param>
        /// <returns>The lowercase version of the supplied string.</returns>
        public override object Execute(IList<object> parameters)
        {
            // Only a null list is checked; an empty list fails on indexing and a non-string first
            // item fails the cast.
            if (parameters == null) throw new ArgumentNullException("parameters");
            // ToLower uses the current culture, so the result can differ between machines with
            // different culture settings.
            return ((string)parameters[0]).ToLower();
        }
    }
}
