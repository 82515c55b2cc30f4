using System.Linq;

namespace TALLENEX.GalveVo.Service.Import.ImportService
{
    /// <summary>
    /// This enum represents the current type of import to perform
    /// </summary>
    public enum ImportType
    {
        /// <summary>
        /// Append will not perform any transformations on the target, but will insert any records from the staging table into the destination table.
        /// 
        /// If there is duplication of data within the staging table for this particular batch, duplication on the target may be caused.
        /// </summary>
        Append = 0,
        /// <summary>
        /// Update will insert any records which do not already exist, and will update all records which do already exist.
        /// 
        /// Please note that for updates, if there is a duplication of data within the staging table, duplicate information will be updated,
        /// but the most inclusive will be included in the final update statement.
        /// </summary>
        Update,
        /// <summary>
        /// Replace will insert any records which do not already exist, and will update all records which do already exist.
        /// 
        /// Once that is complete, the portion of the file loaded will entirely replace the file portion of the data on the target.
        /// 
        /// Within this batch duplicate entries will be replaced by the most inclusive of those entries.
        /// </summary>
        Replace,
        /// <summary>
        /// DELETE will delete any values contained within the import
        /// </summary>
        Delete
    }
}
