namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// The data stores a composition column is taken from, as written in CompositionRuleColumn.DataStore
    /// and as the first part of a four-part attribute name (see CompositionHelper.Get4PartAttributeQualifiers).
    /// </summary>
    public static class DataStoreEnumerator
    {
        public const string LDM = "ldm";
        public const string Source = "source";
    }
}
