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
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// The ReturnValueRule rule.
    /// </summary>
    public class ReturnValueRule : LogicRule
    {
        /// <summary>
        /// Constructor for ReturnValueRule.
        /// </summary>
        public ReturnValueRule()
            : base("ReturnValue", ResultType.String, RuleType.InternalDynamicRule, "Internal")
        {
        }

        /// <summary>
        /// Executes the ReturnValue rule.
        /// </summary>
        /// <param name="parameters">A list of parameters to be used in the rule. This is as follows:
        /// [0] The value to return.
        /// </param>
        /// <returns>The given parameter</returns>
        public override object Execute(IList<object> parameters)
        {
            // A null list and an empty list both raise the same exception.
            if (parameters == null || parameters.Count < 1)
            {
                throw new ArgumentException("ReturnValue requires a parameter.");
            }
            // The first value is returned unchanged whatever its type, and any further items are
            // ignored.
            return parameters[0];
        }
    }
}
