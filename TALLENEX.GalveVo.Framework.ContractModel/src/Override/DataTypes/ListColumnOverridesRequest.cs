namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
    /// <summary>
    /// ProcessId is a non-nullable long, so the summary's "not specified" can only be its default
    /// value.
    /// </summary>
    public class ListColumnOverridesRequest
    {
        /// <summary>
        /// Optional: Specify to only return overrides associated with a particular process
        /// Or retrieve all overrides if it's not specified
        /// </summary>
        public long ProcessId { get; set; }
        
        /// <summary>
        /// Optional: Specify to only return overrides on a particular column
        /// Or retrieve all overrides if it's not specified
        /// </summary>
        public string TargetAttributeName { get; set; }

        /// <summary>
        /// Indicates if to return expired overrides
        /// </summary>
        public bool IncludeExpired { get; set; }
    }
}
