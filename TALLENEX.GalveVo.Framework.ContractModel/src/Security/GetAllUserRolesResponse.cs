/*
 * Returns the roles as Role items, each an id and label, with the BaseResponse members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Security
{
    [DataContract()]
    public class GetAllUserRolesResponse:BaseResponse
    {
        [DataMember()]
        public List<Role> Roles { get; set; }
    }
}
