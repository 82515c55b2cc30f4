namespace TALLENEX.GalveVo.Service.Composition
{
    /// <summary>
    /// Identifies an override applied to a column of a composition view for a given source row.
    /// </summary>
    public class CompositionAppliedOverride
    {
        /// <summary>
        /// Plain settable fields with no checks, so any combination of ids, including zero, can be
        /// stored.
        /// </summary>
        public long OverrideId { get; set; }
        public long SourceRowId { get; set; }
        public long CompositionViewId { get; set; }
        public string CompositionColumnName { get; set; }
    }
}
