/*
 * Asks for the core details of one override by its id.
 */
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
    public class GetCoreOverrideRequest
    {
        public long OverrideId { get; set; }
    }
}
