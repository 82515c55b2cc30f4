/*
 * A built-in logical rule named True. Execute ignores its parameters, null included, and always
 * returns true.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Common;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class TrueRule : LogicRule
    {
 
        public TrueRule()
            : base("True", ResultType.Logical, RuleType.Internal,"Internal")
        {
        
        }

        public override object Execute(IList<object> parameters)
        {
            return true;
        }

    }

}
