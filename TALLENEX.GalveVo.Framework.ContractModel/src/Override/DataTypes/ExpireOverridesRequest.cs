/*
 * Carries an activity type and a user id for expiring overrides. Unlike the by-process variant, it
 * gives no process id.
 */
using System.Runtime.Serialization;
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
    [DataContract()]
    public class ExpireOverridesRequest : BaseRequest
    {
        [DataMember()]
        public ActivityType Activity { get; set; }
        [DataMember()]
        public string UserId { get; set; }
    }
}
