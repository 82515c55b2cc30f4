/*
 * Stores, lists, expires and reads back overrides kept in the adm schema, and ties them to work
 * item state changes. A save checks the request by activity, may write a match_action row, then
 * inserts one adm.override row and one adm.override_row per source row, and finally records
 * history for both entities; every new key comes from DDLService.GetNextIdentifier. Reads map
 * column names to ordinals once per reader in an OverrideDefinitionStructure, and the row mappers
 * reuse those ordinals for each record, so every query fed to them must return the mapped columns.
 * The expire methods set active to false and then write history, and ActionOnTransition links
 * saving, expiring and state machine transitions by command name.
 */
namespace TALLENEX.GalveVo.Service.Override
{
	using System;
	using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using TALLENEX.GalveVo.Framework.ContractModel.Common;
    using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
    using TALLENEX.GalveVo.Framework.ContractModel.Override;
    using TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes;
    using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
    using TALLENEX.GalveVo.Service.Common;
    using TALLENEX.GalveVo.Service.ExceptionManager;
    using TALLENEX.GalveVo.Service.StateMachine;
    using TALLENEX.GalveVo.Utilities.Logging.Manager;
    using TALLENEX.TM.Framework.DDL;
    using TALLENEX.TM.Framework.DDL.History;
    using TALLENEX.TM.Framework.DDL.QueryBuilder;
    using TALLENEX.TM.Utilities.QueryBuilder;
    using TALLENEX.TM.Utilities.QueryBuilder.Expression;

    using LogicEngineContractModel = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine;
    using LogicEngineService = TALLENEX.GalveVo.Framework.LogicEngine;

    /// <summary>
    /// Override service. 
    /// </summary>
    public class OverrideService : IOverrideService, IActionable
    {
        /// <summary>
        /// Expire date.
        /// </summary>
        private const string ExpireDateFieldName = "expire_date";

        /// <summary>
        /// Active column name.
        /// </summary>
        private const string ActiveFieldName = "active";

        /// <summary>
        /// Target attribute name.
        /// </summary>
        private const string TargetAttributeNameFieldName = "target_attribute_name";

        /// <summary>
        /// Process id.
        /// </summary>
        private const string ProcessIdFieldName = "process_id";

        /// <summary>
        /// Override entity name.
        /// </summary>
        private const string OverrideEntityName = "override";

        /// <summary>
        /// Override row entity name.
        /// </summary>
        private const string OverrideRowEntityName = "override_row";

        /// <summary>
        /// Saves the override into the repository.
        /// </summary>
        /// <param name="request">The save override request.</param>
        /// <returns>Returns an override identifier.</returns>
        public SaveOverrideResponse SaveOverride(SaveOverrideRequest request)
        {
            // A null request, or one without an OverrideDefinition, is rejected before any
            // database work. These checks sit outside the try block, so their exceptions are
            // thrown without being logged.
            if (request == null || request.OverrideDefinition == null)
            {
                throw new ArgumentNullException("request");
            }

            // Only the first element of SourceRowIds is tested for zero: [0, 5] is rejected but
            // [5, 0] passes. A zero SourceEntityId or a null or empty list also throws
            // ArgumentNullException named request.
            if (request.SourceEntityId == 0 || request.SourceRowIds == null || request.SourceRowIds.Count == 0 || request.SourceRowIds[0] == 0)
            {
                throw new ArgumentNullException("request");
            }

            try
            {
                // The DDLService supplies the connection, the adm schema entities used for history
                // and the identifier sequence. Each GetNextIdentifier call uses up one key, so a
                // Matching save with three source rows takes five keys: one for match_action, one
                // for override and three for override_row.
                var ddlService = new DDLService();
                // The connection behind the DDLService data context is wrapped in
                // SimpleDataAccess, and every insert below runs on that same dal.Connection inside
                // this using block.
                using (var dal = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
                {
                    var response = new SaveOverrideResponse();
                    // Stays null for every activity except Matching, so in those cases the
                    // override row gets a NULL match_action_id.
                    long? matchActionId = null;

                    // ActivityId is cast to ActivityType. Values other than Matching and Explorer
                    // reach the default branch and skip all activity-specific checks.
                    switch ((ActivityType)request.OverrideDefinition.ActivityId)
                    {
                        case ActivityType.Matching:
                            // Matching needs an action type because it is stored as
                            // match_action_type_id of the new match_action row.
                            if (!request.OverrideDefinition.ActionTypeId.HasValue)
                            {
                                throw new ArgumentException("Action Type not specified.");
                            }

                            // The match action is written before the override so that its key can
                            // be stored on the override row. The id returned is the one drawn from
                            // GetNextIdentifier in this call.
                            matchActionId = SaveMatchAction(request.OverrideDefinition.ActionTypeId.Value, request.OverrideDefinition.MatchToRowId, ddlService.GetNextIdentifier(), request.OverrideDefinition.PushToQuality, dal);

                            break;
                        case ActivityType.Explorer:
                            // Explorer overrides must carry an expire date. This check comes
                            // before the date comparison because that comparison reads
                            // ExpireDate.Value.
                            if (!request.OverrideDefinition.ExpireDate.HasValue)
                            {
                                throw new ArgumentException("Missing Expire date.");
                            }

                            // Only an active date strictly later than the expire date fails, so
                            // equal dates are accepted.
                            if (request.OverrideDefinition.ActiveDate > request.OverrideDefinition.ExpireDate.Value)
                            {
                                throw new ArgumentException("Active date after expire date.");
                            }

                            // The duplicate check runs only when the caller passes no OverrideId.
                            // The stored key never comes from the request either way, because
                            // SaveOverride below always uses a fresh identifier.
                            if (request.OverrideDefinition.OverrideId == 0)
                            {
                                // Passing true limits the search to overrides that are active and
                                // expire after today, on the same process and target attribute and
                                // touching any of the given source rows.
                                var overrideId = GetOverrideIdForCell(
                                    request.OverrideDefinition.ProcessId,
                                    request.SourceRowIds,
                                    request.OverrideDefinition.TargetAttributeName,
                                    true,
                                    dal.Connection);
                                // A positive id means an active override already covers one of
                                // these cells. The save stops with DuplicateOverrideException
                                // carrying that id, and nothing has been written yet on this
                                // Explorer path.
                                if (overrideId > 0)
                                {
                                    throw new DuplicateOverrideException(overrideId);
                                }
                            }

                            break;
                        default:
                            break;
                    }

                    // Inserts the adm.override row under a new identifier and returns that same
                    // identifier; the value is not read back from the database.
                    response.OverrideId = SaveOverride(request.OverrideDefinition, matchActionId, ddlService.GetNextIdentifier(), dal);

                    // SaveOverride returns the id it was given, so zero here only arises when
                    // GetNextIdentifier produced zero.
                    if (response.OverrideId == 0)
                    {
                        throw new Exception("Cannot save override definition.");
                    }

                    // Get the Ids for each override row
                    var sourceItemsMapping = new Dictionary<long, long>();
                    // Each source row gets its own override_row key. For source rows [101, 102]
                    // the map becomes {101 -> k1, 102 -> k2}, with k1 and k2 drawn in list order.
                    // A repeated source id makes Dictionary.Add throw ArgumentException before any
                    // override_row insert.
                    foreach (var sourceId in request.SourceRowIds)
                    {
                        sourceItemsMapping.Add(sourceId, ddlService.GetNextIdentifier());
                    }

                    // Save the override rows
                    SaveOverrideRows(response.OverrideId, request.SourceEntityId, sourceItemsMapping, dal);

                    // Save the history if required - get the entity and if has a history entity then save history                    
                    SaveHistory(ddlService, request.OverrideDefinition.UserId);

                    // The response carries only the override id; the match action and override_row
                    // keys are not returned to the caller.
                    return response;
                }
            }
            catch (Exception ex)
            {
                // Failures inside the try are logged and rethrown with a bare throw, so the caller
                // still receives the original exception and stack trace.
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
        }

        #region private static void SaveHistory(DDLService ddlService, string userId)
        /// <summary>
        /// Saves the history.
        /// </summary>
        /// <param name="ddlService">The DDLService.</param>
        /// <param name="userId">The user name.</param>
        private static void SaveHistory(DDLService ddlService, string userId)
        {
            // History is written for adm.override first and then for adm.override_row, with the
            // same user id for both entities.
            SaveHistoryForEntity(ddlService.Schemas["adm"].Entities[OverrideEntityName], userId);
            SaveHistoryForEntity(ddlService.Schemas["adm"].Entities[OverrideRowEntityName], userId);
        }
        #endregion private static void SaveHistory(DDLService ddlService, string userId)

        #region private static void SaveHistoryForEntity(Entity entity, string userId)
        /// <summary>
        /// Saves the history for a given entity.
        /// </summary>
        /// <param name="entity">The entity that needs the history.</param>
        /// <param name="userId">The user name.</param>
        private static void SaveHistoryForEntity(Entity entity, string userId)
        {
            // Entities without a history entity are skipped, so calling this for them writes
            // nothing.
            if (entity.HistoryEntity != null)
            {
                // Get history log id
                long historyLogId = HistoryManager.CreateHistoryLogRecord(entity.HistoryEntity.Schema, DateTime.Now, userId);

                // Save history
                HistoryManager historyManager = new HistoryManager(entity);
                // Uses the log id created just above, so CreateHistoryLogRecord must run first.
                // Each call to this method makes its own log record, stamped with the local time
                // and the given user.
                historyManager.SaveHistory(historyLogId, true);
            }
        }
        #endregion private static void SaveHistoryForEntity(Entity entity, string userId)

        #region private static void SaveOverrideRows(long overrideId, long sourceEntityId, Dictionary<long, long> sourceRowIds, SimpleDataAccess dal)
        /// <summary>
        /// Saves the override rows.
        /// </summary>
        /// <param name="overrideId">The override id.</param>
        /// <param name="sourceEntityId">Source entity id.</param>
        /// <param name="sourceRowIds">Source rows.</param>
        /// <param name="dal">Data access layer.</param>        
        private static void SaveOverrideRows(long overrideId, long sourceEntityId, Dictionary<long, long> sourceRowIds, SimpleDataAccess dal)
        {
            // Walks the map built in SaveOverride: each key is a source row id and each value is
            // the new override_row key. One insert is made per entry, and all of them share
            // overrideId and sourceEntityId.
            foreach (var key in sourceRowIds.Keys)
            {
                SaveOverrideRow(overrideId, sourceEntityId, key, sourceRowIds[key], dal);
            }
        }
        #endregion private static void SaveOverrideRows(long overrideId, long sourceEntityId, Dictionary<long, long> sourceRowIds, SimpleDataAccess dal)

        #region private static void SaveOverrideRow(long overrideId, long entityId, long rowId, long overrideRowId, SimpleDataAccess dal)
        /// <summary>
        /// Saves the override row.
        /// </summary>
        /// <param name="overrideId">The override id.</param>
        /// <param name="entityId">The entity id column value.</param>
        /// <param name="rowId">The source row id.</param>
        /// <param name="overrideRowId">The override row id.</param>
        /// <param name="dal">Data access layer.</param>        
        private static void SaveOverrideRow(long overrideId, long entityId, long rowId, long overrideRowId, SimpleDataAccess dal)
        {
            // The parameter names match the columns one to one, and all four values are bound as
            // bigint.
            const string sql = @"INSERT INTO adm.override_row (
                                    override_row_id,
                                    override_id,
                                    row_id,
                                    entity_id) 
                                VALUES(
                                    @override_row_id,
                                    @override_id,
                                    @row_id,
                                    @entity_id)";

            // No Open call is made here, so the command depends on dal.Connection being usable as
            // the caller supplied it.
            using (var command = new SqlCommand(sql, dal.Connection))
            {
                // overrideRowId is the new key for this row, while rowId is the source row that
                // the override applies to.
                command.Parameters.Add("@override_row_id", SqlDbType.BigInt).Value = overrideRowId;
                command.Parameters.Add("@override_id", SqlDbType.BigInt).Value = overrideId;
                command.Parameters.Add("@row_id", SqlDbType.BigInt).Value = rowId;
                command.Parameters.Add("@entity_id", SqlDbType.BigInt).Value = entityId;

                // Save the record
                command.ExecuteScalar();
            }
        }
        #endregion private static void SaveOverrideRow(long overrideId, long entityId, long rowId, long overrideRowId, SimpleDataAccess dal)

        #region private static long SaveMatchAction(int matchActionTypeId, long? matchToRowId, long matchActionId, int? pushToQuality, SimpleDataAccess dal)
        /// <summary>
        /// Saves the match action.
        /// </summary>
        /// <param name="matchActionTypeId">The match action type.</param>
        /// <param name="matchToRowId">The match to row id.</param>
        /// <param name="matchActionId">Match action id.</param>
        /// <param name="pushToQuality">The flag indicating whether to push to quality.</param>
        /// <param name="dal">Data access layer.</param>
        private static long SaveMatchAction(int matchActionTypeId, long? matchToRowId, long matchActionId, int? pushToQuality, SimpleDataAccess dal)
        {
            // Writes the match_action row whose key the override row then references. The caller
            // supplies that key rather than letting the database generate one.
            const string sql = @"INSERT INTO [adm].[match_action](match_action_id, 
                                                   match_action_type_id, 
                                                   match_to_row_id, 
                                                   push_to_quality_status) 
                                            VALUES(
                                                   @match_action_id, 
                                                   @match_action_type_id, 
                                                   @match_to_row_id, 
                                                   @push_to_quality_status)";
            
            try
            {
                using (var command = new SqlCommand(sql, dal.Connection))
                {
                    command.Parameters.Add("@match_action_id", SqlDbType.BigInt).Value = matchActionId;
                    command.Parameters.Add("@match_action_type_id", SqlDbType.Int).Value = matchActionTypeId;

                    // This can be null
                    if (matchToRowId.HasValue)
                    {
                        // A null matchToRowId is written as DBNull.Value because ADO.NET does not
                        // send a null parameter value as SQL NULL.
                        command.Parameters.Add("@match_to_row_id", SqlDbType.BigInt).Value = matchToRowId.Value;
                    }
                    else
                    {
                        command.Parameters.Add("@match_to_row_id", SqlDbType.BigInt).Value = DBNull.Value;
                    }

                    // push_to_quality_status follows the same rule: a missing value becomes SQL
                    // NULL rather than being left out.
                    if (pushToQuality.HasValue)
                    {
                        command.Parameters.Add("@push_to_quality_status", SqlDbType.Int).Value = pushToQuality.Value;
                    }
                    else
                    {
                        command.Parameters.Add("@push_to_quality_status", SqlDbType.Int).Value = DBNull.Value;
                    }
                    // The insert runs through ExecuteScalar. Its result is ignored, and only an
                    // exception signals a failed write.
                    command.ExecuteScalar();
                }
            }
            catch (Exception)
            {
                matchActionId = -1;
                throw;
            }

            // Returns the identifier the caller passed in, so the value later stored on the
            // override equals the key drawn from GetNextIdentifier.
            return matchActionId;
        }
        #endregion private static long SaveMatchAction(int matchActionTypeId, long? matchToRowId, long matchActionId, int? pushToQuality, SimpleDataAccess dal)

        #region private static long SaveOverride(OverrideDefinition overrideDefinition, long? matchActionId, long overrideId, SimpleDataAccess dal)
        /// <summary>
        /// Saves the override.
        /// </summary>
        /// <param name="overrideDefinition">The override definition to save.</param>
        /// <param name="matchActionId">The match action id.</param>
        /// <param name="overrideId">Override id.</param>
        /// <param name="dal">Data Access Layer.</param>
        /// <returns>Returns the override id.</returns>
        private static long SaveOverride(OverrideDefinition overrideDefinition, long? matchActionId, long overrideId, SimpleDataAccess dal)
        {
            // Writes one adm.override row. created_datetime, expire_user and the last_updated
            // columns are not in the column list, so they take whatever the table supplies.
            const string sql = @"INSERT INTO adm.override (
                        override_id,
                        process_id,
                        process_name,
                        target_attribute_name,
                        override_rule_id,
                        description,
                        active_date,
                        expire_date,
                        source_data_change,
                        original_value,
                        active,
                        source_rule_id,
                        source_rule_name,
                        created_user,
                        activity_id,
                        exception_id,
                        match_action_id)
                   VALUES(@override_id,
                        @process_id,
                        @process_name,
                        @target_attribute_name,
                        @override_rule_id,
                        @description,
                        @active_date,
                        @expire_date,
                        @source_data_change,
                        @original_value,
                        @active,
                        @source_rule_id,
                        @source_rule_name,
                        @created_user,
                        @activity_id,
                        @exception_id,
                        @match_action_id )";

            using (var command = new SqlCommand(sql, dal.Connection))
            {
                // Add parameters
                command.Parameters.Add("@override_id", SqlDbType.BigInt).Value = overrideId;
                command.Parameters.Add("@process_id", SqlDbType.BigInt).Value = overrideDefinition.ProcessId;
                command.Parameters.Add("@process_name", SqlDbType.NVarChar).Value = overrideDefinition.ProcessName;
                
                // Target attribute can be null
                if (!string.IsNullOrEmpty(overrideDefinition.TargetAttributeName))
                {
                    // An empty string is stored as NULL, the same as a null name, so a blank
                    // target attribute never reaches the table as an empty string.
                    command.Parameters.Add("@target_attribute_name", SqlDbType.NVarChar).Value = overrideDefinition.TargetAttributeName;
                }
                else
                {
                    command.Parameters.Add("@target_attribute_name", SqlDbType.NVarChar).Value = DBNull.Value;
                }

                // Override rule id can be null
                if (overrideDefinition.OverrideRuleId.HasValue)
                {
                    command.Parameters.Add("@override_rule_id", SqlDbType.Int).Value = overrideDefinition.OverrideRuleId.Value;
                }
                else
                {
                    command.Parameters.Add("@override_rule_id", SqlDbType.Int).Value = DBNull.Value;
                }

                command.Parameters.Add("@description", SqlDbType.NVarChar).Value = overrideDefinition.Description;
                // ActiveDate is always sent. ExpireDate below may be NULL, which the
                // ListAllOverrides filter treats as not expired.
                command.Parameters.Add("@active_date", SqlDbType.DateTime).Value = overrideDefinition.ActiveDate;

                // Expire date can be null
                if (overrideDefinition.ExpireDate.HasValue)
                {
                    command.Parameters.Add("@expire_date", SqlDbType.DateTime).Value = overrideDefinition.ExpireDate.Value;
                }
                else
                {
                    command.Parameters.Add("@expire_date", SqlDbType.DateTime).Value = DBNull.Value;
                }

                command.Parameters.Add("@source_data_change", SqlDbType.Bit).Value = overrideDefinition.SourceDataChange;
                command.Parameters.Add("@original_value", SqlDbType.NVarChar).Value = overrideDefinition.OriginalValue;
                // Every new override starts active; only the expire methods in this class set the
                // flag back to false.
                command.Parameters.Add("@active", SqlDbType.Bit).Value = true;
                command.Parameters.Add("@source_rule_id", SqlDbType.BigInt).Value = overrideDefinition.SourceRuleId;
                command.Parameters.Add("@source_rule_name", SqlDbType.NVarChar).Value = overrideDefinition.SourceRuleName;
                command.Parameters.Add("@created_user", SqlDbType.NVarChar).Value = overrideDefinition.UserId;
                // activity_id is written from the definition's ActivityId, the same value that the
                // switch in SaveOverride cast to ActivityType.
                command.Parameters.Add("@activity_id", SqlDbType.BigInt).Value = overrideDefinition.ActivityId;

                // Exception id can be null
                if (overrideDefinition.ExceptionId.HasValue)
                {
                    command.Parameters.Add("@exception_id", SqlDbType.BigInt).Value = overrideDefinition.ExceptionId;
                }
                else
                {
                    command.Parameters.Add("@exception_id", SqlDbType.BigInt).Value = DBNull.Value;
                }

                // Match action id can be null
                if (matchActionId.HasValue)
                {
                    // matchActionId is non-null only on Matching saves, where it holds the key
                    // just written by SaveMatchAction.
                    command.Parameters.Add("@match_action_id", SqlDbType.Int).Value = matchActionId;
                }
                else
                {
                    command.Parameters.Add("@match_action_id", SqlDbType.Int).Value = DBNull.Value;
                }
            
                // Save the record
                command.ExecuteNonQuery();
            }

            return overrideId;
        }
        #endregion private static long SaveOverride(OverrideDefinition overrideDefinition, long? matchActionId, long overrideId, SimpleDataAccess dal)

        /// <summary>
        /// Lists all overrides.
        /// </summary>
        /// <param name="request">The list all overrides request.</param>
        /// <returns>Returns the overrides details (A list of OverrideDefinitionDetail); each item represents an override definition entry from the ADM database.</returns>
        public ListAllOverridesResponse ListAllOverrides(ListAllOverridesRequest request)
        {
            // A null request is allowed and behaves like a request with IncludeExpired false and
            // no activity filter.
            var includeExpired = request != null && request.IncludeExpired;
            var activityType = request != null ? request.ActivityId : default(ActivityType?);

            var response = new ListAllOverridesResponse();
            var criteria = string.Empty;
            // Builds one of four WHERE clauses. With IncludeExpired and an activity, only the
            // activity filter applies. With IncludeExpired and no activity, there is no filter at
            // all. Without IncludeExpired, rows must have active = '1' and an expire date after
            // today or NULL, plus the activity filter when one is given.
            if (includeExpired)
            {
                if (activityType.HasValue)
                {
                    // The activity is placed in the SQL as its integer enum value; for example, an
                    // activity with value 2 yields WHERE [override].[activity_id] = 2.
                    criteria = string.Format("WHERE [override].[activity_id] = {0}", (int)activityType.Value);
                }
            }
            else
            {
                if (activityType.HasValue)
                {
                    // Today's date is embedded as a literal in yyyy-MMM-dd form, with the month
                    // abbreviation taken from the current culture. The literal stands for
                    // midnight, so an override whose expire_date falls later today still counts as
                    // current.
                    criteria = string.Format("WHERE [override].[activity_id] = {0}  AND [override].[active] = '1' AND ([override].[expire_date] > '{1}' OR [override].[expire_date] IS NULL)", (int)activityType.Value, string.Format("{0:yyyy-MMM-dd}", DateTime.Today));
                }
                else
                {
                    // Same expiry rule without the activity filter. This is the branch a null
                    // request takes.
                    criteria = string.Format("WHERE [override].[active] = '1' AND ([override].[expire_date] > '{0}' OR [override].[expire_date] IS NULL)", string.Format("{0:yyyy-MMM-dd}", DateTime.Today));
                }
            }

            var overrideDefinitions = new List<OverrideDefinitionDetail>();

            // Opens its own connection from the default connection string instead of going through
            // a DDLService, and disposes it once the rows are read.
            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();

                // Passes useExtended true because the query joins adm.activities and selects
                // activity_name. The criteria string is appended right after the join, so it must
                // either start with WHERE or be empty.
                overrideDefinitions = GetOverrideDefinitionDetails(
                    connection,
                    @"
                    SELECT
                        [override].[override_id] [override_id] ,
                        [override].[process_id] [process_id] ,
                        [override].[process_name] [process_name] ,
                        [override].[target_attribute_name] [target_attribute_name] ,
                        [override].[override_rule_id] [override_rule_id] ,
                        [override].[description] [description] ,
                        [override].[active_date] [active_date] ,
                        [override].[expire_date] [expire_date] ,
                        [override].[expire_user] [expire_user] ,
                        [override].[source_data_change] [source_data_change] ,
                        [override].[original_value] [original_value] ,
                        [override].[active] [active] ,
                        [override].[source_rule_id] [source_rule_id] ,
                        [override].[source_rule_name] [source_rule_name] ,
                        [override].[created_datetime] [created_datetime] ,
                        [override].[created_user] [created_user] ,
                        [override].[last_updated_datetime] [last_updated_datetime] ,
                        [override].[last_updated_user] [last_updated_user] ,
                        [override].[activity_id] [activity_id] ,
                        [activities].[activity_name] [activity_name],
                        [override].[exception_id] [exception_id] ,
                        [override].[match_action_id] [match_action_id] 
                    FROM
                        [adm].[override] [override]
                    INNER JOIN [adm].[activities] [activities] ON [activities].[activity_id] = [override].[activity_id] " + criteria, true);
            }

            response.OverrideDefinitions = overrideDefinitions;

            return response;
        }

        #region private static List<OverrideDefinitionDetail> GetOverrideDefinitionDetails(SqlConnection connection, string sql)
        /// <summary>
        /// Gets the overrides details.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="sql">The SQL statement.</param>
        /// <returns>Returns a list of override definitions details.</returns>
        private static List<OverrideDefinitionDetail> GetOverrideDefinitionDetails(SqlConnection connection, string sql)
        {
            // The two-argument form reads without activity_name, which fits queries built from the
            // override entity alone, such as those in ListColumnOverrides and GetOverrideDetail.
            return GetOverrideDefinitionDetails(connection, sql, false);
        }
        #endregion private static List<OverrideDefinitionDetail> GetOverrideDefinitionDetails(SqlConnection connection, string sql)

        #region private static List<OverrideDefinitionDetail> GetOverrideDefinitionDetails(SqlConnection connection, string sql, bool useExtended)
        /// <summary>
        /// Gets the overrides details.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="sql">T he SQL statement.</param>
        /// <param name="useExtended">The flag indicating whether to go for an extended list.</param>
        /// <returns>Returns a list of override definitions details.</returns>
        private static List<OverrideDefinitionDetail> GetOverrideDefinitionDetails(SqlConnection connection, string sql, bool useExtended)
        {
            var overrides = new List<OverrideDefinitionDetail>();

            // The command runs on the connection passed in, which must already be open.
            using (var command = new SqlCommand(sql, connection))
            {
                using (var dataReader = command.ExecuteReader())
                {
                    // Column ordinals are resolved once per reader, before the first Read, and
                    // reused for every row. GetOrdinal throws IndexOutOfRangeException when a
                    // named column is missing, so every query fed here must return all the mapped
                    // columns.
                    OverrideDefinitionStructure overrideDefinitionStructure = GetOverrideDefinitionStructure(dataReader, useExtended);

                    // An empty result gives an empty list, never null.
                    while (dataReader.Read())
                    {
                        OverrideDefinitionDetail overrideDefinition = GetOverrideDefinitionDetail(dataReader, overrideDefinitionStructure, useExtended);

                        overrides.Add(overrideDefinition);
                    }
                }
            }

            return overrides;
        }
        #endregion private static List<OverrideDefinitionDetail> GetOverrideDefinitionDetails(SqlConnection connection, string sql, bool useExtended)

        #region private static OverrideDefinitionStructure GetOverrideDefinitionStructure(SqlDataReader dataReader, bool useExtended)
        /// <summary>
        /// Gets the override definition structure.
        /// </summary>
        /// <param name="dataReader">The data reader.</param>
        /// <param name="useExtended">If extended then the Activity name is also present in the structure.</param>
        /// <returns>Returns an override definition structure.</returns>
        private static OverrideDefinitionStructure GetOverrideDefinitionStructure(SqlDataReader dataReader, bool useExtended)
        {
            // Maps each expected column name to its ordinal in this result. The names are the
            // column aliases used by the SELECT statements in this class.
            var overrideDefinitionStructure = new OverrideDefinitionStructure();

            overrideDefinitionStructure.ActiveDateId = dataReader.GetOrdinal("active_date");
            overrideDefinitionStructure.ActivityIdId = dataReader.GetOrdinal("activity_id");
            overrideDefinitionStructure.CreatedDateTimeId = dataReader.GetOrdinal("created_datetime");
            overrideDefinitionStructure.DescriptionId = dataReader.GetOrdinal("description");
            overrideDefinitionStructure.ExpireDateId = dataReader.GetOrdinal(ExpireDateFieldName);
            overrideDefinitionStructure.ExpiredUserNameId = dataReader.GetOrdinal("expire_user");
            overrideDefinitionStructure.LastUpdatedDateTimeId = dataReader.GetOrdinal("last_updated_datetime");
            overrideDefinitionStructure.LastUpdatedUserNameId = dataReader.GetOrdinal("last_updated_user");
            overrideDefinitionStructure.SourceRuleIdId = dataReader.GetOrdinal("source_rule_id");
            overrideDefinitionStructure.SourceRuleNameId = dataReader.GetOrdinal("source_rule_name");
            overrideDefinitionStructure.OriginalValueId = dataReader.GetOrdinal("original_value");
            overrideDefinitionStructure.OverrideIdId = dataReader.GetOrdinal("override_id");
            overrideDefinitionStructure.OverrideRuleIdId = dataReader.GetOrdinal("override_rule_id");
            overrideDefinitionStructure.ProcessIdId = dataReader.GetOrdinal(ProcessIdFieldName);
            overrideDefinitionStructure.ProcessNameId = dataReader.GetOrdinal("process_name");
            overrideDefinitionStructure.SourceDataChangeId = dataReader.GetOrdinal("source_data_change");
            overrideDefinitionStructure.TargetAttributeNameId = dataReader.GetOrdinal(TargetAttributeNameFieldName);
            overrideDefinitionStructure.UserIdId = dataReader.GetOrdinal("created_user");
            overrideDefinitionStructure.ActiveId = dataReader.GetOrdinal(ActiveFieldName);

            // activity_name is looked up only in extended mode, because only queries that join
            // adm.activities return it. Otherwise ActivityNameId keeps its default value and the
            // mappers do not read it.
            if (useExtended)
            {
                overrideDefinitionStructure.ActivityNameId = dataReader.GetOrdinal("activity_name");   
            }

            // exception_id and match_action_id are required in both modes, so even non-extended
            // queries must select them.
            overrideDefinitionStructure.ExceptionId = dataReader.GetOrdinal("exception_id");
            overrideDefinitionStructure.MatchActionId = dataReader.GetOrdinal("match_action_id");

            return overrideDefinitionStructure;
        }
        #endregion private static OverrideDefinitionStructure GetOverrideDefinitionStructure(SqlDataReader dataReader, bool useExtended)

        #region private static OverrideDefinitionDetail GetOverrideDefinitionDetail(SqlDataReader dataReader, OverrideDefinitionStructure overrideDefinitionStructure)
        /// <summary>
        /// Gets the override definition detail.
        /// </summary>
        /// <param name="dataReader">The data reader.</param>
        /// <param name="overrideDefinitionStructure">The override definition structure.</param>
        /// <returns>Returns an overrid definition detail object.</returns>
        private static OverrideDefinitionDetail GetOverrideDefinitionDetail(SqlDataReader dataReader, OverrideDefinitionStructure overrideDefinitionStructure)
        {
            // Delegates with useExtended false, which leaves ActivityName unset.
            return GetOverrideDefinitionDetail(dataReader, overrideDefinitionStructure, false);
        }
        #endregion private static OverrideDefinitionDetail GetOverrideDefinitionDetail(SqlDataReader dataReader, OverrideDefinitionStructure overrideDefinitionStructure)

        #region private static OverrideDefinition GetOverrideDefinition(SqlDataReader dataReader, OverrideDefinitionStructure overrideDefinitionStructure, bool useExtended)
        /// <summary>
        /// Gets the override definition.
        /// </summary>
        /// <param name="dataReader">The data reader.</param>
        /// <param name="overrideDefinitionStructure">The override definition structure.</param>
        /// <param name="useExtended">The flag indicating whether to use the extended version of override definition.</param>
        /// <returns>Returns an override definition.</returns>
        private static OverrideDefinition GetOverrideDefinition(SqlDataReader dataReader, OverrideDefinitionStructure overrideDefinitionStructure, bool useExtended)
        {
            // Builds an OverrideDefinitionDetail with the same column handling as
            // GetOverrideDefinitionDetail below and returns it typed as the base
            // OverrideDefinition.
            var overrideDefinition = new OverrideDefinitionDetail();
            overrideDefinition.ActiveDate = dataReader.GetDateTime(overrideDefinitionStructure.ActiveDateId);

            if (!dataReader.IsDBNull(overrideDefinitionStructure.TargetAttributeNameId))
            {
                overrideDefinition.TargetAttributeName = dataReader.GetString(overrideDefinitionStructure.TargetAttributeNameId);
            }

            overrideDefinition.ProcessId = dataReader.GetInt64(overrideDefinitionStructure.ProcessIdId);
            overrideDefinition.ProcessName = dataReader.GetString(overrideDefinitionStructure.ProcessNameId);
            overrideDefinition.Description = dataReader.GetString(overrideDefinitionStructure.DescriptionId);

            if (!dataReader.IsDBNull(overrideDefinitionStructure.ExpireDateId))
            {
                overrideDefinition.ExpireDate = dataReader.GetDateTime(overrideDefinitionStructure.ExpireDateId);
            }

            overrideDefinition.SourceRuleId = dataReader.IsDBNull(overrideDefinitionStructure.SourceRuleIdId) ? 0 : dataReader.GetInt32(overrideDefinitionStructure.SourceRuleIdId);
            overrideDefinition.SourceRuleName = dataReader.IsDBNull(overrideDefinitionStructure.SourceRuleNameId) ? string.Empty : dataReader.GetString(overrideDefinitionStructure.SourceRuleNameId);
            overrideDefinition.OriginalValue = dataReader.GetString(overrideDefinitionStructure.OriginalValueId);
            overrideDefinition.OverrideId = dataReader.GetInt64(overrideDefinitionStructure.OverrideIdId);

            if (!dataReader.IsDBNull(overrideDefinitionStructure.OverrideRuleIdId))
            {
                overrideDefinition.OverrideRuleId = dataReader.GetInt32(overrideDefinitionStructure.OverrideRuleIdId);
            }

            overrideDefinition.SourceDataChange = dataReader.GetBoolean(overrideDefinitionStructure.SourceDataChangeId);
            overrideDefinition.UserId = dataReader.GetString(overrideDefinitionStructure.UserIdId);
            overrideDefinition.ExpiredUserName = dataReader.IsDBNull(overrideDefinitionStructure.ExpiredUserNameId) ? string.Empty : dataReader.GetString(overrideDefinitionStructure.ExpiredUserNameId);
            overrideDefinition.CreatedDateTime = dataReader.GetDateTime(overrideDefinitionStructure.CreatedDateTimeId);
            overrideDefinition.LastUpdatedDateTime = dataReader.IsDBNull(overrideDefinitionStructure.LastUpdatedDateTimeId) ? (DateTime?)null : dataReader.GetDateTime(overrideDefinitionStructure.LastUpdatedDateTimeId);
            overrideDefinition.LastUpdatedUserName = dataReader.IsDBNull(overrideDefinitionStructure.LastUpdatedUserNameId) ? string.Empty : dataReader.GetString(overrideDefinitionStructure.LastUpdatedUserNameId);
            overrideDefinition.ActivityId = dataReader.GetInt32(overrideDefinitionStructure.ActivityIdId);

            // As in the detail mapper, ActivityName is read only when the structure resolved
            // activity_name.
            if (useExtended)
            {
                overrideDefinition.ActivityName = dataReader.GetString(overrideDefinitionStructure.ActivityNameId);   
            }

            overrideDefinition.Active = dataReader.GetBoolean(overrideDefinitionStructure.ActiveId);

            if (dataReader.IsDBNull(overrideDefinitionStructure.ExceptionId))
            {
                overrideDefinition.ExceptionId = null;
            }
            else
            {
                overrideDefinition.ExceptionId = dataReader.GetInt64(overrideDefinitionStructure.ExceptionId);
            }

            if (dataReader.IsDBNull(overrideDefinitionStructure.MatchActionId))
            {
                overrideDefinition.MatchActionId = null;
            }
            else
            {
                overrideDefinition.MatchActionId = dataReader.GetInt64(overrideDefinitionStructure.MatchActionId);
            }

            return overrideDefinition;
        }
        #endregion private static OverrideDefinition GetOverrideDefinition(SqlDataReader dataReader, OverrideDefinitionStructure overrideDefinitionStructure, bool useExtended)

        #region private static OverrideDefinitionDetail GetOverrideDefinitionDetail(SqlDataReader dataReader, OverrideDefinitionStructure overrideDefinitionStructure, bool useExtended)
        /// <summary>
        /// Gets the override definition detail
        /// </summary>
        /// <param name="dataReader">Data reader.</param>
        /// <param name="overrideDefinitionStructure">Override definition structure.</param>
        /// <param name="useExtended">If extended.</param>
        /// <returns>Returns the override definition.</returns>
        private static OverrideDefinitionDetail GetOverrideDefinitionDetail(SqlDataReader dataReader, OverrideDefinitionStructure overrideDefinitionStructure, bool useExtended)
        {
            // Maps the current reader row to an OverrideDefinitionDetail using the ordinals in
            // overrideDefinitionStructure, which must have been built from this same reader.
            var overrideDefinition = new OverrideDefinitionDetail();
            // active_date, process_id, process_name, description, original_value, override_id,
            // source_data_change, created_user, created_datetime, activity_id and active are read
            // with no null check. The mapper therefore relies on these columns holding values,
            // because the typed getters throw on NULL.
            overrideDefinition.ActiveDate = dataReader.GetDateTime(overrideDefinitionStructure.ActiveDateId);

            // A NULL target attribute leaves TargetAttributeName at its default instead of turning
            // it into an empty string, unlike the name columns below.
            if (!dataReader.IsDBNull(overrideDefinitionStructure.TargetAttributeNameId))
            {
                overrideDefinition.TargetAttributeName = dataReader.GetString(overrideDefinitionStructure.TargetAttributeNameId);
            }

            overrideDefinition.ProcessId = dataReader.GetInt64(overrideDefinitionStructure.ProcessIdId);
            overrideDefinition.ProcessName = dataReader.GetString(overrideDefinitionStructure.ProcessNameId);
            overrideDefinition.Description = dataReader.GetString(overrideDefinitionStructure.DescriptionId);

            if (!dataReader.IsDBNull(overrideDefinitionStructure.ExpireDateId))
            {
                overrideDefinition.ExpireDate = dataReader.GetDateTime(overrideDefinitionStructure.ExpireDateId);
            }

            // Nullable columns get fixed fallbacks: source_rule_id becomes 0 and the name columns
            // become string.Empty. Callers therefore cannot tell a NULL from a stored empty
            // string.
            overrideDefinition.SourceRuleId = dataReader.IsDBNull(overrideDefinitionStructure.SourceRuleIdId) ? 0 : dataReader.GetInt32(overrideDefinitionStructure.SourceRuleIdId);
            overrideDefinition.SourceRuleName = dataReader.IsDBNull(overrideDefinitionStructure.SourceRuleNameId) ? string.Empty : dataReader.GetString(overrideDefinitionStructure.SourceRuleNameId);
            overrideDefinition.OriginalValue = dataReader.GetString(overrideDefinitionStructure.OriginalValueId);
            overrideDefinition.OverrideId = dataReader.GetInt64(overrideDefinitionStructure.OverrideIdId);

            if (!dataReader.IsDBNull(overrideDefinitionStructure.OverrideRuleIdId))
            {
                overrideDefinition.OverrideRuleId = dataReader.GetInt32(overrideDefinitionStructure.OverrideRuleIdId);
            }

            overrideDefinition.SourceDataChange = dataReader.GetBoolean(overrideDefinitionStructure.SourceDataChangeId);
            overrideDefinition.UserId = dataReader.GetString(overrideDefinitionStructure.UserIdId);
            overrideDefinition.ExpiredUserName = dataReader.IsDBNull(overrideDefinitionStructure.ExpiredUserNameId) ? string.Empty : dataReader.GetString(overrideDefinitionStructure.ExpiredUserNameId);
            overrideDefinition.CreatedDateTime = dataReader.GetDateTime(overrideDefinitionStructure.CreatedDateTimeId);
            // last_updated_datetime stays nullable, so an override that was never updated has no
            // LastUpdatedDateTime.
            overrideDefinition.LastUpdatedDateTime = dataReader.IsDBNull(overrideDefinitionStructure.LastUpdatedDateTimeId) ? (DateTime?)null : dataReader.GetDateTime(overrideDefinitionStructure.LastUpdatedDateTimeId);
            overrideDefinition.LastUpdatedUserName = dataReader.IsDBNull(overrideDefinitionStructure.LastUpdatedUserNameId) ? string.Empty : dataReader.GetString(overrideDefinitionStructure.LastUpdatedUserNameId);
            overrideDefinition.ActivityId = dataReader.GetInt32(overrideDefinitionStructure.ActivityIdId);

            // useExtended must match the flag given to GetOverrideDefinitionStructure; otherwise
            // ActivityNameId would be an ordinal that was never resolved.
            if (useExtended)
            {
                overrideDefinition.ActivityName = dataReader.GetString(overrideDefinitionStructure.ActivityNameId);
            }

            overrideDefinition.Active = dataReader.GetBoolean(overrideDefinitionStructure.ActiveId);

            // exception_id and match_action_id map to null when the column is NULL, and are read
            // as 64-bit integers otherwise.
            if (dataReader.IsDBNull(overrideDefinitionStructure.ExceptionId))
            {
                overrideDefinition.ExceptionId = null;
            }
            else
            {
                overrideDefinition.ExceptionId = dataReader.GetInt64(overrideDefinitionStructure.ExceptionId);
            }

            if (dataReader.IsDBNull(overrideDefinitionStructure.MatchActionId))
            {
                overrideDefinition.MatchActionId = null;
            }
            else
            {
                overrideDefinition.MatchActionId = dataReader.GetInt64(overrideDefinitionStructure.MatchActionId);
            }

            return overrideDefinition;
        }
        #endregion private static OverrideDefinitionDetail GetOverrideDefinitionDetail(SqlDataReader dataReader, OverrideDefinitionStructure overrideDefinitionStructure, bool useExtended)

        /// <summary>
        /// Expires an override.
        /// </summary>
        /// <param name="request">The override to expire.</param>
        public void ExpireOverride(ExpireOverrideRequest request)
        {
            // An OverrideId of zero or a missing UserId is rejected, since the user is written
            // both as expire_user and as last_updated_user.
            if (request == null || request.OverrideId == 0 || string.IsNullOrEmpty(request.UserId))
            {
                throw new ArgumentNullException("request");
            }
            
            // Marks the override inactive rather than deleting it, and sets row_versioning_flag to
            // 1. expire_date itself is left as stored.
            const string sql = @"UPDATE adm.override 
                        SET active=@active,
                        expire_user=@userId,
                        last_updated_datetime=@lastUpdatedDateTime,
                        last_updated_user=@userId,
                        row_versioning_flag=1
                        WHERE override_id=@overrideId";

            var ddlService = new DDLService();

            using (var dal = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            {
                using (var command = new SqlCommand(sql, dal.Connection))
                {
                    command.Parameters.Add("@active", SqlDbType.Bit).Value = false;
                    command.Parameters.Add("@userId", SqlDbType.NVarChar).Value = request.UserId;
                    // The last updated time comes from the application's local clock, not from the
                    // database clock.
                    command.Parameters.Add("@lastUpdatedDateTime", SqlDbType.DateTime).Value = DateTime.Now;
                    command.Parameters.Add("@overrideId", SqlDbType.BigInt).Value = request.OverrideId;
                    // If no row has this override_id, the update touches nothing and raises no
                    // error; history is still written afterwards.
                    command.ExecuteScalar();
                }

                // Save the history if required - get the entity and if has a history entity then save history                    
                SaveHistoryForEntity(ddlService.Schemas["adm"].Entities[OverrideEntityName], request.UserId);
            }
        }

        /// <summary>
        /// Expire multiple overrides.
        /// </summary>
        /// <param name="request">The override to expire.</param>
        public void ExpireOverrides(ExpireOverridesRequest request)
        {
            // Unlike ExpireOverride, no id is needed, because the update selects rows by activity
            // and expiry instead.
            if (request == null || string.IsNullOrEmpty(request.UserId))
            {
                throw new ArgumentNullException("request");
            }

            // Deactivates every active override of the given activity whose expire_date is already
            // past by the database clock GETDATE(). Rows with a NULL expire_date do not satisfy
            // the less-than test and stay active.
            const string sql = @"UPDATE adm.override 
                        SET active=@active,
                        expire_user=@userId,
                        last_updated_datetime=@lastUpdatedDateTime,
                        last_updated_user=@userId,
                        row_versioning_flag=1
                        WHERE [active] = 1 AND [activity_id] = @activityId AND [expire_date] < GETDATE()";

            var ddlService = new DDLService();

            using (var dal = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            {
                using (var command = new SqlCommand(sql, dal.Connection))
                {
                    command.Parameters.Add("@active", SqlDbType.Bit).Value = false;
                    command.Parameters.Add("@userId", SqlDbType.NVarChar).Value = request.UserId;
                    command.Parameters.Add("@lastUpdatedDateTime", SqlDbType.DateTime).Value = DateTime.Now;
                    // The activity is sent as TinyInt from its integer enum value, so the value
                    // must fit in the range 0 to 255.
                    command.Parameters.Add("@activityId", SqlDbType.TinyInt).Value = (int)request.Activity;
                    command.ExecuteScalar();
                }

                // Save the history if required - get the entity and if has a history entity then save history                    
                SaveHistoryForEntity(ddlService.Schemas["adm"].Entities[OverrideEntityName], request.UserId);
            }
        }

        /// <summary>
        /// Lists the overrides for a given process and column name.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Returns the list of overrides for a given process and column.</returns>
        public ListColumnOverridesResponse ListColumnOverrides(ListColumnOverridesRequest request)
        {
            // Both the process and the target attribute name are required, since together they
            // pick the column whose overrides are listed.
            if (request == null || request.ProcessId == 0 || string.IsNullOrEmpty(request.TargetAttributeName))
            {
                throw new ArgumentNullException("request");
            }

            var response = new ListColumnOverridesResponse();

            var ddlService = new DDLService();
            using (var dal = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            {
                // Instantiate the schema and entity for current runs
                Entity overrideEntity = ddlService.Schemas["adm"].Entities[OverrideEntityName];
                // SelectQueryExpression over the override entity builds the SELECT, and its
                // ToString output is the SQL run below.
                var schemaQuery = new SelectQueryExpression(overrideEntity);

                // Base filter: process_id equals the request's process, and target_attribute_name
                // equals the requested name.
                AND expression = new AND(new MatchCriteria(schemaQuery.FocusEntity.GetColumn(ProcessIdFieldName),
                          ComparisonOperatorType.EqualTo, request.ProcessId), new MatchCriteria(schemaQuery.FocusEntity.GetColumn(TargetAttributeNameFieldName), ComparisonOperatorType.EqualTo, request.TargetAttributeName));

                // Without IncludeExpired, the filter also needs active equal to '1' and an expire
                // date later than today's date literal.
                if (!request.IncludeExpired)
                {
                    AND notExpriedExpression = new AND(
                        new MatchCriteria(schemaQuery.FocusEntity.GetColumn(ActiveFieldName), ComparisonOperatorType.EqualTo, "1"),
                        new MatchCriteria(schemaQuery.FocusEntity.GetColumn(ExpireDateFieldName), ComparisonOperatorType.IsGreaterThan, string.Format("{0:yyyy-MMM-dd}", DateTime.Today)));

                    // Both groups are joined with AND, so all four conditions must hold for a row
                    // to be returned.
                    schemaQuery.AddCriteria(new AND(expression, notExpriedExpression));
                }
                else
                {
                    schemaQuery.AddCriteria(expression);
                }

                // The non-extended reader is used, so ActivityName stays unset in the returned
                // details.
                List<OverrideDefinitionDetail> overrides = GetOverrideDefinitionDetails(dal.Connection, schemaQuery.ToString());
                response.OverrideDefinitions = overrides;
            }

            return response;
        }

        /// <summary>
        /// Gets the override for a cell.
        /// </summary>
        /// <param name="request">The get override for cell request.</param>
        /// <returns>Returns the override identifier for the cell.</returns>
        public GetOverrideIdForCellResponse GetOverrideIdForCell(GetOverrideIdForCellRequest request)
        {
            // Opens a dedicated connection for this lookup. The request must not be null, because
            // its fields are read directly.
            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                var response = new GetOverrideIdForCellResponse();
                // Returns 0 when no matching override exists.
                response.OverrideId = GetOverrideIdForCell(request.ProcessId, request.SourceRowIds, request.TargetAttributeName, request.ActiveOnly, connection);
                return response;
            }
        }

        #region private static long GetOverrideIdForCell(long processId, List<long> sourceRowIds, string targetAttributeName, bool activeOnly, SqlConnection connection)
        /// <summary>
        /// Gets the override for a cell.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="sourceRowIds">A list of source row ids.</param>
        /// <param name="targetAttributeName">The target attribute name.</param>
        /// <param name="activeOnly">A flag indicating whether to return the active only override.</param>
        /// <param name="connection">Database connection.</param>
        /// <returns>Returns an override id.</returns>
        private static long GetOverrideIdForCell(long processId, List<long> sourceRowIds, string targetAttributeName, bool activeOnly, SqlConnection connection)
        {
            // When activeOnly is set, the query also needs active = '1' and an expire date later
            // than today's date literal. Otherwise the clause is empty and inactive overrides
            // count too.
            var activeSQL = activeOnly ? "AND (o.active='1' AND o.expire_date>'" + string.Format("{0:yyyy-MMM-dd}", DateTime.Today) + "')" : "";
            // Row ids are inlined into the IN list by CommonHelper.GetListOfIds, while the process
            // id and attribute name are bound as parameters. DISTINCT collapses the case where
            // several rows of one override match.
            string sql = string.Format(@"SELECT DISTINCT r.[override_id] 
                            FROM adm.[override_row] r JOIN adm.[override] o ON r.[override_id]=o.[override_id]
                            WHERE r.[row_id] IN ({0})
                            AND o.[process_id]=@process_id
                            AND o.[target_attribute_name]=@target_attribute_name
                            {1}", CommonHelper.GetListOfIds(sourceRowIds), activeSQL);

            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.Add("@process_id", SqlDbType.BigInt).Value = processId;
                command.Parameters.Add("@target_attribute_name", SqlDbType.NVarChar).Value = targetAttributeName;

                // ExecuteScalar reads only the first column of the first row. When different
                // overrides match, only one id comes back, and no ORDER BY fixes which one.
                object val = command.ExecuteScalar();

                // No row gives null, and a NULL override_id gives DBNull.Value. Both map to 0,
                // which SaveOverride reads as no duplicate.
                if (val == null || val == DBNull.Value)
                {
                    return 0;
                }
                else
                {
                    return Convert.ToInt64(val);
                }
            }
        }
        #endregion private static long GetOverrideIdForCell(long processId, List<long> sourceRowIds, string targetAttributeName, bool activeOnly, SqlConnection connection)

        /// <summary>
        /// Gets the override detail.
        /// </summary>
        /// <param name="request">The get override detail request.</param>
        /// <returns>Returns the override detail.</returns>
        public GetOverrideDetailResponse GetOverrideDetail(GetOverrideDetailRequest request)
        {
            // OverrideId must be non-zero. A row with that id must also exist, because
            // overrides[0] is read without a count check.
            if (request == null || request.OverrideId == 0)
            {
                throw new ArgumentNullException("request");
            }

            var response = new GetOverrideDetailResponse();

            var ddlService = new DDLService();
            using (var dal = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            {
                // Instantiate the schema and entity for the override
                Entity overrideEntity = ddlService.Schemas["adm"].Entities[OverrideEntityName];
                var schemaQuery = new SelectQueryExpression(overrideEntity);
                // Filters on the first primary key attribute of the override entity, so the query
                // returns the row whose key equals OverrideId.
                schemaQuery.AddCriteria(new MatchCriteria(schemaQuery.FocusEntity.GetColumn(schemaQuery.FocusEntity.Entity.PrimaryKeyAttributes[0].AttributeLabel),
                    ComparisonOperatorType.EqualTo, request.OverrideId));

                List<OverrideDefinitionDetail> overrides = GetOverrideDefinitionDetails(dal.Connection, schemaQuery.ToString());
                // LastOverrideValue is copied from the request as given; it is not read from the
                // database.
                overrides[0].LastOverrideValue = request.LastCalculatedValue;
                
                // If override is more recent than last process run - set last override date
                if (request.LastProcessRunDate > overrides[0].CreatedDateTime)
                {
                    // Takes the later of the last process run and the override's creation time. On
                    // a tie the creation time wins, because the test is strictly greater. For
                    // example, a run on day 10 and creation on day 8 gives day 10.
                    overrides[0].LastOveride = request.LastProcessRunDate;
                }
                else
                {
                    overrides[0].LastOveride = overrides[0].CreatedDateTime;
                }

                response.OverrideDetail = overrides[0];
            }

            return response;
        }

        /// <summary>
        /// Gets the item object.
        /// </summary>
        /// <param name="request">The get item object request.</param>
        /// <returns>Returns an override.</returns>
        public GetItemObjectIdResponse GetItemObject(GetItemObjectIdRequest request)
        {
            // Id is treated as an override id and passed on, so GetOverrideDetail's own checks
            // then apply.
            if (request == null || request.Id == 0)
            {
                throw new ArgumentNullException("request");
            }

            GetOverrideDetailResponse getOverrideDetailResponse;

            // Only OverrideId is set, so LastCalculatedValue and LastProcessRunDate keep their
            // defaults. The default run date never compares later than the creation time, so
            // LastOveride ends up as CreatedDateTime.
            var getOverideDetailRequest = new GetOverrideDetailRequest();
            getOverideDetailRequest.OverrideId = request.Id;
            getOverrideDetailResponse = GetOverrideDetail(getOverideDetailRequest);

            var getItemObjectIdResponse = new GetItemObjectIdResponse();
            getItemObjectIdResponse.ItemObject = getOverrideDetailResponse.OverrideDetail;

            return getItemObjectIdResponse;
        }

        /// <summary>
        /// Executes the override rule.
        /// </summary>
        /// <param name="request">Request.</param>
        /// <returns>Returns a value after executing an override rule.</returns>
        public CalculateOverrideValueResponse CalculateOverrideValue(CalculateOverrideValueRequest request)
        {
            // All three inputs are required because the rule is evaluated against the engine.
            if (request == null || request.ExecutionEngine == null || request.LogicRule == null)
            {
                throw new ArgumentNullException("request");
            }

            LogicEngineService.ExecutionEngine executionEngine;
            LogicEngineService.LogicRule logicRule;

            try
            {
                // The request carries the engine and the rule through its contract properties, and
                // these must hold the LogicEngine types. A failed cast is logged and rethrown as
                // ArgumentException wrapping the original.
                executionEngine = (LogicEngineService.ExecutionEngine)request.ExecutionEngine;
                logicRule = (LogicEngineService.LogicRule)request.LogicRule;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError("Trying to execute the override rule.", ex);
                throw new ArgumentException("Cannot convert the paramaters", ex);
            }

            var response = new CalculateOverrideValueResponse();

            // Case one: a single-value rule with exactly one AttributeDataXPath parameter and
            // non-empty text passes that text to GetEmptyWhenNullDataForAttribute and returns its
            // result.
            if (logicRule.RuleType == LogicEngineContractModel.DataTypes.RuleType.SingleValue 
                && logicRule.RulesInSet != null 
                && logicRule.RulesInSet.Count == 1 
                && logicRule.RulesInSet[0].Type == LogicEngineContractModel.DataTypes.ParameterType.AttributeDataXPath 
                && !string.IsNullOrEmpty(logicRule.RulesInSet[0].Text))
            {
                response.Value = executionEngine.GetEmptyWhenNullDataForAttribute(logicRule.RulesInSet[0].Text);
            }

            // Case two: a single-value rule whose only parameter is Static returns the parameter
            // text itself. The parameter type decides between case one and case two, so at most
            // one of them assigns.
            if (logicRule.RuleType == LogicEngineContractModel.DataTypes.RuleType.SingleValue
                && logicRule.RulesInSet != null
                && logicRule.RulesInSet.Count == 1
                && logicRule.RulesInSet[0].Type == LogicEngineContractModel.DataTypes.ParameterType.Static
                && !string.IsNullOrEmpty(logicRule.RulesInSet[0].Text))
            {
                response.Value = logicRule.RulesInSet[0].Text;
            }

            // Case three: a named rule is executed by name and its result is converted with
            // ToString. If no case applies, Value keeps its default.
            if (logicRule.RuleType == LogicEngineContractModel.DataTypes.RuleType.NamedRule)
            {
                response.Value = executionEngine.Execute(logicRule.Name).ToString();
            }

            return response;
        }

        /// <summary>
        /// Gets the core override details ( database persisted entry)
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Returns the override overload.</returns>
        public GetCoreOverrideResponse GetCoreOverride(GetCoreOverrideRequest request)
        {
            // Requires a non-zero override id.
            if (request == null || request.OverrideId == 0)
            {
                throw new ArgumentNullException("request");
            }

            var response = new GetCoreOverrideResponse();
            // Joins each override_row to its override and, through a LEFT JOIN, to the match
            // action. Overrides without a match action therefore still return rows, with a NULL
            // match_action_type_id. There is one result row per override_row.
            const string sql = @"SELECT o.[process_id],o.[target_attribute_name],r.[row_id],o.[activity_id],a.[match_action_type_id]
                                FROM adm.override_row r INNER JOIN adm.override o ON r.override_id = o.override_id
                                LEFT JOIN adm.match_action a ON o.[match_action_id] = a.[match_action_id]
                                WHERE r.[override_id]=@overrideId";

            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                using (var command = new SqlCommand(sql, connection))
                {
                    command.Parameters.Add("@overrideId", SqlDbType.BigInt).Value = request.OverrideId;

                    using (var reader = command.ExecuteReader())
                    {
                        // The override columns repeat on every row, so they are taken from the
                        // first row only, while row_id is collected from every row.
                        bool isFirst = true;

                        var processIdOrdinal = reader.GetOrdinal(ProcessIdFieldName);
                        var targetAttributeNameOrdinal = reader.GetOrdinal(TargetAttributeNameFieldName);
                        var sourceRowIdOrdinal = reader.GetOrdinal("row_id");
                        var activityIdOrdinal = reader.GetOrdinal("activity_id");
                        var matchActionTypeIdOrdinal = reader.GetOrdinal("match_action_type_id");

                        // Created before reading, so an override with no override_row entries
                        // returns an empty list, with ProcessId, TargetAttributeName and
                        // ActivityId left at their defaults.
                        response.OverrideRowIds = new List<long>();

                        while (reader.Read())
                        {
                            if (isFirst)
                            {
                                response.ProcessId = reader.GetInt64(processIdOrdinal);
                                // A NULL target attribute becomes string.Empty here.
                                response.TargetAttributeName = reader.IsDBNull(targetAttributeNameOrdinal) ? string.Empty : reader.GetString(targetAttributeNameOrdinal);
                                response.ActivityId = reader.GetInt32(activityIdOrdinal);

                                // MatchActionId receives the match_action_type_id column of the
                                // joined row, not a match_action_id.
                                if (!reader.IsDBNull(matchActionTypeIdOrdinal))
                                {
                                    response.MatchActionId = reader.GetInt32(matchActionTypeIdOrdinal);
                                }
                                else
                                {
                                    response.MatchActionId = null;
                                }

                                isFirst = false;
                            }

                            // For an override saved for source rows 101 and 102, the list becomes
                            // those two ids, in whatever order the database returns them.
                            response.OverrideRowIds.Add(reader.GetInt64(sourceRowIdOrdinal));
                        }
                    }
                }

                return response;
            }
        }

        /// <summary>
        /// Expires the overrides by process id.
        /// </summary>
        /// <param name="request">The request.</param>
        public void ExpireOverridesByProcessId(ExpireOverridesByProcessIdRequest request)
        {
            // UserId is required because it is written as expire_user and as last_updated_user.
            if (request == null || string.IsNullOrEmpty(request.UserId))
            {
                throw new ArgumentNullException("request");
            }

            // A zero ProcessId is rejected separately, with the parameter name request.ProcessId.
            if (request.ProcessId == 0)
            {
                throw new ArgumentNullException("request.ProcessId");
            }

            // Deactivates every active override for this process and activity, whatever its expire
            // date.
            const string sql = @"UPDATE adm.override 
                        SET active=@active,
                        expire_user=@userId,
                        last_updated_datetime=@lastUpdatedDateTime,
                        last_updated_user=@userId,
                        row_versioning_flag=1
                        WHERE [active] = 1 AND [activity_id] = @activityId AND [process_id]=@processId";

            var ddlService = new DDLService();

            using (var dal = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            {
                using (var command = new SqlCommand(sql, dal.Connection))
                {
                    command.Parameters.Add("@active", SqlDbType.Bit).Value = false;
                    command.Parameters.Add("@userId", SqlDbType.NVarChar).Value = request.UserId;
                    command.Parameters.Add("@lastUpdatedDateTime", SqlDbType.DateTime).Value = DateTime.Now;
                    // Uses the same TinyInt encoding of the activity as ExpireOverrides.
                    command.Parameters.Add("@activityId", SqlDbType.TinyInt).Value = (int)request.Activity;
                    command.Parameters.Add("@processId", SqlDbType.BigInt).Value = request.ProcessId;
                    command.ExecuteScalar();
                }

                // Save the history if required - get the entity and if has a history entity then save history                    
                SaveHistoryForEntity(ddlService.Schemas["adm"].Entities[OverrideEntityName], request.UserId);
            }
        }

        #region private GalveVoExceptionUpdate GetGalveVoExceptionUpdate(long exceptionId, string userName)
        /// <summary>
        /// Loads the exception under the Explorer activity and builds the update used by the
        /// override_reject transition. Assignment and comment are carried over, the overwrite user
        /// is the acting user, and the overwrite value is emptied.
        /// </summary>
        private GalveVoExceptionUpdate GetGalveVoExceptionUpdate(long exceptionId, string userName)
        {
            //// Get the exception
            var service = new ExceptionManagerService();
            var exceptionResponse = service.GetExceptionById(new GetExceptionByIdRequest() { ExceptionId = exceptionId, ExceptionActivityType = (byte)ActivityType.Explorer });

            var exceptionUpdate = new GalveVoExceptionUpdate();
            exceptionUpdate.ActivityId = (byte)ActivityType.Explorer;
            exceptionUpdate.AssignedTo = exceptionResponse.GalveVoException.AssignedTo;
            exceptionUpdate.Comment = exceptionResponse.GalveVoException.Comment;
            exceptionUpdate.Id = exceptionId;
            exceptionUpdate.OverwriteUser = userName;
            exceptionUpdate.OverwriteValue = string.Empty;
            return exceptionUpdate;
        }
        #endregion private GalveVoExceptionUpdate GetGalveVoExceptionUpdate(long exceptionId, string userName)

        #region private UpdateCompositionColumnRequest GetUpdateCompositionColumnRequest(long exceptionId, string userName)
        /// <summary>
        /// Builds the composition column update used by the override_approve transition from the
        /// stored exception. The composition, view, source row and target attribute identify the
        /// cell, and the exception's OverwriteValue is the value to write.
        /// </summary>
        private UpdateCompositionColumnRequest GetUpdateCompositionColumnRequest(long exceptionId, string userName)
        {
            //// Get the exception
            var service = new ExceptionManagerService();
            var exceptionResponse = service.GetExceptionById(new GetExceptionByIdRequest() { ExceptionId = exceptionId, ExceptionActivityType = (byte)ActivityType.Explorer });

            var updateCompositionRequest = new UpdateCompositionColumnRequest();
            updateCompositionRequest.CompositionName = exceptionResponse.GalveVoException.CompositionName;
            updateCompositionRequest.CompositionViewId = exceptionResponse.GalveVoException.CompositionViewId;
            updateCompositionRequest.SourceRowId = exceptionResponse.GalveVoException.SourceRowId;
            updateCompositionRequest.ExceptionId = exceptionId;
            updateCompositionRequest.CompositionAttributeName = exceptionResponse.GalveVoException.TargetAttributeName;
            updateCompositionRequest.Value = exceptionResponse.GalveVoException.OverwriteValue;
            updateCompositionRequest.UserName = userName;

            return updateCompositionRequest;
        }
        #endregion private UpdateCompositionColumnRequest GetUpdateCompositionColumnRequest(long exceptionId, string userName)

        /// <summary>
        ///Ractions on transition.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Returns an action on transition response.</returns>
        public ActionOnTransitionResponse ActionOnTransition(ActionOnTransitionRequest request)
        {
            // Only null is checked here. Command must also be non-null because ToLower is called
            // on it, which makes the match against the three lowercase names below
            // case-insensitive.
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            var response = new ActionOnTransitionResponse();
            switch (request.Command.ToLower())
            {
                // override_add: Value must be a SaveOverrideRequest, and the new override id
                // becomes the response object id.
                case "override_add":
                    var saveOverrideResponse = this.SaveOverride((SaveOverrideRequest)request.Value);
                    response.ObjectId = saveOverrideResponse.OverrideId;
                    response.CanCreateWorkItem = true;
                    break;
                // override_approve: Value must be a boxed long exception id, since unboxing to
                // long fails for any other type.
                case "override_approve":
                    var exceptionId = (long)request.Value;
                    // Finds the Explorer work item for this exception in the States context.
                    // Without one, no transition is applied, but the response is still filled in.
                    var workItem = StateMachine.WorkItemHelper.GetWorkItemByExceptionId(exceptionId, (byte)ActivityType.Explorer, ContextType.States);                    
                    if (workItem != null)
                    {
                        // Looks up the exception_approve transition for that work item. A missing
                        // transition or a missing UserId skips the state change without error.
                        var stateTransition = StateMachine.StateTransitionHelper.GetStateTransition(
                            workItem.WorkItemId,
                            (byte)ActivityType.Explorer,
                            ContextType.States,
                            "exception_approve");
                        if (stateTransition != null && !string.IsNullOrEmpty(request.UserId))
                        {
                            var updateCompositionRequest = GetUpdateCompositionColumnRequest(exceptionId, request.UserId);

                            // Change the state
                            var stateMachineManagerService = new StateMachineManagerService();
                            // The transition targets the exception, not the override: ObjectId is
                            // the exception id, and Value is the composition update built from the
                            // stored exception.
                            var applyTransitionRequest = new ApplyTransitionRequest()
                            {
                                ActivityId = (byte)ActivityType.Explorer,
                                ContextId = (byte)ContextType.States,
                                Message = string.Empty,
                                Note = string.Empty,
                                ObjectId = exceptionId,
                                StateTransitionId = stateTransition.StateTransitionId,
                                UserId = request.UserId,
                                Value = updateCompositionRequest,
                                WorkItemId = workItem.WorkItemId,
                                SaveHistoryAsync = request.SaveHistoryAsync
                            };
                            stateMachineManagerService.ApplyTransition(applyTransitionRequest);
                        }
                    }
                    // ObjectId must have a value here, because .Value on an empty nullable throws
                    // InvalidOperationException.
                    response.ObjectId = request.ObjectId.Value;
                    response.CanCreateWorkItem = true;
                    break;
                // override_reject: ObjectId is the override to expire, and Value is the boxed long
                // exception id.
                case "override_reject":
                    var overrideId = request.ObjectId.Value;
                    var exceptionIdForOverrideReject = (long)request.Value;

                    // Without a UserId nothing happens for a reject, since ExpireOverride would
                    // refuse an empty user.
                    if (!string.IsNullOrEmpty(request.UserId))
                    {
                        // Expire the override
                        var expireOverrideRequest = new ExpireOverrideRequest();
                        expireOverrideRequest.OverrideId = overrideId;
                        expireOverrideRequest.UserId = request.UserId;
                        // The override is expired before the work item moves, so it stays expired
                        // even when no work item or transition is found.
                        ExpireOverride(expireOverrideRequest);

                        // Move the workitem to the "Overriden" state
                        var workitemForOverrideReject = WorkItemHelper.GetWorkItemByExceptionId(exceptionIdForOverrideReject, (byte)ActivityType.Explorer, ContextType.States);
                        if (workitemForOverrideReject != null)
                        {
                            var stateTransition = StateMachine.StateTransitionHelper.GetStateTransition(
                                workitemForOverrideReject.WorkItemId,
                                (byte)ActivityType.Explorer,
                                ContextType.States,
                                "overriden_exception_review");
                            // A missing overriden_exception_review transition leaves the switch
                            // through this break, after the expiry above has already been done.
                            if (stateTransition == null)
                            {
                                break;
                            }

                            var exceptionUpdate = GetGalveVoExceptionUpdate(exceptionIdForOverrideReject, request.UserId);

                            // Change the state
                            var stateMachineManagerService = new StateMachineManagerService();
                            // Mirrors the approve transition, but passes the exception update from
                            // GetGalveVoExceptionUpdate as the value.
                            var applyTransitionRequest = new ApplyTransitionRequest()
                            {
                                ActivityId = (byte)ActivityType.Explorer,
                                ContextId = (byte)ContextType.States,
                                Message = string.Empty,
                                Note = string.Empty,
                                ObjectId = exceptionIdForOverrideReject,
                                StateTransitionId = stateTransition.StateTransitionId,
                                UserId = request.UserId,
                                Value = exceptionUpdate,
                                WorkItemId = workitemForOverrideReject.WorkItemId,
                                SaveHistoryAsync = request.SaveHistoryAsync
                            };
                            stateMachineManagerService.ApplyTransition(applyTransitionRequest);
                        }
                    }
                    // In the reject case, response.ObjectId and CanCreateWorkItem are not set, so
                    // they keep their defaults.
                    break;
                // Unknown commands return an empty response without an error.
                default:
                    break;
            }

            return response;
        }

        /// <summary>
        /// Ractions on transitions.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Not supported; always throws.</returns>
        public ActionOnTransitionsResponse ActionOnTransitions(ActionOnTransitionsRequest request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the column applied override.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Returns an override definition.</returns>
        public GetColumnOverrideResponse GetColumnAppliedOverride(GetColumnOverrideRequest request)
        {
            // The request needs either an OverrideId, or all of CompositionViewId, SourceRowId and
            // CompositionColumnName to find the applied override.
            if (request == null || (!request.OverrideId.HasValue && (!request.CompositionViewId.HasValue || !request.SourceRowId.HasValue || string.IsNullOrEmpty(request.CompositionColumnName))))
            {
                throw new ArgumentNullException("request");
            }

            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                try
                {
                    long? overrideId = null;

                    // A supplied OverrideId takes precedence, and the applied-override lookup is
                    // skipped.
                    if (request.OverrideId.HasValue)
                    {
                        overrideId = request.OverrideId;
                    }
                    else
                    {
                        object val = null;
                        // Searches both adm.override_applied and adm_hdm.override_applied for the
                        // cell. UNION ALL keeps up to one row from each, and ExecuteScalar takes
                        // only the first row of the combined result.
                        using (var command = new SqlCommand(@"SELECT TOP 1 [override_id]                                                        
                                    FROM [adm].[override_applied] 
                                    WHERE [composition_view_id]=@compositionViewId 
                                        AND [composition_column_name]=@compositionColumnName 
                                        AND [source_row_id]=@sourceRowId

                              UNION ALL 
        
                              SELECT TOP 1 [override_id]                                                        
                                    FROM [adm_hdm].[override_applied] 
                                    WHERE [composition_view_id]=@compositionViewId 
                                        AND [composition_column_name]=@compositionColumnName 
                                        AND [source_row_id]=@sourceRowId", connection))
                        {
                            command.Parameters.Add("@compositionViewId", SqlDbType.BigInt).Value = request.CompositionViewId.Value;
                            command.Parameters.Add("@compositionColumnName", SqlDbType.NVarChar).Value = request.CompositionColumnName;
                            command.Parameters.Add("@sourceRowId", SqlDbType.BigInt).Value = request.SourceRowId.Value;
                            val = command.ExecuteScalar();
                        }

                        long overrideFromDb;
                        // No row leaves val null. A NULL id arrives as DBNull, whose ToString is
                        // empty and fails TryParse. In both cases overrideId stays null.
                        if (val != null && long.TryParse(val.ToString(), out overrideFromDb))
                        {
                            overrideId = overrideFromDb;
                        }
                    }

                    var overrides = new List<OverrideDefinition>();
                    // With no id, the response holds an empty list and a null OverrideId rather
                    // than throwing.
                    if (overrideId != null)
                    {
                        // Same column set as ListAllOverrides, filtered to one override, so the
                        // extended structure with activity_name applies.
                        const string sql = @"
                    SELECT
                        [override].[override_id] [override_id] ,
                        [override].[process_id] [process_id] ,
                        [override].[process_name] [process_name] ,
                        [override].[target_attribute_name] [target_attribute_name] ,
                        [override].[override_rule_id] [override_rule_id] ,
                        [override].[description] [description] ,
                        [override].[active_date] [active_date] ,
                        [override].[expire_date] [expire_date] ,
                        [override].[expire_user] [expire_user] ,
                        [override].[source_data_change] [source_data_change] ,
                        [override].[original_value] [original_value] ,
                        [override].[active] [active] ,
                        [override].[source_rule_id] [source_rule_id] ,
                        [override].[source_rule_name] [source_rule_name] ,
                        [override].[created_datetime] [created_datetime] ,
                        [override].[created_user] [created_user] ,
                        [override].[last_updated_datetime] [last_updated_datetime] ,
                        [override].[last_updated_user] [last_updated_user] ,
                        [override].[activity_id] [activity_id] ,
                        [activities].[activity_name] [activity_name],
                        [override].[exception_id] [exception_id] ,
                        [override].[match_action_id] [match_action_id] 
                    FROM
                        [adm].[override] [override]
                    INNER JOIN [adm].[activities] [activities] ON [activities].[activity_id] = [override].[activity_id] 
                    WHERE [override_id]=@overrideId ";

                        using (var command = new SqlCommand(sql, connection))
                        {
                            command.Parameters.Add("@overrideId", SqlDbType.BigInt).Value = overrideId.Value;

                            using (var dataReader = command.ExecuteReader())
                            {
                                OverrideDefinitionStructure overrideDefinitionStructure = GetOverrideDefinitionStructure(dataReader, true);

                                while (dataReader.Read())
                                {
                                    OverrideDefinitionDetail overrideDefinition = GetOverrideDefinitionDetail(dataReader, overrideDefinitionStructure, true);

                                    overrides.Add(overrideDefinition);
                                }
                            }
                        }
                    }

                    var response = new GetColumnOverrideResponse();
                    response.Overrides = overrides;
                    // OverrideId is returned even when no adm.override row has that id; in that
                    // case Overrides is empty.
                    response.OverrideId = overrideId;

                    return response;
                }
                catch (Exception ex)
                {
                    // Errors are logged and rethrown unchanged, and the outer using still disposes
                    // the connection.
                    LoggingManager.LogGalveVoSystemError(ex);
                    throw;
                }
            }
        }
    }
}
