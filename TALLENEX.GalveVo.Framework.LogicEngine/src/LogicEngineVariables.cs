using System.Data.Linq;
using TALLENEX.GalveVo.Framework.Composition;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine.Properties;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Repository;
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Variables used during logic engine execution.
    /// </summary>
    public static class LogicEngineVariables
    {
        /// <summary>
        /// This ParameterCache Key is used to retrieve whether logic engine exceptions are suppressed.
        /// </summary>
        public static readonly string IS_EXCEPTIONS_OFF = "IsExceptionsOff";
        
        /// <summary>
        /// This ParameterCache key is for the table to which a bad data record will be transferred.
        /// </summary>
        public static readonly string EXCEPTION_REDIRECT_TABLE_NAME = "ExceptionRedirectTableName";

        /// <summary>
        /// This parameter cache key is used to store information about the current rule. This is 
        /// the LogicRule object of the current rule.
        /// </summary>
        public static readonly string CURRENT_RULE_DATA = "CurrentRule";

        /// <summary>
        /// This parameter cache key is used to give access to the ac_id currently being processed, in rules execution.
        /// </summary>
        public static readonly string AC_ID = "ac_id";

        /// <summary>
        /// This parameter cache key is used to give access to the number of records being processed, during logic execution.
        /// </summary>
        public static readonly string REC_COUNT = "RecCount";
    }
}
