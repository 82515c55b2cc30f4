/*
 * Describes one role by its integer id and display label, as listed in GetAllUserRolesResponse.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace TALLENEX.GalveVo.Framework.ContractModel.Security
{
    [DataContract()]
    public class Role
    {
        [DataMember()]
        public int RoleId { get; set; }
        [DataMember()]
        public String RoleLabel { get; set; }
        
    }
}
