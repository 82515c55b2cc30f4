/*
 * Carries an activity type, a process id and a user id for expiring overrides by process.
 */
using System.Runtime.Serialization;
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
    public class ExpireOverridesByProcessIdRequest
    {
        [DataMember()]
        public ActivityType Activity { get; set; }
        [DataMember()]
        public long ProcessId { get; set; }
        [DataMember()]
        public string UserId { get; set; }
    }
}
