namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Enumerate of Sql excetion number
    /// </summary>
    public enum SqlExceptionNumber
    {
        /// <summary> Foreign key conflict </summary>
        ForeignKeyConflict = 547,
        /// <summary> Duplicate key </summary>
        DuplicateKey = 2627
    }
}
