/*
 * Produces one distribution of a composition view, either as a delimited flat file or as a
 * database table, and tracks in adm.distributed_row which source rows each distribution and worker
 * has received. Both public methods call the private DistributeComposition and turn any exception
 * into a logged false result. When the distribution definition carries exception management, a
 * delta filter is passed to the view query unless ReleaseAllValidRecords is set. The fetched rows
 * are recorded before output is written, and those records are deleted again if writing fails. A
 * view that still holds unrecorded rows yields a reschedule time. Without exception management the
 * fetched view is written whole and nothing is recorded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.GalveVo.Distribution.Helpers;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Service.Composition;
using TALLENEX.GalveVo.Service.Import;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Framework.DistributionEngine
{
    public class CompositionDistributor
    {
        /// <summary>
        /// Bookkeeping table holding distribution_id, worker_id and row_id for each delivered row;
        /// the delta filter, the completeness check, the insert and the delete all read or write
        /// it.
        /// </summary>
        public static readonly string DISTRIBUTED_ROW_TABLE = "adm.distributed_row";

        /// <summary>
        /// Supplies the repository connection string used by the bookkeeping queries;
        /// DistributeComposition builds its own local DDLService for schema lookups and
        /// definitions.
        /// </summary>
        private TALLENEX.TM.Framework.DDL.DDLService ddl;
        CompositionService _compositionService;


        public CompositionDistributor()
        {
            ddl = new TALLENEX.TM.Framework.DDL.DDLService();
            _compositionService = new CompositionService();
        }


        /// <summary>
        /// Used as the CompositionService.DeltaFilter: appends to selectSQL a NOT EXISTS test that
        /// drops each view row whose source_row_id is already recorded in distributed_row for this
        /// distribution and worker. The two ids are formatted straight into the SQL text as
        /// numbers.
        /// </summary>
        private string ApplyDeltaFilter(string selectSQL, long workerId, long distributionId)
        {
            return string.Format(
                @"{0}
                    {2} NOT EXISTS
                    (SELECT NULL
                    FROM {3} dr
                    WHERE [compositionView].[source_row_id] = dr.row_id
                    AND dr.distribution_id = {4}
                    AND dr.worker_id = {5})", 
                selectSQL,
                Environment.NewLine,
                // this is just a hack to say whether it is a new select with one where clause (UnmatchedRecords ViewType)
                // or a second where clause so that to be appended (HistoryOfRecords ViewType)
                ("WHERE" +
                        // automatic dependency on the format above
                        @"{0}
                    {2} NOT EXISTS
                    (SELECT NULL
                    FROM {3} dr
                    WHERE [compositionView].[source_row_id] = dr.row_id
                    AND dr.distribution_id = {4}
                    AND dr.worker_id = {5})"
                ).Contains("WHERE") ? "AND" : "WHERE",
                DISTRIBUTED_ROW_TABLE,
                distributionId,
                workerId);
        }


        /// <summary>
        /// Writes the view to a .txt file named outputFileName plus a timestamp. Any exception is
        /// logged as both a system and a business error and reported as false, with
        /// rescheduleStartTime set to DateTime.MinValue, the same value a run that needs no
        /// reschedule returns.
        /// </summary>
        public bool DistributeLatestCompositionAsFlatFile(
            long compositionViewId, 
            string compositionName, 
            string outputFileName, 
            char separator,
            long distributionId,
            long workerId,
            out DateTime rescheduleStartTime)
        {
            try
            {
                DistributeComposition(compositionName, compositionViewId, outputFileName, separator, distributionId, workerId, out rescheduleStartTime, "txt", false);
            }
            catch (Exception ex)
            {
                string log = string.Format("ERROR: DistributeLatestCompositionAsFlatFile with compositionViewId ={0}, File Name {1} failed.",
                    compositionViewId.ToString(), outputFileName);

                LoggingManager.LogGalveVoSystemError(log, ex);
                LoggingManager.LogGalveVoBusinessError(log);

                rescheduleStartTime = DateTime.MinValue;

                return false;
            }

            return true;
        }


        public bool DistributeLatestCompositionAsRemoteTable(
            long compositionViewId,
            string compositionName,
            long distributionId,
            long workerId,
            out DateTime rescheduleStartTime)
        {
            try
            {
                // The empty name becomes just the timestamp suffix, and a null extension adds no
                // dot, so the target table is named compositionName_<timestamp>; the separator is
                // not used on the table path.
                DistributeComposition(compositionName, compositionViewId, "", '|', distributionId, workerId, out rescheduleStartTime, null, true);
            }
            catch (Exception ex)
            {
                string log = string.Format("ERROR: DistributeLatestCompositionAsRemoteTable with compositionViewId ={0}, Table Name {1} failed.",
                    compositionViewId.ToString(), compositionName);

                LoggingManager.LogGalveVoSystemError(log, ex);
                LoggingManager.LogGalveVoBusinessError(log);

                rescheduleStartTime = DateTime.MinValue;

                return false;
            }

            return true;
        }


        /// <summary>
        /// Records the fetched rows in distributed_row and returns how many were newly inserted,
        /// which DistributeComposition uses as its row count; rows already recorded for this
        /// distribution and worker are not counted, so a fetch of only old rows returns 0 and no
        /// output is written.
        /// </summary>
        private int UpdateDistributedRows(DataTable source, long distributionId, long workerId, string outputFileName)
        {
            // Works on a copy so the caller's table keeps its columns for the output written
            // afterwards.
            DataTable sourceData = source.Copy();
            int rowAffected = 0;

            int colNum = sourceData.Columns.Count;
            // Walks from the right so removals don't shift unvisited indexes; column 0 is never
            // visited and so always kept, along with source_row_id. Example: [composition_view_id,
            // a, source_row_id, b] becomes [composition_view_id, source_row_id].
            for (int col = colNum - 1; col > 0; col--)
            {
                if (sourceData.Columns[col].ColumnName != "source_row_id")
                {
                    sourceData.Columns.RemoveAt(col);
                }
            }

            if (sourceData.Columns.Contains("composition_view_id"))
            {
                sourceData.Columns.Remove("composition_view_id");
            }

            // Once composition_view_id is gone the table is [source_row_id]; adding three columns
            // and then reordering gives [distribution_id, worker_id, source_row_id,
            // output_file_name], matching the #tmp columns, since SqlBulkCopy without column
            // mappings maps by ordinal.
            sourceData.Columns.Add("distribution_id", Type.GetType("System.Int64"));
            sourceData.Columns.Add("worker_id", Type.GetType("System.Int64"));
            sourceData.Columns.Add("output_file_name", Type.GetType("System.String"));

            sourceData.Columns["distribution_id"].SetOrdinal(0);
            sourceData.Columns["worker_id"].SetOrdinal(1);
            sourceData.Columns["output_file_name"].SetOrdinal(3);

            foreach (DataRow row in sourceData.Rows)
            {
                row["distribution_id"] = distributionId;
                row["worker_id"] = workerId;
                row["output_file_name"] = outputFileName;
            }

            using (SqlConnection connection = new SqlConnection(ddl.ApplicationRepository.ConnectionString))
            {
                connection.Open();

                // A name starting with # is a SQL Server local temporary table tied to this
                // connection, so the create, the bulk copy and the insert must all run on the same
                // open connection; it is dropped when the connection closes.
                string tmpTableName = "#tmp";
                string sql = "create table [{0}] (distribution_id bigint, worker_id bigint, row_id bigint, output_file_name nvarchar(255))";
                sql = string.Format(sql, tmpTableName);

                SqlCommand comm = new SqlCommand(sql, connection);
                // A timeout of 0 means the command waits without limit, which large views may
                // need.
                comm.CommandTimeout = 0;
                comm.ExecuteNonQuery();


                using (SqlBulkCopy bulk = new SqlBulkCopy(connection))
                {
                    bulk.DestinationTableName = tmpTableName;
                    bulk.BulkCopyTimeout = 0;
                    bulk.WriteToServer(sourceData);
                }

                // compensate CompositionService.DeltaFilter on 
                // [select distribution_di from record_authorisation where source_row_id = row_id ...]
                // and avoided catastrophe:
                // Violation of PRIMARY KEY constraint 'pk_distributed_row'. Cannot insert duplicate key in object 'adm_txn.distributed_row'. The statement has been terminated.
                sql = @"insert {0} (distribution_id, worker_id, row_id, output_file_name)
                                select distribution_id, worker_id, row_id, output_file_name
                                from [{1}] t
                                where not exists (select null
                                            from {0} dr
                                            where dr.worker_id = t.worker_id
                                            and dr.distribution_id = t.distribution_id
                                            and dr.row_id = t.row_id)";
                sql = string.Format(sql, DISTRIBUTED_ROW_TABLE, tmpTableName);

                comm = new SqlCommand(sql, connection);
                comm.CommandTimeout = 0;
                // ExecuteNonQuery returns the number of rows the insert added, leaving out those
                // skipped by NOT EXISTS.
                rowAffected = comm.ExecuteNonQuery();

                connection.Close();
            }

            return rowAffected;
        }


        /// <summary>
        /// Removes the rows recorded for this distribution and worker under the given output file name.
        /// </summary>
        private void RemoveDistributedRows(long distributionId, long workerId, string outputFileName)
        {
            using (SqlConnection connection = new SqlConnection(ddl.ApplicationRepository.ConnectionString))
            {
                connection.Open();
                // Matching on the timestamped output file name removes only the rows recorded by
                // one run and leaves earlier runs' records in place.
                string sql = string.Format("delete from {0} where distribution_id = @distributionId and worker_id = @workerId and output_file_name = @outputFileName", DISTRIBUTED_ROW_TABLE);
                using (SqlCommand comm = new SqlCommand(sql, connection))
                {
                    comm.Parameters.AddWithValue("@distributionId", distributionId);
                    comm.Parameters.AddWithValue("@workerId", workerId);
                    comm.Parameters.AddWithValue("@outputFileName", outputFileName);
                    comm.CommandTimeout = 0;
                    comm.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// True when every source_row_id of the view in the source table is recorded for this
        /// distribution. The count is 0 for an empty view, so an empty view counts as complete.
        /// </summary>
        private bool IsDistributionComplete(
            long distributionId,
            string sourceTableName,
            long compositionViewId,
            long worker_id)
        {
            // Counts the view's rows in the composition table that have no distributed_row entry;
            // the view id is a parameter, while the table names and ids are formatted in.
            string isDistComplete = string.Format(
                @"select count(*)
                                from {0} s
                                where s.composition_view_id = @compositionViewId
                                and not exists (select null 
                                from {1} dr
                                where s.source_row_id = dr.row_id
                                and dr.distribution_id = {2} and worker_id = {3} )",
                sourceTableName, DISTRIBUTED_ROW_TABLE, distributionId, worker_id);

            SqlCommand command = new SqlCommand(isDistComplete);
            command.Parameters.AddWithValue("@compositionViewId", compositionViewId);

            using (command)
            {   object result = ddl.ApplicationRepository.ExecuteScalarQuery(command);

                return Convert.ToInt64(result) == 0;
            }
        }

        /// <summary>
        /// True only when an exception distribution exists with a positive id and at least one
        /// severity; otherwise the caller takes the plain path that records nothing.
        /// </summary>
        private Boolean IsExceptionManagementRequired(DistributionFileDefinition dfd) 
        {
            // cannot throw an exception because this may be a legacy distribution without the exception management (all other objects are null)
            // the only catch is that an invalid Distribution without ExceptionSeverities will not work

            if (dfd.ExceptionDistribution == null)
            {
                return false;
            }
            if (dfd.ExceptionDistribution.ExceptionDistributionId <= 0)
            {
                return false;
            }
            if (dfd.ExceptionDistribution.ExceptionSeverities == null)
            {
                return false;
            }
            if (dfd.ExceptionDistribution.ExceptionSeverities.Count == 0)
            {
                return false;
            }   
            
            return true;
        }

        private void DistributeComposition(
            string compositionName,
            long compositionViewId,
            string outputFileName,
            char separator,
            long distributionId,
            long workerId,
            out DateTime rescheduleStartTime,
            string fileNameExtension,
            bool distributeToTable)
        {
            // This local DDLService shadows the field; the schema lookups and the definition
            // helper use it, while the bookkeeping methods use the field's connection string.
            DDLService ddl = new DDLService();
            using (SimpleDataAccess dataAccess = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            {
                bool rescheduleDistribution = false;

                TALLENEX.GalveVo.Distribution.Helpers.DistributionFileDefinitionHelper distributionFileDefHelper = new TALLENEX.GalveVo.Distribution.Helpers.DistributionFileDefinitionHelper(ddl);
                DistributionFileDefinition dfd = distributionFileDefHelper.GetDistributionFileDefinitionById(distributionId);

                int rows = 0;

                // ToString("s") gives yyyy-MM-ddTHH:mm:ss; removing dashes and colons leaves
                // yyyyMMddTHHmmss, so an output name "out" becomes out_yyyyMMddTHHmmss.txt. This
                // stamped name is both the output target and the key stored with the recorded
                // rows.
                string timeId = DateTime.Now.ToString("s").Replace("-", "").Replace(":", "");

                outputFileName = String.Format("{0}_{1}", outputFileName, timeId);

                if (fileNameExtension != null)
                {
                    outputFileName = string.Format("{0}.{1}", outputFileName, fileNameExtension);
                }

                Entity viewDescriptionTable = ddl.Schemas["adm"].Entities["composition_view_description"];
                // The composition entity is matched by its label, and the first match is used.
                Entity compositionTable = ddl.Schemas[CompositionService.CompositionSchemaName].Entities.Where(
                    e => e.EntityLabel == compositionName).FirstOrDefault();

                DataTable data;

                if (IsExceptionManagementRequired(dfd))
                {
                    // Severity ids and the optional actioned status are passed to the view query
                    // as lists; an unset actioned status gives an empty list.
                    List<long> exceptionSeverities = new List<long>();
                    foreach (ExceptionSeverityDefinition ed in dfd.ExceptionDistribution.ExceptionSeverities )
                    { exceptionSeverities.Add(ed.ExceptionSeverityId); }

                    List<long> actionedStatuses = new List<long>();
                    if (dfd.ExceptionDistribution.ExceptionActionedStatusId != null)
                    {   actionedStatuses.Add(dfd.ExceptionDistribution.ExceptionActionedStatusId.Value);    }


                    Boolean holdAllRecords = dfd.ExceptionDistribution.HoldAllRecords;
                    CompositionService.DeltaFilter distributionFilter;
                    // With ReleaseAllValidRecords no delta filter is passed, so previously
                    // distributed rows are not excluded by the query; UpdateDistributedRows still
                    // avoids inserting them twice and leaves them out of its count.
                    if (dfd.ExceptionDistribution.ReleaseAllValidRecords)
                    {   distributionFilter = null;  }
                    else
                    {   distributionFilter = this.ApplyDeltaFilter;   }

                    data = _compositionService.GetCompositionView(compositionTable, viewDescriptionTable, compositionViewId,
                                actionedStatuses, exceptionSeverities, holdAllRecords,
                                distributionFilter,
                                distributionId,
                                workerId,
                                dataAccess, null);

                    // Rows are recorded before any output is written; if writing fails, the catch
                    // below deletes them again. The completeness check that follows decides
                    // whether a reschedule time is returned.
                    if (data != null)
                    {   rows = UpdateDistributedRows(data, distributionId, workerId, outputFileName); }

                    // If AND NOT EXISTS (SELECT NULL FROM ReferenceData.VertialReportCategories c WHERE u.source_row_id = c.row_id 
                    //     AND c.distribution_id = 1 AND worker_id = 1)
                    //     has effect then a second round is necessary at some point
                    rescheduleDistribution = !IsDistributionComplete(distributionId, compositionTable.FullyQualifiedDatabaseObjectName,
                        compositionViewId, workerId);
                }
                else
                {
                    // Without exception management nothing is filtered or recorded, every fetched
                    // row counts, and rescheduleDistribution stays false.
                    data = _compositionService.GetCompositionView(compositionTable, viewDescriptionTable, compositionViewId, null, null, 
                                    false, null, null, null, dataAccess, null);
                    if (data != null)
                    {   rows = data.Rows.Count; }
                }

                // Nothing is written when the fetch is empty or, on the exception path, when every
                // fetched row was already recorded.
                if (data != null && rows > 0)
                {
                  // On any write failure this run's records are removed, so the rows stay
                  // undistributed for a later run, and the exception is rethrown to the public
                  // wrapper. On the plain path the delete matches nothing.
                  try
                  {
                    if (distributeToTable)
                    {
                        // The table name is the composition name followed by the stamped name, for
                        // example compositionName_yyyyMMddTHHmmss for a remote table.
                        string tableName = compositionName + outputFileName;
                        TALLENEX.GalveVo.Service.Import.ImportExportDBTable.DistributeDBTable.DistributeTable(data, dfd.DatabaseConnection, tableName, "dbo");
                    }
                    else
                    {
                        using (FlatFileWriter writer = new FlatFileWriter(outputFileName))
                        {
                            // The bookkeeping columns are dropped from the output; data is the
                            // original table, since UpdateDistributedRows changed only its copy.
                            if (data.Columns.Contains("composition_view_id"))
                            {
                                data.Columns.Remove("composition_view_id");
                            }

                            if (data.Columns.Contains("source_row_id"))
                            {
                                data.Columns.Remove("source_row_id");
                            }

                            // Distributor writes a header row of column names and then one
                            // separated line per row.
                            Distributor d = new Distributor(data, separator)
                            {
                                ProcessName = "Distribution",
                                ProcessId = compositionViewId.ToString()
                            };

                            d.WriteToOutput(writer);
                        }
                    }
                  }
                  catch
                  {
                      RemoveDistributedRows(distributionId, workerId, outputFileName);
                      throw;
                  }
                }


                // DateTime.MinValue signals that no further round is needed.
                if (rescheduleDistribution)
                {   rescheduleStartTime = GetRescheduleStartTime(dfd);  }
                else
                {   rescheduleStartTime = DateTime.MinValue;  }
            }
        }


        private DateTime GetRescheduleStartTime(DistributionFileDefinition dfd)
        {
            // Reads the release interval count and period from the exception distribution; the
            // reschedule time is releaseCount periods of relasePeriod after the current local
            // time.
            TimePeriodEnum relasePeriod = (TimePeriodEnum)dfd.ExceptionDistribution.ReleaseIntervalPeriod.Value;
            int releaseCount = (int)dfd.ExceptionDistribution.ReleaseInterval.Value;

            return TimePeriodHelper.AddInterval(DateTime.Now, releaseCount, relasePeriod);
        }


        /// <summary>
        /// Returns true whenever the view's active value is anything but 1.
        /// </summary>
        private bool IsViewInHistory(long compositionViewId, DDLService ddl)
        {
            // is the view active?
            using (SimpleDataAccess da = new SimpleDataAccess((SqlConnection)ddl.DataContext.Connection))
            {
                string sql = "SELECT active FROM adm.composition_view WHERE composition_view_id = " + compositionViewId;
                long active = DataAccessGenericHelper.GenericModify(sql, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, da.Connection);

                if (active == 1)
                {   return false;   }
                else
                {   return true;   }
            }
        }
    }
}
