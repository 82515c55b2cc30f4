using System.Data.Linq;
using TALLENEX.GalveVo.Framework.Composition;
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
    /// A class that holds information about a parameter (input, subrule, output)
    /// used in a logic rule.
    /// </summary>
    public class LogicParameter : ILogicParameter
    {
        /// <summary>
        /// Constructor for LogicParameter.
        /// </summary>
        /// <param name="data">The value associated with this parameter.</param>
        /// <param name="dataType">The declared data type of this parameter.</param>
        /// <param name="parameterType">The declared type of the parameter (context parameter, property, etc).</param>
        public LogicParameter(object data, ResultType dataType, ParameterType parameterType)
        {
            // The value is stored as given and never copied or checked, so a nested rule parameter
            // must carry its rule name as a string here.
            Data = data;
            // The declared data type is kept apart from the value, so a null value still keeps its
            // type.
            DataType = dataType;
            // The parameter type decides how the engine reads Data; for a nested rule it is the
            // rule name read by RuleName.
            ParameterType = parameterType;
        }

        /// <summary>
        /// Gets the declared data type of the parameter.
        /// </summary>
        public ResultType DataType { get; private set; }

        /// <summary>
        /// Gets the value associated with this parameter.
        /// </summary>
        public object Data { get; private set; }

        /// <summary>
        /// Gets the type of the parameter.
        /// </summary>
        public ParameterType ParameterType { get; private set; }

        /// <summary>
        /// Gets the name of the rule, if this parameter represents a nested rule.
        /// </summary>
        public string RuleName { get { return (string)Data; } }
    }
}
