/*
 * Carries a process id, as an int, for a security permission check.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Security
{
    public class IsAllowedSecurityRequest: BaseRequest
    {
        [DataMember()]
        public int ProcessId
        {
            get;
            set;
        }
    }
}
