namespace TALLENEX.TM.Framework.DDL
{
    /// <summary>
    /// Values start at 1, so a default 0 is not a defined member.
    /// </summary>
    public enum SchemaTypeEnum
    {
        Physical = 1,
        Logical = 2,
        Source = 3,
        Historical = 4,
        Staging = 5,
        Composition = 6,
        // Other names the metadata managers (038) use for the same types.
        PDM = Physical,
        History = Historical,
        HistoricLogical = Historical,
        SourceFlat = Source,
        SOURCE_VIEW = Source,
        STAGING_VIEW = Staging
    }
}
