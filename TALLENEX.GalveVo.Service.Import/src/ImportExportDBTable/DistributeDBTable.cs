/*
 * Gives a concrete class for the inherited SQL Server table copy, passing all four arguments
 * straight to DistributeTableSQL, which does the connecting, transaction and bulk copy.
 */
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using TALLENEX.TM.Utilities;

namespace TALLENEX.GalveVo.Service.Import.ImportExportDBTable
{
    public class DistributeDBTable : BaseImportExportTable
    {
        #region Public Methods
        /// <summary>
        /// DistributeTable
        /// </summary>
        public static void DistributeTable(DataTable dt, string cnnStr, string tableName, string schemaName)
        {
            DistributeTableSQL(dt, cnnStr, tableName, schemaName);
        }
        #endregion
    }
}
