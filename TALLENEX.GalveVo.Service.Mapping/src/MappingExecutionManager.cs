/*
 * Moves mapped rows from per-entity staging tables into destination tables and records the links
 * between source and destination rows. CommitInsert, CommitUpdate and CommitMappingLink each read
 * dbo.<entity name>_tmp, left-joined to adm.mapping_link on source entity, source unique id and
 * destination entity. Rows with no link are inserted, rows with a link are updated, and the still
 * unlinked rows are then written to mapping_link, so CommitInsert and CommitUpdate have to run
 * before CommitMappingLink. ExecutionEntity converts and checks incoming values per destination
 * entity and collects validation exceptions, which CommitExceptions hands to the state machine,
 * while CommitHistory writes history logs per entity.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Service.Tagging;
using EntityMetadata = TALLENEX.TM.Framework.DDL.Entity;
using AttributeMetadata = TALLENEX.TM.Framework.DDL.Attribute;
using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.BulkOperation;
using TALLENEX.TM.Framework.DDL.History;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Service.StateMachine;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Service.Mapping.LogicRules;
using TALLENEX.GalveVo.Service.Common;
using System.Globalization;
using TALLENEX.GalveVo.Framework.LogicEngine;

namespace TALLENEX.GalveVo.Service.Mapping
{


    /// <summary>
    /// One instance holds the state of one run: the user id and rules later passed to history, the
    /// queued link records and the lazily loaded mapping_link metadata.
    /// </summary>
    public class MappingExecutionManager
    {

        #region "Ctors"

        /// <summary>
        /// mappingRules may be null; it is only read in CommitHistory, where it goes to
        /// MappingProcessManager.CreateMappingProcess.
        /// </summary>
        public MappingExecutionManager(string userId, List<MappingRule> mappingRules)
        {
            _userId = userId;
            _rules = mappingRules;
        }

        /// <summary>
        /// Leaves the rule list null.
        /// </summary>
        public MappingExecutionManager(string userId): this(userId, null)
        {
            
        }


        #endregion "Ctors"

        #region "Private Vars"

        /// <summary>
        /// Stays null until the mapping_link metadata is loaded, and GetDestinationRowIdFromLink
        /// uses that null as its load-once check.
        /// </summary>
        private DataTable _mappingLinkTable;
        /// <summary>
        /// Assigned only by CalculateMappingLinkObjects, yet CommitInsert, CommitUpdate and
        /// CommitMappingLink dereference it, so GetDestinationRowIdFromLink must have been called
        /// on this instance before any of them.
        /// </summary>
        private EntityMetadata _mappingLinkEntity;
        private string _userId;
        private List<MappingRule> _rules;
        /// <summary>
        /// Filled only by QueueMappingLink; as a SortedList it keeps keys ordered and rejects a
        /// duplicate key.
        /// </summary>
        private SortedList<string, MappingLinkRecord> _mappingLinkRecords = new SortedList<string, MappingLinkRecord>();
        #endregion "Private Vars"

        #region "Submission Process"

        /// <summary>
        /// Returns the destination row id queued under key, or 0 when the key was never queued or
        /// its record is null. It looks only at records queued in memory, never at adm.mapping_link
        /// rows.
        /// </summary>
        public long GetDestinationRowIdFromLink(string key, DDLService ddlService)
        {
            if (_mappingLinkTable == null)
            {
                // The metadata is loaded on the first call only.
                CalculateMappingLinkObjects(ddlService);
            }
            if (_mappingLinkRecords.Keys.Contains(key))
            {
                var value = _mappingLinkRecords[key];
                if (value != null)
                    return value.DestinationRowId;
            }
            return 0;
        }

        private void CalculateMappingLinkObjects(DDLService ddlService)
        {
            _mappingLinkEntity = ddlService.Schemas["adm"].Entities["mapping_link"];
            // Only the column layout of mapping_link is kept; the commit methods use its column
            // names to strip link columns from query results.
            _mappingLinkTable = _mappingLinkEntity.ToDataTable();
        }

        #endregion "Submission Process"
        #region "Commit"


        /// <summary>
        /// For each destination entity, selects staging rows that have no mapping_link row yet and
        /// bulk-inserts them into the entity. It returns the total of such rows over all entities.
        /// collectingTablesByEntity supplies only the column list, looked up by entity ID.
        /// </summary>
        public long CommitInsert(List<EntityMetadata> destEntities, Dictionary<long, DataTable> collectingTablesByEntity)
        {
            long recordCount = 0;
            using (LoggingManager.LogGalveVoPerformance())
            {
                foreach (EntityMetadata destEntity in destEntities)
                {
                    DataTable tbl = collectingTablesByEntity[destEntity.ID];
                    string cols = null;

                    foreach (DataColumn col in tbl.Columns)
                    {
                        // The primary key is read from the staging column destination_row_id and
                        // aliased to the key's name, so inserted rows take the destination id
                        // stored in the staging table.
                        if (col.ColumnName == destEntity.PrimaryKeyAttributes[0].Name)
                        {
                            cols += string.Format("t.[{0}] as [{1}], {2}", "destination_row_id", destEntity.PrimaryKeyAttributes[0].Name, Environment.NewLine);
                        }
                        else
                        {
                            cols += string.Format("t.[{0}],{1}", col.ColumnName, Environment.NewLine);
                        }
                    }
                    // Drops the trailing comma. For key id and column name, cols is
                    // "t.[destination_row_id] as [id], \r\nt.[name],\r\n"; TrimEnd leaves it
                    // ending in "t.[name],", and the length minus one cuts that comma. The
                    // collecting table needs at least one column, or cols is still null here.
                    cols = cols.Substring(0, cols.TrimEnd().Length - 1);

                    string sql = "WITH cte_map";
                    sql = sql + " AS(";
                    // Spaces in the entity name become underscores, so "Trade Book" reads from
                    // dbo.Trade_Book_tmp.
                    sql = sql + string.Format(" select m.mapping_link_id, {0} {2} from dbo.{1} t {2} left join adm.mapping_link m  on t.source_entity_id = m.source_entity_id {2}", cols, destEntity.EntityName.Replace(" ", "_") + "_tmp", Environment.NewLine);
                    // Both sides of the unique-id match take the collation from
                    // DBUtils.CaseSensitiveCollationName instead of the database default.
                    sql = sql + string.Format(" and t.source_unique_id {0} = m.source_unique_id {0}{1}",DBUtils.CaseSensitiveCollationName, Environment.NewLine);
                    sql = sql + " and t.destination_entity_id = m.destination_entity_id) " + Environment.NewLine;
                    // A row with no matching link gets a null mapping_link_id from the left join,
                    // and isnull turns that into 0, so only rows not yet linked are kept.
                    sql = sql + "SELECT * FROM cte_map WHERE isnull(mapping_link_id,0) = 0";
                    DataTable linkData = new DataTable();
                    using (LoggingManager logger = LoggingManager.LogGalveVoPerformance("Determine maaplink for insert"))
                    {
                        using (var conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
                        {
                            conn.Open();
                            // A CommandTimeout of 0 lets the query run without a time limit.
                            var cmd = new SqlCommand(sql,  conn) { CommandTimeout = 0 };
                            using (var ds = new DataSet())
                            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                            {
                                adapter.Fill(ds);
                                linkData = ds.Tables[0];
                            }
                        }
                    }
                    using (LoggingManager logger = LoggingManager.LogGalveVoPerformance(string.Format("Prepare and commit entity {0}", destEntity.Name)))
                    {

                        #region Insert Record

                        if (linkData.Rows.Count > 0)
                        {
                            //Remove the mapping link columns from the result
                            foreach (DataColumn col in _mappingLinkEntity.ToDataTable().Columns)
                            {
                                if (linkData.Columns.Contains(col.ColumnName))
                                    linkData.Columns.Remove(col.ColumnName);
                            }

                            // ImportRow matches columns by name, so values land in the entity's
                            // own schema and any column not in that schema is dropped.
                            DataTable insertTable = destEntity.ToDataTable();
                            foreach (DataRow row in linkData.Rows)
                            {
                                insertTable.ImportRow(row);
                            }
                            BulkInsertManager insMgr = new BulkInsertManager(destEntity);
                            insMgr.QueueTable(insertTable);
                            insMgr.Commit(false);
                        }
                        #endregion

                        // Counts only the newly inserted rows.
                        recordCount += linkData.Rows.Count;
                    }
                }
            }
            return recordCount;
        }

        /// <summary>
        /// Runs the same query as CommitInsert but keeps rows that already have a link. It takes
        /// the primary key from the link's m.destination_row_id, so each update targets the row
        /// recorded in mapping_link rather than the id in the staging table. It returns the total
        /// of updated rows.
        /// </summary>
        public long CommitUpdate(List<EntityMetadata> destEntities, Dictionary<long, DataTable> collectingTablesByEntity)
        {
            long recordCount = 0;
            using (LoggingManager logger = LoggingManager.LogGalveVoPerformance())
            {
                foreach (EntityMetadata destEntity in destEntities)
                {
                    DataTable tbl = collectingTablesByEntity[destEntity.ID];
                    string cols = null;

                    foreach (DataColumn col in tbl.Columns)
                    {
                        if (col.ColumnName == destEntity.PrimaryKeyAttributes[0].Name)
                        {
                            cols += string.Format("m.[{0}] as [{1}], {2}", "destination_row_id", destEntity.PrimaryKeyAttributes[0].Name, Environment.NewLine);
                        }
                        else
                        {
                            cols += string.Format("t.[{0}],{1}", col.ColumnName, Environment.NewLine);
                        }
                    }
                    cols = cols.Substring(0, cols.TrimEnd().Length - 1);

                    string sql = "WITH cte_map";
                    sql = sql + " AS(";
                    sql = sql + string.Format(" select m.mapping_link_id, {0} {3} from dbo.{1} t {4} left join adm.mapping_link m  on t.source_entity_id = m.source_entity_id {2}", cols, destEntity.EntityName.Replace(" ", "_") + "_tmp", Environment.NewLine, Environment.NewLine, Environment.NewLine);
                    sql = sql + string.Format(" and t.source_unique_id {0} = m.source_unique_id {0}{1}",DBUtils.CaseSensitiveCollationName, Environment.NewLine);
                    sql = sql + " and t.destination_entity_id = m.destination_entity_id) " + Environment.NewLine;
                    // A mapping_link_id above 0 means the row was linked in an earlier run.
                    sql = sql + "SELECT * FROM cte_map WHERE isnull(mapping_link_id,0) > 0";
                    DataTable linkData = new DataTable();
                    using (var conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
                    {
                        conn.Open();
                        var cmd = new SqlCommand(sql, conn) { CommandTimeout = 0 };
                        using (var ds = new DataSet())
                        {
                            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                            {
                                adapter.Fill(ds);
                                linkData = ds.Tables[0];
                            }

                            #region Update Record
                            LoggingManager.Debug(string.Format("Bulk Update Entities [{0}] - Start ", destEntity.EntityName));
                            if (linkData.Rows.Count > 0)
                            {
                                //Remove the mapping link columns from the result
                                foreach (DataColumn col in _mappingLinkEntity.ToDataTable().Columns)
                                {
                                    if (linkData.Columns.Contains(col.ColumnName))
                                        linkData.Columns.Remove(col.ColumnName);
                                }
                                BulkUpdateManager updMgr = new BulkUpdateManager(destEntity);
                                // linkData is queued as is, with the primary key column holding
                                // the linked destination row id.
                                updMgr.QueueTable(linkData);
                                updMgr.Commit();
                            }
                            #endregion
                            recordCount += linkData.Rows.Count;
                        }
                    }
                    LoggingManager.Debug(string.Format("Bulk Update Entities [{0}] Rows [{1}] - End", destEntity.EntityName, linkData.Rows.Count.ToString()));
                }
            }
            return recordCount;
        }

        /// <summary>
        /// For each destination entity, selects staging rows still lacking a link and bulk-copies
        /// their link fields into mapping_link. Once these rows are linked, the insert query no
        /// longer returns them and the update query does, so this has to run after CommitInsert and
        /// CommitUpdate.
        /// </summary>
        public void CommitMappingLink(List<EntityMetadata> destEntities, Dictionary<long, DataTable> collectingTablesByEntity)
        {
            using (var logger = LoggingManager.LogGalveVoPerformance())
            {
                LoggingManager.Debug("Bulk Insert MappingLinkRecords - Start");
                foreach (EntityMetadata destEntity in destEntities)
                {
                    string sql = "WITH cte_map";
                    sql = sql + " AS(";
                    sql = sql + string.Format("SELECT m.mapping_link_id, t.source_entity_id, t.source_row_id , t.source_unique_id, t.destination_entity_id, t.destination_row_id  {0}  from dbo.{1} t {2}left join adm.mapping_link m on t.source_entity_id = m.source_entity_id {3}", Environment.NewLine, destEntity.EntityName.Replace(" ", "_") + "_tmp", Environment.NewLine, Environment.NewLine);
                    sql = sql + string.Format(" and t.source_unique_id {0} = m.source_unique_id {0}{1}",DBUtils.CaseSensitiveCollationName, Environment.NewLine);
                    sql = sql + " and t.destination_entity_id = m.destination_entity_id) " + Environment.NewLine;
                    // The selected names are mapping_link column names, which SqlBulkInsert relies
                    // on because it maps columns by name.
                    sql = sql + "SELECT source_entity_id, source_row_id , source_unique_id, destination_entity_id, destination_row_id FROM cte_map WHERE isnull(mapping_link_id,0) = 0";
                    DataTable linkData = new DataTable();
                    using (var conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
                    {
                        conn.Open();
                        var cmd = new SqlCommand(sql, conn) { CommandTimeout = 0 };
                        using (var ds = new DataSet())
                        using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                        {
                            adapter.Fill(ds);
                            linkData = ds.Tables[0];
                        }
                    }
                    // Each entity's batch is copied in its own transaction.
                    SqlBulkInsert(linkData, _mappingLinkEntity.FullyQualifiedDatabaseObjectName);
                    LoggingManager.Debug(string.Format("Bulk Insert MappingLinkRecords Rows[{0}] - End", linkData.Rows.Count.ToString()));
                }

            }
        }

        /// <summary>
        /// Creates one mapping process from _rules and rulesCache and shares its id across all
        /// history log records of this run. An entity without a history entity keeps hlogId 0, and
        /// CommitHistoryByEntity saves nothing for it.
        /// </summary>
        public void CommitHistory(Dictionary<long, ExecutionEntity> execEnt, RulesCache rulesCache)
        {
            LoggingManager.Debug("History - Start");

                var mappingProcessId = MappingProcessManager.CreateMappingProcess(_rules, rulesCache);
                long hlogId;
                foreach (ExecutionEntity ee in execEnt.Values)
                {
                    hlogId = 0;
                    if (ee.DestinationEntity.HistoryEntity != null)
                    {
                        // The log record goes into the history entity's schema, stamped in UTC
                        // with the run's user id.
                        hlogId = HistoryManager.CreateHistoryLogRecord(ee.DestinationEntity.HistoryEntity.Schema, DateTime.UtcNow, _userId, mappingProcessId);
                    }
                    ee.CommitHistoryByEntity(hlogId);
                }
            LoggingManager.Debug("History - End");
        }

        /// <summary>
        /// Gathers the validation exceptions of all entities, submits them in one state-machine
        /// request and returns how many there were, which is 0 when none were raised.
        /// </summary>
        public long CommitExceptions(Dictionary<long, ExecutionEntity> execEnt, string userName)
        {
            long recordCount = 0;
            LoggingManager.Debug("Writing Exceptions - Started ");
            using (LoggingManager logger = LoggingManager.LogGalveVoPerformance())
            {
                StateMachineManagerService smService = new StateMachineManagerService();

                List<GalveVoExceptionCore> exceptions = new List<GalveVoExceptionCore>();

                foreach (ExecutionEntity ee in execEnt.Values)
                {
                    exceptions.AddRange(ee.ValidationExceptions);
                    // Clearing drains each list, so a later call submits only exceptions raised
                    // after this one.
                    ee.ValidationExceptions.Clear();
                }

                //Create new exceptions in the database
                if (exceptions.Count > 0)
                {
                    // Every exception starts from the default transition of the
                    // MappingExceptionRaised context.
                    StateTransition stInitial = StateTransitionHelper.GetDefaultStateTransition((long)ContextType.MappingExceptionRaised);
                    ApplyTransitionsRequest request = new ApplyTransitionsRequest();
                    request.ActivityId = (int)ActivityType.Mapping;
                    request.ContextId = (long)ContextType.MappingExceptionRaised;
                    request.Message = "Creation Mapping Exception";
                    request.Note = string.Empty;
                    request.StateTransitionId = stInitial.StateTransitionId;
                    request.UserId = userName;
                    request.Value = exceptions;
                    request.SaveHistoryAsync = false;
                    smService.ApplyTransitions(request);
                }
                recordCount = exceptions.Count;
            }
            LoggingManager.Debug("Writing Exceptions - End ");
            return recordCount;

        }



        /// <summary>
        /// Bulk-copies dt into the named table inside one transaction and returns true when the
        /// copy commits.
        /// </summary>
        private bool SqlBulkInsert(DataTable dt, string fullyQualifiedDatabaseObjectName)
        {
            using (SqlConnection con = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {

                con.Open();
                var _sqltran = con.BeginTransaction();

                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(con, SqlBulkCopyOptions.Default, _sqltran))
                {
                    bulkCopy.DestinationTableName = fullyQualifiedDatabaseObjectName;
                    try
                    {
                        foreach (DataColumn dc in dt.Columns)
                        {
                            // Columns are mapped by name onto the same name, and mapping_link_id
                            // is never mapped, so the copy never writes that column.
                            if (dc.ColumnName != "mapping_link_id")
                            {
                                SqlBulkCopyColumnMapping column = new SqlBulkCopyColumnMapping(dc.ColumnName, dc.ColumnName);
                                bulkCopy.ColumnMappings.Add(column);
                            }
                        }
                        // A timeout of 0 lets the copy run without a time limit.
                        bulkCopy.BulkCopyTimeout = 0;
                        bulkCopy.WriteToServer(dt);
                        _sqltran.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Rolling back leaves no partial rows from this batch before the error is
                        // rethrown.
                        _sqltran.Rollback();
                        throw ex;
                    }
                }
            }
        }
        #endregion "Commit"

        #region "De/Serializing"

        /// <summary>
        /// Queues a link for GetDestinationRowIdFromLink. SortedList.Add throws ArgumentException
        /// when the key is already queued, so each key can be queued once per instance.
        /// </summary>
        public void QueueMappingLink(string key, long sourceId, long sourceRowId, string sourceUniqueId, long destinationId, long destinationRowId)
        {
            _mappingLinkRecords.Add(key, new MappingLinkRecord()
            {
                DestinationEntityId = destinationId,
                DestinationRowId = destinationRowId,
                SourceEntityId = sourceId,
                SourceRowId = sourceRowId,
                SourceUniqueId = sourceUniqueId
            });
        }

        #endregion

        #region "Wrapper classes"

        /// <summary>
        /// Holds the destination entity and the validation exceptions of mapped rows
        /// </summary>
        public class ExecutionEntity
        {
            /// <summary>
            /// Filled by PopulateRow through AddValidationException and drained by
            /// CommitExceptions.
            /// </summary>
            public List<GalveVoExceptionCore> ValidationExceptions
            {
                get { return _validationExceptions; }
            }

            public EntityMetadata DestinationEntity { get; set; }

            /// <summary>
            /// Serves as a template: AddValidationException copies the source entity, user and
            /// source row id from its GalveVoException, so it must be set before PopulateRow meets
            /// a bad value.
            /// </summary>
            public AddExceptionRequest AddExceptionRqst { get; set; }

            /// <summary>
            /// Keyed by destination attribute name; the inner map goes from rule id to source
            /// attribute id.
            /// </summary>
            public Dictionary<string, Dictionary<int, long>> AttributeToRule { get; set; }


            #region "Ctors"


            public ExecutionEntity(EntityMetadata destinationEntity)
            {
                DestinationEntity = destinationEntity;
                _insertDataRow = DestinationEntity.ToDataTable().NewRow();
                _validationExceptions = new List<GalveVoExceptionCore>();
            }
            #endregion "Ctors"

            #region "Private"

            /// <summary>
            /// Cleared when a history commit fails.
            /// </summary>
            private List<long> _generatedIds;
            private List<GalveVoExceptionCore> _validationExceptions;

            private DataRow _insertDataRow;


            #endregion "Private"

            #region "Methods: Populating Data"

            /// <summary>
            /// Converts the values of a row to the destination attribute types and writes them into the data row.
            /// <para>Values that don't convert are set to null and recorded as validation exceptions.</para>
            /// </summary>
            /// <param name="currentDataRow"></param>
            /// <param name="row"></param>

            public void PopulateRow(DataRow currentDataRow, Dictionary<string, string> row)
            {

                // Every key of row must be an attribute name of DestinationEntity and a column of
                // currentDataRow.
                bool isHandled = false;
                object val;
                foreach (var kvp in row)
                {
                    isHandled = false;
                    string inputText = row[kvp.Key];

                    AttributeMetadata attr = DestinationEntity.Attributes[kvp.Key];

                    val = attr.DataType.ConvertToDataType(inputText);
                    // A failed conversion or empty text becomes DBNull. Because DBNull.ToString()
                    // is empty, empty input passes the later text check, while text such as "abc"
                    // that failed to convert is compared with "" and reported.
                    if (val == null || string.IsNullOrEmpty(inputText))
                        val = DBNull.Value;

                    currentDataRow[kvp.Key] = val;

                    #region "Pre Validation"
                    decimal preValue;
                    // Branches on the runtime type of the converted value; DBNull falls to the
                    // default branch.
                    switch (val.GetType().ToString())
                    {
                        case "System.Decimal":
                            //Prefix a leading decimal point with zero
                            if (inputText.Substring(0, 1) == ".")
                            {
                                inputText = string.Format("0{0}", inputText);
                            }
                            inputText = inputText.Replace("-.", "-0.");
                            // Parses with the current culture first, then as an invariant float.
                            // Decimal equality ignores trailing zeros, so text like "1.50" whose
                            // value equals the converted 1.5 is accepted and skips the text
                            // comparison below.
                            if ((decimal.TryParse(inputText, out preValue) == true || decimal.TryParse(inputText, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out preValue) == true)
                                && preValue == Convert.ToDecimal(val))
                            {
                                isHandled = true;
                                inputText = preValue.ToString();
                            }
                            break;
                        case "System.Int16":
                        case "System.Int32":
                        case "System.Int64":
                        case "System.Numeric":                           
                            // Dropping "+" lets "+42" become "42", which equals the text of the
                            // converted 42; the leading-point rewrite below applies here too.
                            inputText = inputText.Replace("+", "");
                            //Prefix a leading decimal point with zero
                            if (inputText.Substring(0, 1) == ".")
                            {
                                inputText = string.Format("0{0}", inputText);
                            }
                            inputText = inputText.Replace("-.", "-0.");
                            break;
                        default:
                            break;
                    }
                    #endregion
                    try
                    {
                        // Any value whose normalized text differs from the converted value's
                        // ToString is nulled in the row and reported.
                        if (!isHandled && inputText.ToString() != val.ToString())
                        {
                            currentDataRow[kvp.Key] = DBNull.Value;
                            AddValidationException(kvp, attr, inputText);
                        }
                    }
                    catch (Exception ex)
                    {
                        currentDataRow[kvp.Key] = DBNull.Value;
                        AddValidationException(kvp, attr, inputText, ex.Message);
                    }
                }
            }

            /// <summary>
            /// Adds an error and it's declared contributing rules to the metadata exception list.
            /// </summary>
            /// <param name="kvp"></param>
            /// <param name="attribute"></param>
            /// <param name="cell"></param>
            /// <param name="msgOverride"></param>
            private void AddValidationException(KeyValuePair<string, string> kvp, Object attribute, Object cell, string msgOverride = null)
            {
                AddExceptionRequest request = new AddExceptionRequest()
                {
                    GalveVoException = new GalveVoExceptionCore()      
                };

                // Source entity, user and source row come from AddExceptionRqst; the target entity
                // and attribute come from this entity and the failing key.
                request.GalveVoException.SourceEntityId = AddExceptionRqst.GalveVoException.SourceEntityId;
                request.GalveVoException.User = AddExceptionRqst.GalveVoException.User;
                request.GalveVoException.SourceRowId = AddExceptionRqst.GalveVoException.SourceRowId;
                request.GalveVoException.ActivityId = (int)ActivityType.Mapping;
                request.GalveVoException.ExceptionTypeId = 2L;

                request.GalveVoException.TargetEntityId = DestinationEntity.ID;
                request.GalveVoException.TargetAttributeId = DestinationEntity.Attributes[kvp.Key].AttributeID;

                request.GalveVoException.OutputValue = cell == null ? string.Empty : cell.ToString();
                // Throws KeyNotFoundException if the failing attribute has no entry in
                // AttributeToRule.
                var ruleIdAttIdMap = AttributeToRule[kvp.Key];
                int ruleId = 0;
                long sourceAttributeId = 0;
                // Only the last entry of the map counts; an empty map leaves ruleId and
                // sourceAttributeId at 0.
                foreach (var kvp_rule in ruleIdAttIdMap)
                {
                    ruleId = kvp_rule.Key;
                    sourceAttributeId = kvp_rule.Value;
                }

                request.GalveVoException.RuleId = ruleId;
                // A 0 from an empty map is still set, while -1 leaves SourceAttributeId unset.
                if (sourceAttributeId > -1)
                {

                    request.GalveVoException.SourceAttributeId = sourceAttributeId;
                }
                request.GalveVoException.SourceRowPrimaryKey = null;
                if (cell != null)
                {
                    // attribute is formatted through its ToString, and PopulateRow passes the
                    // AttributeMetadata.
                    request.GalveVoException.ExceptionMessage = string.Format("Validation:{0} for value: {1}", attribute, cell.ToString());
                }
                else
                {
                    request.GalveVoException.ExceptionMessage = string.Format("Rule error for attribute: {0}", attribute);
                }
                if (!string.IsNullOrEmpty(msgOverride))
                {
                    // msgOverride holds the message of an exception caught in PopulateRow and
                    // replaces the default text.
                    request.GalveVoException.ExceptionInfo = msgOverride;
                }
                else
                {
                    request.GalveVoException.ExceptionInfo = "Data doesn't match expected type";
                }
                request.GalveVoException.SeverityId = 3L;
                request.GalveVoException.Id = null;
                request.GalveVoException.AdditionalAttributes = null;

                // The exception is only kept in memory; nothing is written until CommitExceptions
                // runs.
                _validationExceptions.Add(request.GalveVoException);
            }


            #endregion

            #region "Methods: BL STUFF"



            /// <summary>
            /// A historyLogId of 0 or below saves nothing. On any failure the generated ids are
            /// cleared and the exception is rethrown with its stack intact.
            /// </summary>
            public void CommitHistoryByEntity(long historyLogId)
            {
                try
                {
                    using (LoggingManager.LogGalveVoPerformance())
                    {
                        if (historyLogId > 0)
                        {
                            SaveHistory(historyLogId);
                        }
                    }
                }
                catch
                {
                    if (_generatedIds != null)
                        _generatedIds.Clear();
                    throw;
                }
            }


            /// <summary>
            /// Save history if it's enabled for this entity.
            /// </summary>
            private void SaveHistory(long historyLogId)
            {
                using (LoggingManager.LogGalveVoPerformance())
                {

                    // Checked again, so a direct call on an entity without a history entity does
                    // nothing.
                    if (DestinationEntity.HistoryEntity != null)
                    {
                        var hm = new HistoryManager(DestinationEntity);


                        hm.SaveHistory(historyLogId, true);
                    }
                }
            }

            #endregion
        }

        #endregion

    }
}
