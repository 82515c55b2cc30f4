/*
 * Names one override to expire and the user expiring it.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
    public class ExpireOverrideRequest
    {
        public long OverrideId { get; set; }

        public string UserId { get; set; }
    }
}
