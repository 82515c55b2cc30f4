/*
 * Stores workflow exceptions in adm.exception_entry, reads them back, and acts as the state
 * machine's handler for exception work items. Every query opens a fresh connection from
 * DDLService.GetDefaultConnectionString. Every write is followed by a history snapshot of the
 * table. The reads share one SELECT with display-name joins, and they take an exception's status
 * from its work item in one of the two exception contexts. The DDL metadata is created lazily,
 * held per service instance, and used only for history and for finding composition columns. The
 * transition handlers dispatch on the runtime type of the value they carry and call back into the
 * public methods of this class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.History;

namespace TALLENEX.GalveVo.Service.ExceptionManager
{
    /// <summary>
    /// ExceptionManagerService - Concrete implementation of IExceptionManager over adm.exception_entry.
    /// <para>Also the IActionable of the exception contexts: the state machine hands it the exceptions to raise
    /// (ApplyTransitions), the updates to store (GalveVoExceptionUpdate) and the approved values to write into
    /// the composition view (UpdateCompositionColumnRequest).</para>
    /// <para>The status of an exception is the state of its work item in an exception context.</para>
    /// </summary>
    public class ExceptionManagerService : IExceptionManager, IActionable
    {
        /// <summary>
        /// Work item message of exceptions raised by hand from the UI
        /// </summary>
        public const string DefaultManualExceptionMessage = "Manual exception";

        /// <summary>
        /// SaveHistory finds the audited table through this schema name and table name.
        /// </summary>
        private const string SCHEMA_NAME = "adm";

        private const string ENTITY_TABLE = "exception_entry";

        /// <summary>
        /// The composition entities are searched in this schema by their label.
        /// </summary>
        private const string COMPOSITION_SCHEMA_NAME = "cdm";

        /// <summary>
        /// Keys of the values returned per raised exception; the state machine copies them onto the new work item
        /// </summary>
        public const string ExceptionMessageKey = "exception_message";

        /// <summary>
        /// Carries the primary key text of the exception's source row to the work item.
        /// </summary>
        public const string IdentifierKey = "identifier";

        /// <summary>
        /// Contexts whose work items have an exception as their object
        /// </summary>
        private static readonly ContextType[] ExceptionContexts = { ContextType.CompositionExceptionRaised, ContextType.MappingExceptionRaised };

        /// <summary>
        /// Every join is LEFT, so an exception whose activity, rule or metadata row is missing is
        /// still returned, with null names. The text ends with a space so a WHERE can follow
        /// directly. The aliases are the names ReadException reads, so the two must be changed
        /// together.
        /// </summary>
        private const string SelectExceptions =
            "SELECT e.exception_entry_id, e.activity_id, a.activity_name, e.exception_type_id, e.exception_severity_id, es.severity_name, " +
            "e.target_entity_id, te.entity_name AS target_entity_name, e.target_attribute_id, ta.attribute_name AS target_attribute_name, " +
            "tg.attribute_group_name AS target_attribute_group_name, e.source_entity_id, se.entity_name AS source_table_name, " +
            "ss.schema_name AS data_source_name, e.source_attribute_id, sa.attribute_name AS source_attribute_name, e.source_row_id, " +
            "e.source_row_primary_key, e.rule_id, r.rule_name, r.master_rule_id, e.exception_message, e.exception_info, e.composition_name, " +
            "e.composition_column_name, e.additional_attributes, e.composition_id, e.composition_view_id, cv.composition_id AS composition_master_id, " +
            "e.output_value, e.date_raised, e.assigned_to, e.comment, e.overwrite_value, e.overwrite_user, e.overwrite_date, " +
            "e.last_updated_date, e.last_updated_user " +
            "FROM adm.exception_entry e " +
            "LEFT JOIN adm.activities a ON a.activity_id = e.activity_id " +
            "LEFT JOIN adm.exception_severity es ON es.exception_severity_id = e.exception_severity_id " +
            "LEFT JOIN mdm.[_entity] te ON te.entity_id = e.target_entity_id " +
            "LEFT JOIN mdm.[_attribute] ta ON ta.attribute_id = e.target_attribute_id " +
            "LEFT JOIN mdm.[_attribute_group] tg ON tg.attribute_group_id = ta.attribute_group_id " +
            "LEFT JOIN mdm.[_entity] se ON se.entity_id = e.source_entity_id " +
            "LEFT JOIN mdm.[_schema] ss ON ss.schema_id = se.schema_id " +
            "LEFT JOIN mdm.[_attribute] sa ON sa.attribute_id = e.source_attribute_id " +
            "LEFT JOIN adm.rules r ON r.rule_id = e.rule_id " +
            "LEFT JOIN adm.composition_view cv ON cv.composition_view_id = e.composition_view_id ";

        /// <summary>
        /// Starts with a space so it can be appended straight after a WHERE condition.
        /// </summary>
        private const string OrderExceptions = " ORDER BY e.exception_entry_id";

        /// <summary>
        /// Work item of the exception in an exception context
        /// </summary>
        private const string ExceptionWorkItem =
            "SELECT 1 FROM adm.workitem w WHERE w.object_id = e.exception_entry_id AND w.context_id IN (@exceptionContext1, @exceptionContext2) ";

        private const string InsertException =
            "INSERT INTO adm.exception_entry (activity_id, exception_type_id, exception_severity_id, target_entity_id, target_attribute_id, " +
            "source_entity_id, source_attribute_id, source_row_id, source_row_primary_key, rule_id, exception_message, exception_info, " +
            "composition_name, composition_column_name, additional_attributes, composition_id, composition_view_id, output_value, " +
            "date_raised, last_updated_date, last_updated_user) " +
            "VALUES (@activityId, @exceptionTypeId, @severityId, @targetEntityId, @targetAttributeId, @sourceEntityId, @sourceAttributeId, " +
            "@sourceRowId, @sourceRowPrimaryKey, @ruleId, @exceptionMessage, @exceptionInfo, @compositionName, @compositionColumnName, " +
            "@additionalAttributes, @compositionId, @compositionViewId, @outputValue, @dateRaised, @dateRaised, @user); SELECT SCOPE_IDENTITY();";

        /// <summary>
        /// Stays null until the DDL property is first read.
        /// </summary>
        private DDLService _ddlService;

        /// <summary>
        /// The metadata is loaded on first use only: most operations need just the connection string
        /// </summary>
        private DDLService DDL
        {
            get
            {
                if (_ddlService == null)
                {
                    _ddlService = new DDLService();
                }
                return _ddlService;
            }
        }

        #region IExceptionManager

        /// <summary>
        /// Records one exception
        /// </summary>
        /// <param name="request">An instance of AddExceptionRequest</param>
        /// <returns>The id of the new exception</returns>
        public AddExceptionResponse AddException(AddExceptionRequest request)
        {
            if (request == null || request.GalveVoException == null)
                throw new ArgumentNullException("request");

            // A one-item list reuses the batch insert, which also writes the new id onto the
            // request's exception.
            var ids = InsertExceptions(new List<GalveVoExceptionCore> { request.GalveVoException });
            // With SaveHistoryAsync set, this returns before the history has been written.
            SaveHistory(request.UserId ?? request.GalveVoException.User, request.SaveHistoryAsync);
            return new AddExceptionResponse { ExceptionId = ids[0] };
        }

        /// <summary>
        /// Records a batch of exceptions
        /// </summary>
        /// <param name="request">An instance of AddExceptionsRequest</param>
        public void AddExceptions(AddExceptionsRequest request)
        {
            // A null list throws, while an empty list returns with nothing stored and no history
            // saved.
            if (request == null || request.GalveVoExceptions == null)
                throw new ArgumentNullException("request");

            if (request.GalveVoExceptions.Count == 0)
                return;

            InsertExceptions(request.GalveVoExceptions);
            // When the request has no UserId, history is attributed to the user of the first
            // exception.
            SaveHistory(request.UserId ?? request.GalveVoExceptions[0].User, request.SaveHistoryAsync);
        }

        /// <summary>
        /// Stores assignee, comment and overwrite of an exception
        /// </summary>
        /// <param name="request">An instance of UpdateExceptionRequest</param>
        /// <returns>The id of the updated exception</returns>
        public UpdateExceptionResponse UpdateException(UpdateExceptionRequest request)
        {
            if (request == null || request.GalveVoException == null)
                throw new ArgumentNullException("request");

            // Every column is set from the update, so a null in the update clears the stored
            // value, for example removing the assignee.
            GalveVoExceptionUpdate update = request.GalveVoException;
            // When the request names no user, the assignee is recorded as the one who updated the
            // exception.
            string userName = request.UserId ?? update.AssignedTo;

            const string command = "UPDATE adm.exception_entry SET assigned_to = @assignedTo, comment = @comment, " +
                                   "overwrite_value = @overwriteValue, overwrite_user = @overwriteUser, overwrite_date = @overwriteDate, " +
                                   "last_updated_date = @lastUpdatedDate, last_updated_user = @lastUpdatedUser " +
                                   "WHERE exception_entry_id = @exceptionId";
            try
            {
                using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(command, conn))
                    {
                        // One timestamp serves both the overwrite date and the last update date,
                        // so the two match exactly.
                        DateTime now = DateTime.Now;
                        AddParameter(cmd, "@exceptionId", SqlDbType.BigInt, update.Id);
                        AddParameter(cmd, "@assignedTo", SqlDbType.NVarChar, update.AssignedTo);
                        AddParameter(cmd, "@comment", SqlDbType.NVarChar, update.Comment);
                        AddParameter(cmd, "@overwriteValue", SqlDbType.NVarChar, update.OverwriteValue);
                        AddParameter(cmd, "@overwriteUser", SqlDbType.NVarChar, update.OverwriteUser);
                        // The overwrite date is stamped only when an overwrite user is given.
                        // Otherwise it is cleared to NULL.
                        AddParameter(cmd, "@overwriteDate", SqlDbType.DateTime, string.IsNullOrEmpty(update.OverwriteUser) ? (object)null : now);
                        AddParameter(cmd, "@lastUpdatedDate", SqlDbType.DateTime, now);
                        AddParameter(cmd, "@lastUpdatedUser", SqlDbType.NVarChar, userName);
                        // An unknown id updates no row and raises nothing, and the response still
                        // returns that id.
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                // The failure is logged and rethrown, so no history is saved for it.
                LoggingManager.LogGalveVoSystemError(string.Format("UpdateException faild for ExceptionId = {0} and UserName = {1}", update.Id, userName), exc);
                throw;
            }

            SaveHistory(userName, request.SaveHistoryAsync);
            return new UpdateExceptionResponse { ExceptionId = update.Id };
        }

        /// <summary>
        /// Gets one exception with its display names. The id alone identifies the row; the activity travels with the request.
        /// </summary>
        /// <param name="request">An instance of GetExceptionByIdRequest</param>
        /// <returns>The exception, or a response without one when the id is unknown</returns>
        public GetExceptionByIdResponse GetExceptionById(GetExceptionByIdRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // FirstOrDefault yields null when no row has this id, which is the response without an
            // exception.
            var exceptions = ReadExceptions(SelectExceptions + "WHERE e.exception_entry_id = @exceptionId",
                cmd => AddParameter(cmd, "@exceptionId", SqlDbType.BigInt, request.ExceptionId));

            return new GetExceptionByIdResponse { GalveVoException = exceptions.FirstOrDefault() };
        }

        /// <summary>
        /// Exceptions of an activity whose work item is in the given state
        /// </summary>
        public ListExceptionsByStatusResponse ListExceptionsByStatus(ListExceptionsByStatusRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // The status is the current_state_id of the exception's work item in either exception
            // context, so exceptions without such a work item never appear here.
            string command = SelectExceptions +
                             "WHERE e.activity_id = @activityId AND EXISTS (" + ExceptionWorkItem + "AND w.current_state_id = @stateId)" +
                             OrderExceptions;

            var exceptions = ReadExceptions(command, cmd =>
            {
                AddParameter(cmd, "@activityId", SqlDbType.Int, request.ActivityId);
                AddParameter(cmd, "@stateId", SqlDbType.BigInt, request.ExceptionStatusId);
                AddExceptionContextParameters(cmd);
            });

            return new ListExceptionsByStatusResponse { GalveVoExceptions = exceptions };
        }

        /// <summary>
        /// Exceptions of a process (activity). Closed ones are those whose work item is in a state no transition leaves.
        /// </summary>
        public ListExceptionsByProcessResponse ListExceptionsByProcess(ListExceptionsByProcessRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            string command = SelectExceptions + "WHERE e.activity_id = @activityId";
            if (request.ExcludeClosed)
            {
                // An exception is dropped when it has a work item whose current state has no
                // outgoing transition in that work item's context. Exceptions with no work item
                // are kept.
                command += " AND NOT EXISTS (" + ExceptionWorkItem +
                           "AND NOT EXISTS (SELECT 1 FROM adm.state_transition t WHERE t.from_state_id = w.current_state_id AND t.context_id = w.context_id))";
            }
            command += OrderExceptions;

            var exceptions = ReadExceptions(command, cmd =>
            {
                AddParameter(cmd, "@activityId", SqlDbType.Int, request.GalveVoProcessId);
                // The context parameters are added only when the closed filter has put them into
                // the SQL.
                if (request.ExcludeClosed)
                {
                    AddExceptionContextParameters(cmd);
                }
            });

            return new ListExceptionsByProcessResponse { GalveVoExceptions = exceptions };
        }

        public ListExceptionsByTypeResponse ListExceptionsByType(ListExceptionsByTypeRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            var exceptions = ReadExceptions(SelectExceptions + "WHERE e.exception_type_id = @exceptionTypeId" + OrderExceptions,
                cmd => AddParameter(cmd, "@exceptionTypeId", SqlDbType.BigInt, request.ExceptionTypeId));

            return new ListExceptionsByTypeResponse { GalveVoExceptions = exceptions };
        }

        public ListAllExceptionsResponse ListAllExceptions()
        {
            // The full list has no filter, so the parameter callback adds nothing.
            return new ListAllExceptionsResponse { GalveVoExceptions = ReadExceptions(SelectExceptions + OrderExceptions, cmd => { }) };
        }

        /// <summary>
        /// Exceptions of type Error
        /// </summary>
        public ListAllErrorsResponse ListAllErrors()
        {
            // The Error member of ExceptionType gives the stored type number.
            var exceptions = ReadExceptions(SelectExceptions + "WHERE e.exception_type_id = @exceptionTypeId" + OrderExceptions,
                cmd => AddParameter(cmd, "@exceptionTypeId", SqlDbType.BigInt, (long)ExceptionType.Error));

            return new ListAllErrorsResponse { GalveVoExceptions = exceptions };
        }

        /// <summary>
        /// States the work items of the exception contexts go through
        /// </summary>
        public ListAllStatusesResponse ListAllStatuses()
        {
            // A state counts when it is either end of a transition in an exception context.
            // DISTINCT removes the repeats that come from a state joining several transitions.
            const string command = "SELECT DISTINCT s.state_id, s.state_name FROM adm.state s " +
                                   "INNER JOIN adm.state_transition t ON t.from_state_id = s.state_id OR t.to_state_id = s.state_id " +
                                   "WHERE t.context_id IN (@exceptionContext1, @exceptionContext2) ORDER BY s.state_id";

            var response = new ListAllStatusesResponse { GalveVoStatuses = new List<GalveVoExceptionStatus>() };
            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(command, conn))
                {
                    AddExceptionContextParameters(cmd);
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            response.GalveVoStatuses.Add(new GalveVoExceptionStatus { Id = Convert.ToInt64(rdr["state_id"]), Name = Convert.ToString(rdr["state_name"]) });
                        }
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// The exception types are the members of ExceptionType; exception_type_id holds their numbers
        /// </summary>
        public ListAllExceptionTypesResponse ListAllExceptionTypes()
        {
            return new ListAllExceptionTypesResponse
            {
                GalveVoExceptionTypes = Enum.GetValues(typeof(ExceptionType)).Cast<ExceptionType>()
                    .Select(t => new GalveVoExceptionType { Id = (long)t, Name = t.ToString() }).ToList()
            };
        }

        /// <summary>
        /// Severities from adm.exception_severity; a severity is actionable when adm.require_action says so
        /// </summary>
        public ListAllSeveritiesResponse ListAllSeverities()
        {
            const string command = "SELECT exception_severity_id, severity_name FROM adm.exception_severity ORDER BY exception_severity_id";

            var severities = new List<GalveVoExceptionSeverity>();
            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(command, conn))
                {
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            severities.Add(new GalveVoExceptionSeverity { Id = Convert.ToInt64(rdr["exception_severity_id"]), Name = Convert.ToString(rdr["severity_name"]) });
                        }
                    }
                }
            }

            // The actionable flag is looked up after the connection has closed, with one call per
            // severity.
            foreach (var severity in severities)
            {
                severity.IsActionable = ExceptionSeverityHelper.IsSeverityActionable(severity.Id);
            }
            return new ListAllSeveritiesResponse { GalveVoSeverities = severities };
        }

        /// <summary>
        /// Exception counts per process by severity and by status (state of the work item).
        /// OverwriteCounts counts the exceptions that carry an overwrite value.
        /// </summary>
        public ListExceptionsCountByProcessResponse ListExceptionsCountByProcess()
        {
            // overwrite_counts counts rows whose overwrite value is neither NULL nor empty.
            // Example: three exceptions, of which one has "x", one has "" and one has NULL, give
            // counts 3 and overwrite_counts 1. The inner joins leave out exceptions without an
            // activity or a severity row.
            const string bySeverity =
                "SELECT a.activity_name AS process_name, es.severity_name AS category_name, COUNT(*) AS counts, " +
                "SUM(CASE WHEN e.overwrite_value IS NOT NULL AND e.overwrite_value <> '' THEN 1 ELSE 0 END) AS overwrite_counts, a.activity_order " +
                "FROM adm.exception_entry e " +
                "INNER JOIN adm.activities a ON a.activity_id = e.activity_id " +
                "INNER JOIN adm.exception_severity es ON es.exception_severity_id = e.exception_severity_id " +
                "GROUP BY a.activity_name, es.severity_name, a.activity_order ORDER BY a.activity_order, a.activity_name";

            // The inner join to adm.workitem means only exceptions that have a work item in an
            // exception context are counted by status.
            const string byStatus =
                "SELECT a.activity_name AS process_name, s.state_name AS category_name, COUNT(*) AS counts, " +
                "SUM(CASE WHEN e.overwrite_value IS NOT NULL AND e.overwrite_value <> '' THEN 1 ELSE 0 END) AS overwrite_counts, a.activity_order " +
                "FROM adm.exception_entry e " +
                "INNER JOIN adm.activities a ON a.activity_id = e.activity_id " +
                "INNER JOIN adm.workitem w ON w.object_id = e.exception_entry_id AND w.context_id IN (@exceptionContext1, @exceptionContext2) " +
                "INNER JOIN adm.state s ON s.state_id = w.current_state_id " +
                "GROUP BY a.activity_name, s.state_name, a.activity_order ORDER BY a.activity_order, a.activity_name";

            var response = new ListExceptionsCountByProcessResponse();
            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                conn.Open();
                // Both queries run one after the other on the same open connection, and each
                // reader is closed before the next query starts.
                response.ExceptionsCountBySeverity = ReadCounts(bySeverity, conn);
                response.ExceptionsCountByStatus = ReadCounts(byStatus, conn);
            }
            return response;
        }

        #endregion

        /// <summary>
        /// Writes an approved value into the composition view row the exception was raised on, and records it as the exception's overwrite
        /// </summary>
        /// <param name="request">An instance of UpdateCompositionColumnRequest</param>
        public void UpdateCompositionColumn(UpdateCompositionColumnRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // The composition is found by its label. If several entities share that label, the
            // first one is used.
            Entity compositionEntity = DDL.Schemas[COMPOSITION_SCHEMA_NAME].Entities.Where(e => e.EntityLabel == request.CompositionName).FirstOrDefault();
            if (compositionEntity == null)
            {
                throw new ArgumentException(string.Format("Missing composition {0}", request.CompositionName), "request");
            }
            TALLENEX.TM.Framework.DDL.Attribute column = compositionEntity.Attributes[request.CompositionAttributeName];
            if (column == null)
            {
                throw new ArgumentException(string.Format("Missing column {0} in composition {1}", request.CompositionAttributeName, request.CompositionName), "request");
            }

            // Table and column names cannot be SQL parameters, so they are formatted in from the
            // metadata, while the value and the ids stay parameters. The two statements, the view
            // row update and the exception's overwrite record, are sent as one batch.
            string command = string.Format(
                "UPDATE {0} SET [{1}] = @value WHERE composition_view_id = @compositionViewId AND source_row_id = @sourceRowId; " +
                "UPDATE adm.exception_entry SET overwrite_value = @value, overwrite_user = @userName, overwrite_date = @now, " +
                "last_updated_date = @now, last_updated_user = @userName WHERE exception_entry_id = @exceptionId",
                compositionEntity.FullyQualifiedDatabaseObjectName, column.DatabaseObjectName);
            try
            {
                using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(command, conn))
                    {
                        AddParameter(cmd, "@value", SqlDbType.NVarChar, request.Value);
                        AddParameter(cmd, "@compositionViewId", SqlDbType.BigInt, request.CompositionViewId);
                        AddParameter(cmd, "@sourceRowId", SqlDbType.BigInt, request.SourceRowId);
                        AddParameter(cmd, "@exceptionId", SqlDbType.BigInt, request.ExceptionId);
                        // When the request has no UserName, UserId is recorded as the overwrite
                        // user instead.
                        AddParameter(cmd, "@userName", SqlDbType.NVarChar, request.UserName ?? request.UserId);
                        AddParameter(cmd, "@now", SqlDbType.DateTime, DateTime.Now);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                // The failure is logged with the exception id and rethrown to the caller.
                LoggingManager.LogGalveVoSystemError(string.Format("UpdateCompositionColumn faild for ExceptionId = {0} and UserName = {1}", request.ExceptionId, request.UserName), exc);
                throw;
            }
        }

        #region IActionable

        /// <summary>
        /// Acts on the value the transition carries: a GalveVoExceptionCore is raised, a GalveVoExceptionUpdate is stored,
        /// an UpdateCompositionColumnRequest is written into the composition view. Other transitions only move the work item.
        /// </summary>
        public ActionOnTransitionResponse ActionOnTransition(ActionOnTransitionRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            var response = new ActionOnTransitionResponse();
            // A missing ObjectId becomes 0, which later means no work item is created.
            long objectId = request.ObjectId ?? 0;

            var newException = request.Value as GalveVoExceptionCore;
            var update = request.Value as GalveVoExceptionUpdate;
            var compositionUpdate = request.Value as UpdateCompositionColumnRequest;
            // Only one branch runs, checked in this order. A value of none of these types leaves
            // the id as the request gave it.
            if (newException != null)
            {
                // The new exception's id replaces any ObjectId the request carried.
                objectId = AddException(new AddExceptionRequest { GalveVoException = newException, UserId = request.UserId, SaveHistoryAsync = request.SaveHistoryAsync }).ExceptionId;
            }
            else if (update != null)
            {
                UpdateException(new UpdateExceptionRequest { GalveVoException = update, UserId = request.UserId, SaveHistoryAsync = request.SaveHistoryAsync });
                // An ObjectId already given by the request is kept, and only a missing one is
                // taken from the update.
                if (objectId == 0) objectId = update.Id;
            }
            else if (compositionUpdate != null)
            {
                UpdateCompositionColumn(compositionUpdate);
                if (objectId == 0) objectId = compositionUpdate.ExceptionId;
            }

            response.ObjectId = objectId;
            // A transition with no recognised value and no ObjectId ends with id 0, so no work
            // item is created for it.
            response.CanCreateWorkItem = objectId != 0;
            // Succeeded is always true here, because failures surface as thrown exceptions
            // instead.
            response.Succeeded = true;
            return response;
        }

        /// <summary>
        /// Raises the exceptions a List of GalveVoExceptionCore carries; each new id comes back with the
        /// exception message and the source row key, which the state machine writes on the work item
        /// </summary>
        public ActionOnTransitionsResponse ActionOnTransitions(ActionOnTransitionsRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // A SortedList keyed by exception id. Add throws on a duplicate key, but inserted ids
            // are new, and the ObjectIds branch uses the indexer, where a repeated id simply
            // overwrites.
            var response = new ActionOnTransitionsResponse { ObjectIdAndValues = new SortedList<long, Dictionary<string, object>>() };

            var exceptions = request.Value as List<GalveVoExceptionCore>;
            if (exceptions != null && exceptions.Count > 0)
            {
                List<long> ids = InsertExceptions(exceptions);
                SaveHistory(request.UserId ?? exceptions[0].User, request.SaveHistoryAsync);
                // ids and exceptions line up by index because InsertExceptions returns the ids in
                // input order.
                for (int i = 0; i < ids.Count; i++)
                {
                    response.ObjectIdAndValues.Add(ids[i], GetWorkItemValues(exceptions[i]));
                }
            }
            else if (request.ObjectIds != null)
            {
                // Without exceptions to raise, each given id is passed back with an empty set of
                // values.
                foreach (long objectId in request.ObjectIds)
                {
                    response.ObjectIdAndValues[objectId] = new Dictionary<string, object>();
                }
            }

            response.CanCreateWorkItems = response.ObjectIdAndValues.Count > 0;
            response.Succeeded = true;
            return response;
        }

        /// <summary>
        /// The exception (GalveVoException) the work item stands for
        /// </summary>
        public GetItemObjectIdResponse GetItemObject(GetItemObjectIdRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // The activity id travels as ExceptionActivityType, but the lookup matches on the
            // exception id alone.
            var exceptionResponse = GetExceptionById(new GetExceptionByIdRequest { ExceptionId = request.Id, ExceptionActivityType = request.ActivityId });
            return new GetItemObjectIdResponse { ItemObject = exceptionResponse.GalveVoException, UserId = request.UserId };
        }

        #endregion

        /// <summary>
        /// Values the state machine copies onto the work item of a raised exception; a missing value is left out
        /// because the work item writer reads each present value with ToString()
        /// </summary>
        public static Dictionary<string, object> GetWorkItemValues(GalveVoExceptionCore exception)
        {
            var values = new Dictionary<string, object>();
            if (exception.ExceptionMessage != null)
                values.Add(ExceptionMessageKey, exception.ExceptionMessage);
            if (exception.SourceRowPrimaryKey != null)
                values.Add(IdentifierKey, exception.SourceRowPrimaryKey);
            return values;
        }

        /// <summary>
        /// Inserts the exceptions over one connection and returns their new ids in the same order
        /// </summary>
        private List<long> InsertExceptions(List<GalveVoExceptionCore> exceptions)
        {
            // The ids are collected in insert order, so ids[i] belongs to exceptions[i].
            var ids = new List<long>(exceptions.Count);
            try
            {
                using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
                {
                    conn.Open();
                    // Each exception is inserted by its own command on the shared connection, with
                    // no transaction. Rows inserted before a failure stay, and the log states how
                    // many were inserted, for example "after 2 of 5".
                    foreach (GalveVoExceptionCore exception in exceptions)
                    {
                        using (SqlCommand cmd = new SqlCommand(InsertException, conn))
                        {
                            AddParameter(cmd, "@activityId", SqlDbType.Int, exception.ActivityId);
                            AddParameter(cmd, "@exceptionTypeId", SqlDbType.BigInt, exception.ExceptionTypeId);
                            AddParameter(cmd, "@severityId", SqlDbType.BigInt, exception.SeverityId);
                            AddParameter(cmd, "@targetEntityId", SqlDbType.BigInt, exception.TargetEntityId);
                            AddParameter(cmd, "@targetAttributeId", SqlDbType.BigInt, exception.TargetAttributeId);
                            AddParameter(cmd, "@sourceEntityId", SqlDbType.BigInt, exception.SourceEntityId);
                            AddParameter(cmd, "@sourceAttributeId", SqlDbType.BigInt, exception.SourceAttributeId);
                            AddParameter(cmd, "@sourceRowId", SqlDbType.BigInt, exception.SourceRowId);
                            AddParameter(cmd, "@sourceRowPrimaryKey", SqlDbType.NVarChar, exception.SourceRowPrimaryKey);
                            AddParameter(cmd, "@ruleId", SqlDbType.Int, exception.RuleId);
                            AddParameter(cmd, "@exceptionMessage", SqlDbType.NVarChar, exception.ExceptionMessage);
                            AddParameter(cmd, "@exceptionInfo", SqlDbType.NVarChar, exception.ExceptionInfo);
                            AddParameter(cmd, "@compositionName", SqlDbType.NVarChar, exception.CompositionName);
                            AddParameter(cmd, "@compositionColumnName", SqlDbType.NVarChar, exception.CompositionColumnName);
                            AddParameter(cmd, "@additionalAttributes", SqlDbType.NVarChar, exception.AdditionalAttributes);
                            AddParameter(cmd, "@compositionId", SqlDbType.BigInt, exception.CompositionId);
                            AddParameter(cmd, "@compositionViewId", SqlDbType.BigInt, exception.CompositionViewId);
                            AddParameter(cmd, "@outputValue", SqlDbType.NVarChar, exception.OutputValue);
                            // An unset CreateDate is replaced by the current time, and the same
                            // value also becomes last_updated_date.
                            AddParameter(cmd, "@dateRaised", SqlDbType.DateTime, exception.CreateDate == default(DateTime) ? DateTime.Now : exception.CreateDate);
                            AddParameter(cmd, "@user", SqlDbType.NVarChar, exception.User);

                            // SCOPE_IDENTITY comes back as a numeric value, which is converted to
                            // long. It is also written onto the caller's object.
                            long id = Convert.ToInt64(cmd.ExecuteScalar());
                            exception.Id = id;
                            ids.Add(id);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("InsertExceptions faild after {0} of {1} exceptions", ids.Count, exceptions.Count), exc);
                throw;
            }
            return ids;
        }

        /// <summary>
        /// The caller supplies the full SQL and a callback that adds its parameters. Rows are
        /// returned in the order the query gives them.
        /// </summary>
        private static List<GalveVoException> ReadExceptions(string command, Action<SqlCommand> addParameters)
        {
            var result = new List<GalveVoException>();
            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(command, conn))
                {
                    addParameters(cmd);
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            result.Add(ReadException(rdr));
                        }
                    }
                }
            }
            return result;
        }

        private static GalveVoException ReadException(IDataRecord rdr)
        {
            // Missing ids read as 0 and missing names as null, through GetLong and GetString.
            // Comment alone is turned into an empty string when it is missing.
            var exception = new GalveVoException
            {
                Id = Convert.ToInt64(rdr["exception_entry_id"]),
                ActivityId = (int)GetLong(rdr, "activity_id"),
                Process = GetString(rdr, "activity_name"),
                ExceptionTypeId = GetLong(rdr, "exception_type_id"),
                SeverityId = GetLong(rdr, "exception_severity_id"),
                Severity = GetString(rdr, "severity_name"),
                TargetEntityId = GetLong(rdr, "target_entity_id"),
                TargetEntityName = GetString(rdr, "target_entity_name"),
                TargetAttributeId = GetLong(rdr, "target_attribute_id"),
                TargetAttributeName = GetString(rdr, "target_attribute_name"),
                TargetAttributeGroupName = GetString(rdr, "target_attribute_group_name"),
                SourceEntityId = GetLong(rdr, "source_entity_id"),
                SourceTableName = GetString(rdr, "source_table_name"),
                DataSourceName = GetString(rdr, "data_source_name"),
                SourceAttributeId = GetLong(rdr, "source_attribute_id"),
                SourceAttributeName = GetString(rdr, "source_attribute_name"),
                SourceRowId = GetLong(rdr, "source_row_id"),
                SourceRowPrimaryKey = GetString(rdr, "source_row_primary_key"),
                RuleId = (int)GetLong(rdr, "rule_id"),
                RuleName = GetString(rdr, "rule_name"),
                ExceptionMessage = GetString(rdr, "exception_message"),
                ExceptionInfo = GetString(rdr, "exception_info"),
                CompositionName = GetString(rdr, "composition_name"),
                CompositionColumnName = GetString(rdr, "composition_column_name"),
                AdditionalAttributes = GetString(rdr, "additional_attributes"),
                CompositionId = GetLong(rdr, "composition_id"),
                CompositionViewId = GetLong(rdr, "composition_view_id"),
                CompositionMasterId = GetLong(rdr, "composition_master_id"),
                OutputValue = GetString(rdr, "output_value"),
                AssignedTo = GetString(rdr, "assigned_to"),
                Comment = GetString(rdr, "comment") ?? string.Empty,
                OverwriteValue = GetString(rdr, "overwrite_value"),
                OverwriteUser = GetString(rdr, "overwrite_user"),
                User = GetString(rdr, "last_updated_user")
            };
            // Enum.GetName returns null for a type number that is not a member of ExceptionType.
            exception.ExceptionType = Enum.GetName(typeof(ExceptionType), exception.ExceptionTypeId);
            // These columns are assigned only when present, so a NULL leaves the property at its
            // default.
            if (!(rdr["master_rule_id"] is DBNull)) exception.RuleMasterId = Convert.ToInt32(rdr["master_rule_id"]);
            if (!(rdr["date_raised"] is DBNull))
            {
                exception.DateRaised = Convert.ToDateTime(rdr["date_raised"]);
                // CreateDate mirrors DateRaised on every exception that is read.
                exception.CreateDate = exception.DateRaised;
            }
            if (!(rdr["last_updated_date"] is DBNull)) exception.LastUpdatedDate = Convert.ToDateTime(rdr["last_updated_date"]);
            if (!(rdr["overwrite_date"] is DBNull)) exception.OverwriteDate = Convert.ToDateTime(rdr["overwrite_date"]);
            return exception;
        }

        /// <summary>
        /// Uses the caller's open connection and leaves it open. The two context parameters are
        /// always added, whether or not the SQL mentions them.
        /// </summary>
        private static List<ExceptionsCountByProcess> ReadCounts(string command, SqlConnection conn)
        {
            var result = new List<ExceptionsCountByProcess>();
            using (SqlCommand cmd = new SqlCommand(command, conn))
            {
                AddExceptionContextParameters(cmd);
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        result.Add(new ExceptionsCountByProcess
                        {
                            ProcessName = GetString(rdr, "process_name"),
                            CategoryName = GetString(rdr, "category_name"),
                            Counts = GetLong(rdr, "counts"),
                            OverwriteCounts = GetLong(rdr, "overwrite_counts"),
                            ActivityOrder = (int)GetLong(rdr, "activity_order")
                        });
                    }
                }
            }
            return result;
        }

        private static long GetLong(IDataRecord rdr, string column)
        {
            object value = rdr[column];
            // DBNull reads as 0, so a missing id cannot be told apart from a stored 0.
            return value is DBNull ? 0 : Convert.ToInt64(value);
        }

        private static string GetString(IDataRecord rdr, string column)
        {
            object value = rdr[column];
            // DBNull reads as null, and any other value is turned into its string form.
            return value is DBNull ? null : Convert.ToString(value);
        }

        private static void AddParameter(SqlCommand cmd, string name, SqlDbType type, object value)
        {
            // A parameter whose Value is null is not sent as SQL NULL, so null is replaced by
            // DBNull.Value.
            cmd.Parameters.Add(name, type).Value = value ?? DBNull.Value;
        }

        private static void AddExceptionContextParameters(SqlCommand cmd)
        {
            // These fill the two context names used by ExceptionWorkItem and the status queries,
            // in the order of the ExceptionContexts array.
            AddParameter(cmd, "@exceptionContext1", SqlDbType.BigInt, (long)ExceptionContexts[0]);
            AddParameter(cmd, "@exceptionContext2", SqlDbType.BigInt, (long)ExceptionContexts[1]);
        }

        /// <summary>
        /// Saves the history of adm.exception_entry, on a pool thread when asked to
        /// </summary>
        private void SaveHistory(string userId, bool saveHistoryAsync)
        {
            // With the async flag set, the caller returns at once and the history is written later
            // on a pool thread. Either way, a history failure is only logged.
            if (saveHistoryAsync)
            {
                ThreadPool.QueueUserWorkItem(state => SaveHistory(userId));
            }
            else
            {
                SaveHistory(userId);
            }
        }

        private void SaveHistory(string userId)
        {
            try
            {
                // A history log record is created with the current time and user, and
                // HistoryManager then saves the exception_entry history under that record's id.
                var schema = DDL.Schemas[SCHEMA_NAME];
                var entity = schema.Entities.Where(e => e.Name == ENTITY_TABLE).FirstOrDefault();
                long auditLogHistoryId = HistoryManager.CreateHistoryLogRecord(entity.HistoryEntity.Schema, DateTime.Now, userId);

                var hm = new HistoryManager(entity);

                hm.SaveHistory(auditLogHistoryId, true);
            }
            catch (Exception exc)
            {
                // The error is logged and swallowed, so a failed history save never undoes or
                // fails the write that came before it.
                LoggingManager.LogGalveVoSystemError(String.Format("ExceptionManagerService - SaveHistory for user: {0}", userId), exc);
            }
        }
    }
}
