/*
 * Runs the import replace steps and prepares the temporary base table they read from.
 * ExecuteReplaceFlow builds a fresh GenericReplaceFlowCollection of IImportReplaceDependency steps
 * into the static _flow field. Inside a new transaction scope it runs each step in collection
 * order on one shared open connection, passing the same param array to every step.
 * CreateBaseTMPDeleteTable uses its own connection: it drops the table named by
 * ReplaceDependency._tmpBaseTableName and can rebuild it from a query the caller supplies.
 */
using System;
using System.Data.SqlClient;
using System.Transactions;

using TALLENEX.GalveVo.Utilities;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.BulkOperation;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Service.Common;

namespace TALLENEX.GalveVo.Service.Import.ImportService.ReplaceMode
{
    public class ImportReplaceService : ReplaceDependency
    {
        private static string connectionString = DDLService.GetDefaultConnectionString();

        private static GenericReplaceFlowCollection<IImportReplaceDependency> _flow;

        public static void ExecuteReplaceFlow(object[] param, bool useTranscactionScope)
        {
            {
                string sqlScript = string.Empty;
                _flow = new GenericReplaceFlowCollection<IImportReplaceDependency>();

                if (_flow != null)
                {
                    if (useTranscactionScope)
                    {
                        // RequiresNew starts a transaction independent of any ambient one, and a
                        // connection opened inside it enlists by default. If a step throws,
                        // Complete is skipped and disposal rolls back the work of every earlier
                        // step.
                        using (var ts = new TransactionScope(TransactionScopeOption.RequiresNew))
                        {
                            LoggingManager.Debug("Replace Mode: [Transaction Scope] Start");
                            using (var myConnection = new SqlConnection(connectionString))
                            {
                                myConnection.Open();
                                foreach (var flowEntry in _flow)
                                {
                                    sqlScript += flowEntry.Execute(param, myConnection);
                                }
                            }
                            ts.Complete();
                            LoggingManager.Debug("Replace Mode: [Transaction Scope] End");
                        }
                    }
                }
            }
        }

        #region History Delete

        public static void CreateBaseTMPDeleteTable(bool createTable, string SQLAcid)
        {
            string tmpTableName = ReplaceDependency._tmpBaseTableName;

            try
            {
                using (var myConnection = new SqlConnection(DDLService.GetDefaultConnectionString()))
                {
                    myConnection.Open();
                    // The drop runs only when a dbo user table (type U) of that name exists, so a
                    // missing table is not an error and the create below never meets an old copy.
                    string sql = string.Format("IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[{0}]') AND type in (N'U')) {1}", tmpTableName, Environment.NewLine);
                    sql += string.Format("DROP TABLE {0}", tmpTableName);
                    LoggingManager.Debug("Create Replace Tmp Table - Start droping table");
                    DataAccessGenericHelper.GenericModify(sql, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, myConnection);
                    LoggingManager.Debug("Create Replace Tmp Table - End droping table");

                    if (createTable)
                    {
                        TableCreator tbCreator = new TableCreator(myConnection, null);
                        tbCreator.DestinationTableName = tmpTableName;
                        // The SQLAcid query runs on the same connection; the columns of its result
                        // give the new table its shape, and its rows are then bulk inserted into
                        // that table.
                        var loadedDataTable = DataAccessGenericHelper.GenericModify(SQLAcid, myConnection);
                        tbCreator.CreateFromDataTable(loadedDataTable);
                        BulkOperationManager.BulkInsert(loadedDataTable, tmpTableName, myConnection, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }

        #endregion //History Delete

    }
}
