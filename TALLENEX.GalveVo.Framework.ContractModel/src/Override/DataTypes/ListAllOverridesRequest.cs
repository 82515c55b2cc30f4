using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
    /// <summary>
    /// ActivityId filters only when IncludeExpired is false, per its summary.
    /// </summary>
    public class ListAllOverridesRequest
    {
        public bool IncludeExpired { get; set; }

        /// <summary>
        /// This filter will take effect only if we only retrieving
        /// active overrides
        /// </summary>
        public ActivityType? ActivityId { get; set; }
    }
}
