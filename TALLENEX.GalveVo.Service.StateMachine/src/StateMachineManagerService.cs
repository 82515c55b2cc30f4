/*
 * Runs a work-item state machine over SQL Server tables in the adm schema. It creates and updates
 * work-item rows, and it checks that a requested transition starts from the item's current state
 * and that the user shares a role with it. It then calls a per-context actionable object to carry
 * out the transition's command and writes history. Single and batch transitions follow one
 * validation order: resolve the context, resolve the transition by id or the context default,
 * require a target state, obtain the actionable, compare states, check roles, act, then write
 * rows. Bulk operations first ask GetAllNextTransitions which guarded transitions each item
 * offers, then count or apply them. Every query opens its own connection, and no transaction spans
 * several writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Data;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Service.Security;
using TALLENEX.GalveVo.Framework.ContractModel.Security;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.TM.Framework.DDL.History;
using TALLENEX.TM.Utilities;

namespace TALLENEX.GalveVo.Service.StateMachine
{
    /// <summary>
    /// StateMachineManagerService - Concrete implementation of IStateMachine Interface
    /// 
    /// <para>Defines methods that are invoked in response to events in the State Machine</para>
	/// <para>Information required to complete a requested operation:</para>
	/// <para>Pass in the corresponding Request object which contains all required information</para>
	/// <para>Returns a corresponding Response object that will contain all required return data to the caller</para>
    /// 
    /// </summary>
    public class StateMachineManagerService : IStateMachine
    {
        /// <summary>
        /// Schema name used as the key into the DDL service's schema collection when SaveHistory
        /// locates the work-item entity.
        /// </summary>
        private const string SCHEMA_NAME = "adm";

        /// <summary>
        /// Entity name matched against the schema's entities in SaveHistory. If no entity carries
        /// this name, FirstOrDefault yields null, the history call fails inside SaveHistory's
        /// catch, and history is only logged as an error.
        /// </summary>
        private const string ENTITY_TABLE = "workitem";

        /// <summary>
        /// Source of the schema metadata that SaveHistory needs. Every constructor sets it, either
        /// to a new DDLService or to the one passed in.
        /// </summary>
        private DDLService _ddlService;

        /// <summary>
        /// Supplies the per-context actionable object that carries out a transition's command. It
        /// may stay null until GetActionableFactory first runs, which fills in a default
        /// ActionFactory.
        /// </summary>
        private IActionableFactory _actionableFactory;
        
        /// <summary>
        /// Private method to get the actionable factory, creating a default one when none was supplied
        /// </summary>
        /// <returns></returns>
        private IActionableFactory GetActionableFactory()
        {
            // Lazy default: the parameterless and DDLService-only constructors leave the factory
            // null, so the first transition call creates an ActionFactory and later calls reuse
            // it.
            if (_actionableFactory == null)
            {
                _actionableFactory = new ActionFactory();
            }
            return _actionableFactory;
        }

        /// <summary>
        /// Builds its own DDLService and leaves the factory for GetActionableFactory to create on
        /// first use.
        /// </summary>
        public StateMachineManagerService()
        {
            _ddlService = new DDLService();
        }

        /// <summary>
        /// Uses the supplied DDLService for history writes. No null check is made, so a null
        /// argument only shows up when SaveHistory runs, where the failure is caught and logged.
        /// </summary>
        public StateMachineManagerService(DDLService ddlService)
        {
            _ddlService = ddlService;
        }
        /// <summary>
        /// Chains to the parameterless constructor first so a default DDLService exists, then
        /// stores the supplied factory. Passing null here falls back to the lazy default factory.
        /// </summary>
        public StateMachineManagerService(IActionableFactory actionableFactory)
            :this()
        {
            _actionableFactory = actionableFactory;
        }

        /// <summary>
        /// Determines if an object is updatable
        /// </summary>
        /// <param name="request">An instance of IsObjectUpdateableRequest</param>
        /// <returns>An instance of IsObjectUpdateableResponse</returns>
        public IsObjectUpdateableResponse IsObjectUpdateable(IsObjectUpdateableRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            var response = new IsObjectUpdateableResponse();

            // Reads the prevent_object_update flag of the state the work item currently sits in,
            // by joining the item to its state row.
            string command = "SELECT prevent_object_update FROM adm.workitem w \r\n" +
                            "INNER JOIN adm.state s ON w.current_state_id = s.state_id\r\n" +
                            "WHERE w.workitem_id = @workItemId";
            try
            {
                using (SqlConnection conn = new SqlConnection(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(command, conn))
                    {
                        cmd.Parameters.Add("@workItemId", SqlDbType.BigInt).Value = request.WorkItemId;
                        object result = cmd.ExecuteScalar();
                        // When no work item has this id, ExecuteScalar returns null and
                        // Convert.ToBoolean(null) is false, so an unknown id reports IsUpdateable
                        // true. A NULL flag comes back as DBNull and leaves IsUpdateable at its
                        // default. Otherwise the result is the negated flag, so a flag of 1 gives
                        // false.
                        if (result != DBNull.Value)
                            response.IsUpdateable = !Convert.ToBoolean(result);
                        response.Succeeded = true;
                    }
                }
            }
            catch (Exception exc)
            {
                // Logs the work item and user, then rethrows so the caller still receives the
                // original exception.
                LoggingManager.LogGalveVoSystemError(string.Format("IsObjectUpdateable faild for WorkItemId = {0} and UserName = {1}", request.WorkItemId, request.UserId), exc);
                throw;
            }
            return response;
        }
        /// <summary>
        /// Batch creation of multiple workitems. 
        /// </summary>
        /// <param name="request">An instance of CreateTasksRequest</param>
        /// <returns>An instance of CreateTasksResponse</returns>
        /// <seealso cref="CreateTask"/>
        public CreateTasksResponse CreateTasks(CreateTasksRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // Nothing below sets fields on this response, and there is no catch, so any failure in
            // building or inserting rows reaches the caller as an exception.
            CreateTasksResponse response = new CreateTasksResponse(); 
            DataTable dtWorkitems = null;

            using (SqlConnection conn = new SqlConnection(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
            {
                conn.Open();
                // Reads one row only to learn the table's column names and types, then clears it.
                // The DataTable becomes an empty buffer with the table's exact shape for the bulk
                // copy.
                dtWorkitems = GetDataTableStructure("SELECT TOP 1 * FROM adm.workitem", conn);
                dtWorkitems.Rows.Clear();
                // Adds one row per key in ObjectIdAndValues. All rows share the request's context,
                // state, note, activity, dates and user; only the per-object dictionary varies.
                foreach (long objectId in request.ObjectIdAndValues.Keys)
                {
                    DataRow dataRow = dtWorkitems.NewRow();
                    dataRow["context_id"] = request.ContextId;
                    dataRow["object_id"] = objectId;
                    dataRow["current_state_id"] = request.CurrentStateId;
                    dataRow["note"] = request.Note;
                    dataRow["activity_id"] = request.ActivityId;
                    dataRow["date_created"] = request.DateCreated;
                    // If the object's values hold exception_message, that text replaces
                    // request.Message in the message column and also fills error_message.
                    // Otherwise message takes request.Message and error_message an empty string.
                    // For example, values {identifier: "A1"} give identifier A1, message
                    // request.Message and an empty error_message.
                    dataRow["message"] = request.ObjectIdAndValues[objectId].Keys.Contains("exception_message") ? request.ObjectIdAndValues[objectId]["exception_message"].ToString() : request.Message;
                    dataRow["last_updated_date"] = request.LastUpdatedDate;
                    // A missing identifier key writes an empty string rather than NULL.
                    // CreateTask, by contrast, stores NULL for an empty identifier.
                    dataRow["identifier"] = request.ObjectIdAndValues[objectId].Keys.Contains("identifier") ? request.ObjectIdAndValues[objectId]["identifier"].ToString() : "";
                    dataRow["error_message"] = request.ObjectIdAndValues[objectId].Keys.Contains("exception_message") ? request.ObjectIdAndValues[objectId]["exception_message"].ToString() : "";
                    dataRow["last_updated_user"] = request.UserId;
                    dtWorkitems.Rows.Add(dataRow);
                }
            }

            // The insert runs after the using block has closed the schema connection.
            // SimpleBulkInsert receives the filled table, the target table name and the key column
            // name.
            if(dtWorkitems != null)
                SimpleBulkInsert.SqlBulkInsert(dtWorkitems, "adm.workitem", "workitem_id");

            return response;
        }
        /// <summary>
        /// A private function. Returns a table structure of a query.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        private DataTable GetDataTableStructure(string query, SqlConnection connection)
        {
            DataTable dtTable = new DataTable();
            using (SqlDataAdapter sda = new SqlDataAdapter(query, connection))
            {
                // A CommandTimeout of 0 means the schema read has no time limit.
                sda.SelectCommand.CommandTimeout = 0;
                // The caller passes an open connection, so Fill uses it as is and leaves it open
                // for the caller's using block to dispose.
                sda.Fill(dtTable);
            }
            return dtTable;
        }
        /// <summary>
        /// Creates new work item
        /// </summary>
        /// <param name="request">An instance of CreateTaskRequest</param>
        /// <returns>An instance of CreateTaskResponse</returns>
        public CreateTaskResponse CreateTask(CreateTaskRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // Succeeded starts true. Failures below are rethrown rather than reported through this
            // flag.
            CreateTaskResponse response = new CreateTaskResponse { Succeeded = true };

            // The trailing select scope_identity() returns the identity generated by this insert
            // in the same scope, and ExecuteScalar picks it up as the new workitem_id.
            string insertCommand = "INSERT INTO adm.workitem" +
                        "(context_id, [object_id], current_state_id, note, activity_id, date_created, [message], last_updated_date, last_updated_user, identifier, error_message) " +
                        "VALUES(@contextId, @objectId, @currentStateId, @note, @activityId, @dateCreated, @message, @lastUpdatedDate, @lastUpdatedUser, @identifier, @error_message); select scope_identity();";

            try
            {

                using (SqlConnection connection = new SqlConnection(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand insertCommandParams = new SqlCommand(insertCommand, connection))
                    {
                        insertCommandParams.Parameters.Add("@contextId", SqlDbType.BigInt).Value = request.ContextId;
                        insertCommandParams.Parameters.Add("@objectId", SqlDbType.BigInt).Value = request.ObjectId;
                        insertCommandParams.Parameters.Add("@currentStateId", SqlDbType.BigInt).Value = request.CurrentStateId;
                        insertCommandParams.Parameters.Add("@note", SqlDbType.NVarChar).Value = request.Note;
                        insertCommandParams.Parameters.Add("@activityId", SqlDbType.Int).Value = request.ActivityId;
                        insertCommandParams.Parameters.Add("@dateCreated", SqlDbType.DateTime).Value = request.DateCreated;
                        insertCommandParams.Parameters.Add("@message", SqlDbType.NVarChar).Value = request.Message;
                        // A null or empty identifier and a null or empty error message are both
                        // stored as NULL, not as empty strings.
                        if (!string.IsNullOrEmpty(request.Identifier))
                        {
                            insertCommandParams.Parameters.Add("@identifier", SqlDbType.NVarChar).Value = request.Identifier;
                        }
                        else
                        {
                            insertCommandParams.Parameters.Add("@identifier", SqlDbType.NVarChar).Value = DBNull.Value;
                        }
                        if (!string.IsNullOrEmpty(request.ErrorMessage))
                        {
                            insertCommandParams.Parameters.Add("@error_message", SqlDbType.NVarChar).Value = request.ErrorMessage;
                        }
                        else
                        {
                            insertCommandParams.Parameters.Add("@error_message", SqlDbType.NVarChar).Value = DBNull.Value;
                        }
                        insertCommandParams.Parameters.Add("@lastUpdatedDate", SqlDbType.DateTime).Value = request.LastUpdatedDate;
                        insertCommandParams.Parameters.Add("@lastUpdatedUser", SqlDbType.NVarChar).Value = request.LastUpdatedUserName;

                        // scope_identity comes back as a decimal, hence Convert.ToInt64. If it is
                        // DBNull, WorkItemId keeps its default.
                        object result = insertCommandParams.ExecuteScalar();
                        if (result != DBNull.Value)
                            response.WorkItemId = Convert.ToInt64(result);

                        response.Succeeded = true;
                    }
                }

            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("CreateTask faild!"), exc);
                throw;
            }
            return response;
        }

        /// <summary>
        /// Updates a work item
        /// </summary>
        /// <param name="request">An instance of UpdateTaskRequest</param>
        /// <returns>An instance of UpdateTaskResponse</returns>
        public UpdateTaskResponse UpdateTask(UpdateTaskRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // set to default succeeded response value
            bool IsDone = true;

            // Moves the row to the new state and stamps the note, date and user. It sets
            // row_versioning_flag to 1 on every update and leaves context, object and activity
            // untouched.
            string updateCommand = "UPDATE adm.workitem SET " +
                                    "current_state_id = @currentStateId, note = @note, " +
                                    "last_updated_date = @lastUpdatedDate, last_updated_user = @lastUpdatedUser, row_versioning_flag = 1 " +
                                   "WHERE workitem_id = @workItemId";

            try
            {
                using (SqlConnection connection = new SqlConnection(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand updateCommandParams = new SqlCommand(updateCommand, connection))
                    {
                        updateCommandParams.Parameters.Add("@workItemId", SqlDbType.BigInt).Value = request.WorkItemId;
                        updateCommandParams.Parameters.Add("@currentStateId", SqlDbType.BigInt).Value = request.CurrentStateId;
                        updateCommandParams.Parameters.Add("@note", SqlDbType.NVarChar).Value = request.Note;
                        updateCommandParams.Parameters.Add("@lastUpdatedDate", SqlDbType.DateTime).Value = request.LastUpdatedDate;
                        updateCommandParams.Parameters.Add("@lastUpdatedUser", SqlDbType.NVarChar).Value = request.LastUpdatedUserName;

                        // The affected-row count is not read, so an id that matches no row still
                        // returns a response.
                        updateCommandParams.ExecuteNonQuery();

                    }
                }
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("UpdateTask faild."), exc);
                throw;
            }

            // IsDone is never reassigned, so a returned response always reports success and
            // failures reach the caller as exceptions.
            return new UpdateTaskResponse { Succeeded = IsDone };
        }

        /// <summary>
        /// Private method fo applying a transition
        /// </summary>
        private void ApplyTransition(
            long? workItemId, long? stateTransitionId, long contextId, int activityId, string message, long? objectId, string note,
            Object value, string identifier, string errorMessage, bool saveHistory, bool saveHistoryAsync, string userName, out long? workItemIdOut, out long objectIdOut, out bool allowedOut)
        {
            // Core of every single-item transition. The out work-item id starts as the input id,
            // so an update returns the same id; it is replaced only when a new work item is
            // created.
            workItemIdOut = workItemId;
            // objectIdOut is assigned here only when an object id was given. Every path that
            // returns normally assigns it again below, and every other path throws.
            if (objectId.HasValue) objectIdOut = objectId.Value;

            // Validation runs in a fixed order and throws before anything is written: unknown
            // context, then unknown transition, then a transition without a target state, then a
            // missing actionable.
            Context context = ContextHelper.GetContextById(contextId);
            if (context == null)
            {
                throw new ArgumentException(string.Format("Missing context of id = {0}", contextId), "contextId");
            }

            // A null stateTransitionId selects the context's default transition instead of
            // failing.
            StateTransition stateTransition = GetStateTransition(stateTransitionId, contextId);
            if (stateTransition == null)
            {
                throw new ArgumentException(string.Format("Missing state transition of id = {0}", stateTransitionId), "stateTransitionId");
            }

            if (!stateTransition.ToStateId.HasValue)
            {
                throw new NullReferenceException(string.Format("Update WorkItem. StateTransition.ToStateId is null. StateTransitionId = {0}", 
                    stateTransitionId));
            }

            // The actionable is chosen by context id, so each context can carry out the same
            // command in its own way.
            var actionable = GetActionableFactory().GetInstance(context.ContextId);

            if (actionable == null)
            {
                throw new NullReferenceException("Method ApplyTransition - issue obtaining actionService. Castle configuration problem?");
            }

            var actionOnTransitionRequest = new ActionOnTransitionRequest()
            {
                ObjectId = objectId,
                Command = stateTransition.Command,
                Value = value,
                SaveHistoryAsync = saveHistoryAsync,
                UserId = userName
            };
            
            // When creating, there is no work item, so currentStateId stays null and only a
            // transition whose FromStateId is also null passes the check below. When updating, the
            // item's current state must equal FromStateId. For example, an item in state 3 passes
            // a transition from 3 to 4, but a transition from 2 to 4 throws.
            int? currentStateId = null;
            if (workItemId.HasValue)
            {
                currentStateId = WorkItemHelper.GetWorkItem(workItemId.Value).CurrentStateId;
            }
            if (currentStateId != stateTransition.FromStateId)
            {
                throw new Exception(string.Format("State transition is not applicable for given a workitem. Transition From State Id = {0} and Workitem Current State Id = {1}", stateTransition.FromStateId, currentStateId));
            }

            var isAllowedRequest = new IsAllowedStateMachineRequest()
            {
                StateTransitionId = stateTransition.StateTransitionId,
                UserId = userName
            };
            // Role check: the user must share at least one role with the transition.
            bool allowed = this.IsAllowed(isAllowedRequest).Allowed;
            if (!allowed)
            {
                // A denied user gets allowedOut false, the input object id or 0, and the unchanged
                // work-item id. Nothing is acted on or written.
                allowedOut = false;
                objectIdOut = objectId.HasValue ? objectId.Value : 0;
                return;
            }

            // The actionable's command runs before any work-item row changes. If it throws, no row
            // is touched; if the later update or insert throws, the action has already happened.
            ActionOnTransitionResponse actionOnTransitionResponse = actionable.ActionOnTransition(actionOnTransitionRequest);
            if (allowed)
            {
                bool somethingChanged = false;
                // UPDATE WORKITEM
                if (workItemId.HasValue)
                {
                    // Only transitions that start from a state update an existing item, and they
                    // move it to ToStateId.
                    if (stateTransition.FromStateId.HasValue)
                    {
                        var updateTaskRequest = new UpdateTaskRequest
                        {
                            WorkItemId = workItemId.Value,
                            CurrentStateId = stateTransition.ToStateId.Value,
                            Note = note,
                            LastUpdatedDate = DateTime.Now,
                            LastUpdatedUserName = userName,
                            UserId = userName
                        };
                        UpdateTask(updateTaskRequest);
                        somethingChanged = true;
                    }
                }
                // CREATE NEW WORKITEM
                else
                {
                    // The actionable decides whether a new work item is created. Its ObjectId, not
                    // the caller's, becomes the new item's object id.
                    if (actionOnTransitionResponse.CanCreateWorkItem)
                    {
                        var createTaskRequest = new CreateTaskRequest
                        {
                            UserId = userName,
                            ActivityId = activityId,
                            ContextId = contextId,
                            CurrentStateId = stateTransition.ToStateId.Value,
                            DateCreated = DateTime.Now,
                            LastUpdatedDate = DateTime.Now,
                            LastUpdatedUserName = userName,
                            Message = message,
                            Note = note,
                            ObjectId = actionOnTransitionResponse.ObjectId,
                            Identifier = identifier,
                            ErrorMessage = errorMessage
                        };

                        var createTaskResponse = CreateTask(createTaskRequest);
                        workItemIdOut = createTaskResponse.WorkItemId;
                        somethingChanged = true;
                    }
                }

                // History is written only when a row changed and the caller asked for it. The bulk
                // path passes false and saves once at the end instead.
                if (somethingChanged)
                {
                    // SAVE HISTORY
                    if (saveHistory)
                    {
                        SaveHistory(userName);
                    }
                }
            }
            allowedOut = allowed;
            // On success the object id reported back is the actionable's, which may differ from
            // the one passed in.
            objectIdOut = actionOnTransitionResponse.ObjectId;
        }

        public ApplyTransitionResponse ApplyTransition(ApplyTransitionRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // A user id is required because both the role check and the last_updated_user column
            // depend on it.
            if (String.IsNullOrEmpty(request.UserId))
            {
                throw new ArgumentNullException("request", "No way to identify a user. UserName is empty.");
            }

            long? workItemId;
            long objectId;
            bool allow;
            // Delegates with saveHistory true, so a changed or created item is followed by a
            // history write.
            ApplyTransition(
                request.WorkItemId, request.StateTransitionId, request.ContextId,
                request.ActivityId, request.Message, request.ObjectId, request.Note,
                request.Value, request.Identifier, request.ErrorMessage, true, request.SaveHistoryAsync, request.UserId, out workItemId, out objectId, out allow);

            // Succeeded reflects only the role check, since validation failures throw instead of
            // returning.
            var response = new ApplyTransitionResponse { Succeeded = allow };
            response.WorkItemId = workItemId;
            response.ObjectId = objectId;
            return response;
        }

        public ApplyTransitionsResponse ApplyTransitions(ApplyTransitionsRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (String.IsNullOrEmpty(request.UserId))
            {
                throw new ArgumentNullException("request", "No way to identify a user. UserName is empty.");
            }

            // Runs the single-item validation order once for the whole batch, because all items
            // share one context and one transition.
            Context context = ContextHelper.GetContextById(request.ContextId);
            if (context == null)
            {
                throw new ArgumentException(string.Format("Missing context of id = {0}", request.ContextId), "request.ContextId");
            }

            StateTransition stateTransition = GetStateTransition(request.StateTransitionId, request.ContextId);
            if (stateTransition == null)
            {
                throw new ArgumentException(string.Format("Missing state transition of id = {0}", request.StateTransitionId), "request.StateTransitionId");
            }

            if (!stateTransition.ToStateId.HasValue)
            {
                throw new NullReferenceException(string.Format("Update WorkItem. StateTransition.ToStateId is null. StateTransitionId = {0}",
                    stateTransition.StateTransitionId));
            }

            var actionable = GetActionableFactory().GetInstance(context.ContextId);

            if (actionable == null)
            {
                throw new NullReferenceException("Method ApplyTransition - issue obtaining actionService. Castle configuration problem?");
            }

            var actionOnTransitionsRequest = new ActionOnTransitionsRequest()
            {
                ObjectIds = request.ObjectIds,
                Command = stateTransition.Command,
                Value = request.Value,
                SaveHistoryAsync = request.SaveHistoryAsync,
                UserId = request.UserId
            };

            // Checks every listed work item against FromStateId and stops at the first mismatch,
            // so the exception below names that item's state. If all items match, the last item's
            // state is compared again and passes.
            int? currentStateId = null;
            if (request.WorkItemIds != null)
            {
                foreach (var workId in request.WorkItemIds)
                {
                    currentStateId = WorkItemHelper.GetWorkItem(workId).CurrentStateId;
                    if (currentStateId != stateTransition.FromStateId) break;
                }
            }
            // With WorkItemIds null or empty, currentStateId stays null, so only a transition with
            // no FromStateId gets past this check. As a result, the update branch below is reached
            // only with a non-empty list.
            if (currentStateId != stateTransition.FromStateId)
            {
                throw new Exception(string.Format("State transition is not applicable for given a workitem. Transition From State Id = {0} and Workitem Current State Id = {1}", stateTransition.FromStateId, currentStateId));
            }

            var isAllowedRequest = new IsAllowedStateMachineRequest()
            {
                StateTransitionId = stateTransition.StateTransitionId,
                UserId = request.UserId
            };
            bool allowed = this.IsAllowed(isAllowedRequest).Allowed;
            // A denied user gets Succeeded false and no ObjectIds, before the actionable runs.
            if (!allowed)
            {
                return new ApplyTransitionsResponse
                {
                    Succeeded = false
                };
            }

            // One actionable call handles all object ids together. The ObjectIdAndValues it
            // returns decide which rows are created and which ids are reported back.
            ActionOnTransitionsResponse actionOnTransitionsResponse = actionable.ActionOnTransitions(actionOnTransitionsRequest);
            if (allowed)
            {
                bool somethingChanged = false;
                // CREATE NEW WORKITEMS
                if (request.WorkItemIds == null && actionOnTransitionsResponse.CanCreateWorkItems)
                {
                    // Creates one work item per key in the actionable's ObjectIdAndValues through
                    // the bulk-insert path, all in the transition's target state.
                    var createTasksRequest = new CreateTasksRequest
                    {
                        UserId = request.UserId,
                        ActivityId = request.ActivityId,
                        ContextId = request.ContextId,
                        CurrentStateId = stateTransition.ToStateId.Value,
                        DateCreated = DateTime.Now,
                        LastUpdatedDate = DateTime.Now,
                        LastUpdatedUserName = request.UserId,
                        Message = request.Message,
                        Note = request.Note,
                        ObjectIdAndValues = actionOnTransitionsResponse.ObjectIdAndValues
                    };
                    var createTasksResponse = CreateTasks(createTasksRequest);
                    somethingChanged = true;

                }
                // UPDATE WORKITEMS
                else if (stateTransition.FromStateId.HasValue)
                    
                {
                        // Moves each listed item to ToStateId with its own UPDATE and connection.
                        // A failure part way through leaves the earlier items already moved.
                        foreach (var workId in request.WorkItemIds)
                        {
                            var updateTaskRequest = new UpdateTaskRequest
                            {
                                WorkItemId = workId,
                                CurrentStateId = stateTransition.ToStateId.Value,
                                Note = request.Note,
                                LastUpdatedDate = DateTime.Now,
                                LastUpdatedUserName = request.UserId,
                                UserId = request.UserId
                            };
                            UpdateTask(updateTaskRequest);
                            somethingChanged = true;
                        }

                }

                // History is always saved here when something changed. The request's
                // SaveHistoryAsync only goes to the actionable.
                if (somethingChanged)
                {
                    // SAVE HISTORY
                    SaveHistory(request.UserId);
                }
            }
            // The returned ObjectIds are the keys the actionable reported, in the dictionary's
            // enumeration order.
            return new ApplyTransitionsResponse
            {
                Succeeded = allowed,
                ObjectIds = actionOnTransitionsResponse.ObjectIdAndValues.Select(i => i.Key).ToList()
            };
        }

        public GetAllRoleGuardConditionsResponse GetAllRoleGuardConditions(GetAllRoleGuardConditionsRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            GetAllRoleGuardConditionsResponse response = new GetAllRoleGuardConditionsResponse();

            // Selects the role-type guard conditions on this context's transitions whose value is
            // one of the user's role ids, matched through adm.ui_user_role. A user with no roles
            // gets an empty list.
            string command = "SELECT g.guard_condition_id, g.guard_condition_type_id, g.guard_condition_value, g.state_transition_id " +
                "FROM adm.guard_condition g INNER JOIN adm.state_transition t ON g.state_transition_id = t.state_transition_id WHERE t.context_id = @contextId " +
                "AND g.guard_condition_type_id = @guardConditionType AND g.guard_condition_value IN (" +
                "SELECT roleid FROM adm.ui_user_role WHERE username = @userId)";
            try
            {
                // The list is created before the query, so a response that is returned never
                // carries a null list.
                response.GuardConditions = new List<GuardCondition>();
                using (SqlConnection conn = new SqlConnection(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(command, conn))
                    {
                        cmd.Parameters.Add("@contextId", SqlDbType.BigInt).Value = request.ContextId;
                        cmd.Parameters.Add("@guardConditionType", SqlDbType.Int).Value = (int)GuardConditionType.Role;
                        cmd.Parameters.Add("@userId", SqlDbType.NVarChar).Value = request.UserId;
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            // Column ordinals are resolved once before the loop instead of per
                            // row.
                            int guardConditionIdIndex = rdr.GetOrdinal("guard_condition_id");
                            int guardConditionTypeIndex = rdr.GetOrdinal("guard_condition_type_id");
                            int guardConditionValueIndex = rdr.GetOrdinal("guard_condition_value");
                            int stateTransitionIdIndex = rdr.GetOrdinal("state_transition_id");

                            while (rdr.Read())
                            {
                                GuardCondition item = new GuardCondition();
                                item.GuardConditionId = rdr.GetInt64(guardConditionIdIndex);
                                item.Type = (GuardConditionType)rdr.GetInt32(guardConditionTypeIndex);
                                item.Value = rdr.GetString(guardConditionValueIndex);
                                item.StateTransitionId = rdr.GetInt64(stateTransitionIdIndex);
                                response.GuardConditions.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("GetAllRoleGuardConditions faild for ContextId = {0} and UserName = {1}", request.ContextId, request.UserId), exc);
                throw;
            }
            return response;

        }

        public GetAllWorkItemsResponse GetAllWorkItems(GetAllWorkItemsRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            GetAllWorkItemsResponse response = new GetAllWorkItemsResponse();

            // Unlike the other methods, a user with no roles gets a null response rather than an
            // empty one.
            List<Role> userRoles = GetUserRoles(request.UserId);
            if (userRoles.Count == 0)
            {
                return null;
            }

            try
            {
                // This literal is placed into the query as the guard condition type filter {0}.
                const int guardConditionTypeId = 1;
                
                // The user's role ids become the text of the IN list at {1}. An optional guard
                // condition id adds one more filter at {2}, which is otherwise left empty.
                string userRolesList = ListUtils.ToSqlStringList(
                    (from r in userRoles select r.RoleId).Cast<object>().ToList());

                string guardConditionFilter = string.Empty;
                if (request.GuardConditionId.HasValue)
                {
                    guardConditionFilter = string.Format("AND gc.guard_condition_id = {0} ", request.GuardConditionId.Value);
                }

                // The query builds a table mapping user names to full names, then the set of
                // default transitions from a real state that the user's roles may take. It returns
                // the work items whose context and current state have such a transition, excluding
                // items in the state named Overridden. Inner joins drop items whose last updater
                // has no membership record, or whose state, context or activity row is missing.
                // Exception data is joined optionally.
                string command = string.Format(
                    @"
                    DECLARE @users TABLE
                    (
                        UserName NVARCHAR(256) PRIMARY KEY NOT NULL,  
                        FullName NVARCHAR(MAX)
                    )

                    INSERT INTO @users
                        SELECT u.UserName, m.firstname + ' ' + m.lastname AS FullName FROM adm.aspnet_users u 
                            INNER JOIN adm.aspnet_membership m ON u.userid = m.userid

                    DECLARE @transitions TABLE
                    (
                        from_state_id BIGINT NOT NULL,  
                        default_next_transition NVARCHAR(256),
                        context_id INT
                    )

                    INSERT INTO @transitions 
                        SELECT DISTINCT
                            ta.from_state_id, 
                            COALESCE(ta.transition_label, 'No Default Transition') AS default_next_transition,
                            context_id
                        FROM adm.state_transition ta 
                            INNER JOIN adm.guard_condition gc ON ta.state_transition_id = gc.state_transition_id AND gc.guard_condition_type_id = {0} AND gc.guard_condition_value IN ({1})
                        WHERE ta.default_transition = 1 and from_state_id IS NOT NULL 
                        {2}
                        GROUP BY from_state_id, transition_label, context_id
	
                    SELECT w.workitem_id, w.context_id, c.context_name, w.object_id, w.current_state_id, s.state_name, w.note, w.activity_id, 
	                    a.activity_name, w.date_created, 
                        e.exception_info AS message,
                        w.last_updated_date, w.last_updated_user, 
                        u.FullName AS last_updated_user_name, 
                        1 AS default_transition, 
                        t.default_next_transition, e.exception_severity_id, es.severity_name,
                        w.identifier, w.error_message, [adm].[GetValuesFromAttributeValuePairs](e.additional_attributes) AS additional_attributes
                    FROM adm.workitem w 
                        LEFT JOIN adm.exception_entry e ON w.object_id = e.exception_entry_id 
                        LEFT JOIN adm.exception_severity es ON e.exception_severity_id = es.exception_severity_id
                        INNER JOIN @transitions t ON t.from_state_id = w.current_state_id AND w.context_id = t.context_id 
                        INNER JOIN @users u ON w.last_updated_user = u.username 
                        INNER JOIN adm.state s ON w.current_state_id = s.state_id 
                        INNER JOIN adm.context c ON w.context_id = c.context_id 
                        INNER JOIN adm.activities a ON w.activity_id = a.activity_id 
                    WHERE 
                        w.current_state_id <> (SELECT TOP 1 state_id FROM [adm].[state] WHERE [state_name] = 'Overridden')",
                        guardConditionTypeId, userRolesList, guardConditionFilter);
                List<WorkItem> wil = new List<WorkItem>();
                using (SqlConnection conn = new SqlConnection(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(command, conn))
                    {
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            // Columns are located by name. default_transition is selected but
                            // never read here.
                            int workItemIdIndex = rdr.GetOrdinal("workitem_id");
                            int contextIdIndex = rdr.GetOrdinal("context_id");
                            int objectIdIndex = rdr.GetOrdinal("object_id");
                            int currentStateIdIndex = rdr.GetOrdinal("current_state_id");
                            int noteIndex = rdr.GetOrdinal("note");
                            int activityIdIndex = rdr.GetOrdinal("activity_id");
                            int dateCreatedIndex = rdr.GetOrdinal("date_created");
                            int messageIndex = rdr.GetOrdinal("message");
                            int lastUpdatedDateIndex = rdr.GetOrdinal("last_updated_date");
                            int lastUpdatedUserIndex = rdr.GetOrdinal("last_updated_user");
                            int defaultNextTransitionIndex = rdr.GetOrdinal("default_next_transition");
                            int contextNameIndex = rdr.GetOrdinal("context_name");
                            int stateNameIndex = rdr.GetOrdinal("state_name");
                            int activityNameIndex = rdr.GetOrdinal("activity_name");
                            int lastUpdatedUserFullNameIndex = rdr.GetOrdinal("last_updated_user_name");
                            int exceptionSeverityIdIndex = rdr.GetOrdinal("exception_severity_id");
                            int exceptionSeverityNameIndex = rdr.GetOrdinal("severity_name");
                            int identifierIndex = rdr.GetOrdinal("identifier");
                            int errorMessageIndex = rdr.GetOrdinal("error_message");
                            int additionalAttributesIndex = rdr.GetOrdinal("additional_attributes");

                            while(rdr.Read())
                            {
                                // Non-nullable columns are read directly and nullable ones are
                                // guarded with IsDBNull. The message read here is the exception
                                // entry's exception_info, not the work item's own message column.
                                WorkItem item = new WorkItem
                                {
                                    WorkItemId = rdr.GetInt64(workItemIdIndex),
                                    ContextId = rdr.GetInt64(contextIdIndex),
                                    ObjectId = rdr.GetInt64(objectIdIndex),
                                    CurrentStateId = rdr.GetInt32(currentStateIdIndex)
                                };

                                if (!rdr.IsDBNull(noteIndex)) item.Note = rdr.GetString(noteIndex);
                                item.ActivityId = rdr.GetInt32(activityIdIndex);
                                item.DateCreated = rdr.GetDateTime(dateCreatedIndex);
                                if (!rdr.IsDBNull(messageIndex)) item.Message = rdr.GetString(messageIndex);
                                item.LastUpdatedDate = rdr.GetDateTime(lastUpdatedDateIndex);
                                item.LastUpdatedUserName = rdr.GetString(lastUpdatedUserIndex);
                                item.DefaultNextTransition = rdr.GetString(defaultNextTransitionIndex);
                                item.ContextName = rdr.GetString(contextNameIndex);
                                item.CurrentStateName = rdr.GetString(stateNameIndex);
                                item.ActivityName = rdr.GetString(activityNameIndex);
                                item.LastUpdatedUseFullName = rdr.GetString(lastUpdatedUserFullNameIndex);
                                if (!rdr.IsDBNull(exceptionSeverityIdIndex)) item.ExceptionSeverityId = rdr.GetInt64(exceptionSeverityIdIndex);
                                if (!rdr.IsDBNull(exceptionSeverityNameIndex)) item.ExceptionSeverityName = rdr.GetString(exceptionSeverityNameIndex);
                                if (!rdr.IsDBNull(identifierIndex)) item.Identifier = rdr.GetString(identifierIndex);
                                if (!rdr.IsDBNull(errorMessageIndex)) item.ErrorMessage = rdr.GetString(errorMessageIndex);
                                if (!rdr.IsDBNull(additionalAttributesIndex)) item.AdditionalAttributesValues = rdr.GetString(additionalAttributesIndex);
                                wil.Add(item);
                            }
                        }
                    }
                }
                response.WorkItems = wil;
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("GetAllWorkItems faild for GuardConditionId = {0} and UserName = {1}", request.GuardConditionId, request.UserId), exc);
                throw;
            }
            return response;
        }

        public GetAllNextTransitionsResponse GetAllNextTransitions(GetAllNextTransitionsRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            GetAllNextTransitionsResponse response = new GetAllNextTransitionsResponse();
            response.StateTransitions = new List<StateTransition>();
            try
            {
                // Candidate transitions come from StateTransitionHelper, filtered by role, work
                // item, the bulk-operation flag and operation type. Each one is then checked
                // against all of its guard conditions.
                List<StateTransition> stateTransitions =
                    StateTransitionHelper.GetStateTransitons(GuardConditionType.Role, request.UserId, request.WorkItemId,
                        false, request.BulkOperationNotNull, request.OperationType);

                bool allow = false;
                foreach (StateTransition stateTransition in stateTransitions)
                {
                    List<GuardCondition> guardConditions = GuardConditionHelper.GetGuardConditions(stateTransition.StateTransitionId);
                    // allow resets to true for each transition, so a transition with no guard
                    // conditions is kept. The first failing condition stops the inner loop and
                    // drops that transition. For example, conditions that pass, fail, then pass
                    // leave allow false after the second one.
                    allow = true;
                    foreach (GuardCondition guardCondition in guardConditions)
                    {
                        // Each guard condition type maps to a checker from GuardConditionFactory,
                        // which evaluates it against the work item and the user.
                        var condition = GuardConditionFactory.GuardCondtionInstance(guardCondition.Type);

                        allow = condition.CheckCondition(request.WorkItemId, request.UserId);
                        if (!allow) break;
                    }

                    if (allow) response.StateTransitions.Add(stateTransition);
                }
                response.Succeeded = true;
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("GetAllNextTransitions faild for WorkItemId = {0} and UserId = {1}", request.WorkItemId, request.UserId), exc);
                throw;
            }
            return response;
        }      
        
        public GetAllAvailableBulkOperationsResponse GetAllAvailableBulkOperations(GetAllAvailableBulkOperationsRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            GetAllAvailableBulkOperationsResponse response = new GetAllAvailableBulkOperationsResponse();
            // WorkItem bulk operation Ids...
            List<WorkitemBulkOpeationLink> workitemBulkOpeationLinks = new List<WorkitemBulkOpeationLink>();

            try
            {
                // Requests each item's permitted transitions with BulkOperationNotNull set, and
                // keeps only those tied to a bulk operation.
                foreach (var workitemId in request.WorkitemIds)
                {
                    // ... for current user
                    GetAllNextTransitionsRequest getAllNextTransitionsRequest = new GetAllNextTransitionsRequest
                    {
                        WorkItemId = workitemId,
                        UserId = request.UserId,
                        BulkOperationNotNull = true
                    };
                    GetAllNextTransitionsResponse getAllNextTransitionsResponse = GetAllNextTransitions(getAllNextTransitionsRequest);

                    foreach (var transition in getAllNextTransitionsResponse.StateTransitions)
                    {
                        if (transition.BulkOperationId.HasValue)
                        {
                            // Records each work item and bulk operation pair once. An item
                            // offering the same operation through two transitions, or listed twice
                            // in the request, therefore counts once.
                            if (workitemBulkOpeationLinks.Count(i => i.WorkitemId == workitemId && i.BulkOperationType == transition.BulkOperationId.Value) == 0)
                            {
                                workitemBulkOpeationLinks.Add(new WorkitemBulkOpeationLink
                                {
                                    WorkitemId = workitemId,
                                    BulkOperationType = transition.BulkOperationId.Value
                                });
                            }
                        }
                    }
                }
                
                // Final original list of available bulk operations
                var availableBulkOpeations = (from a in workitemBulkOpeationLinks select a.BulkOperationType).Distinct();

                // Lets reduce the list by counts for each bulk operation in our return dictionary
                response.Operations = new Dictionary<BulkOperation, int>();
                // Counts how many distinct items offer each operation. For example, if items 10
                // and 11 offer operation 2 and item 10 also offers operation 5, the result is {2:
                // 2, 5: 1}.
                foreach (int availableBulkOpeation in availableBulkOpeations)
                {
                    int counter = workitemBulkOpeationLinks.Count(wol => wol.BulkOperationType == availableBulkOpeation);
                    // Each operation id is resolved to its BulkOperation object, which becomes the
                    // dictionary key.
                    BulkOperation bo = BulkOperationHelper.GetBulkOperationById(availableBulkOpeation);
                    response.Operations.Add(bo, counter);
                }

                response.Succeeded = true;
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("GetAllAvailableBulkOperations faild. UserId = {0}", request.UserId), exc);
                throw;
            }
            return response;
        }

        public ApplyBulkTransitionCountsResponse ApplyBulkTransitionCounts(ApplyBulkTransitionCountsRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            ApplyBulkTransitionCountsResponse response = new ApplyBulkTransitionCountsResponse();
            // Work items to process
            List<WorkitemBulkOpeationLink> workitemBulkOpeationLinks = new List<WorkitemBulkOpeationLink>();

            try
            {
                // Uses the same per-item permission query as ApplyBulkTransition, narrowed to the
                // requested operation type.
                foreach (var workitemId in request.WorkitemIds)
                {
                    // Verify that an operation is allowed
                    GetAllNextTransitionsRequest getAllNextTransitionsRequest = new GetAllNextTransitionsRequest
                    {
                        WorkItemId = workitemId,
                        UserId = request.UserId,
                        OperationType = request.Operation
                    };
                    GetAllNextTransitionsResponse getAllNextTransitionsResponse = GetAllNextTransitions(getAllNextTransitionsRequest);

                    // collect work item, activity and context of each allowed transition
                    foreach (var transition in getAllNextTransitionsResponse.StateTransitions)
                    {
                        if (transition.BulkOperationId.HasValue)
                        {
                            if (workitemBulkOpeationLinks.Count(i => i.WorkitemId == workitemId && i.BulkOperationType == transition.BulkOperationId.Value) == 0)
                            {
                                // The work item is loaded to learn its activity and context. The
                                // link records those values rather than the bulk operation id.
                                var workItem = WorkItemHelper.GetWorkItem(workitemId);
                                workitemBulkOpeationLinks.Add(new WorkitemBulkOpeationLink { WorkitemId = workitemId, ActivityId = workItem.ActivityId, ContextId = workItem.ContextId });
                            }
                        }
                    }
                }

                // Counts links per activity. For example, links for items in activities 4, 4 and 7
                // give {activity 4: 2, activity 7: 1}.
                var availableActivities = (from a in workitemBulkOpeationLinks select a.ActivityId).Distinct();

                // count the work items for each activity
                response.ActivityCounts = new Dictionary<Activity, int>();
                foreach (var activityId in availableActivities)
                {
                    int counter = workitemBulkOpeationLinks.Count(wol => wol.ActivityId == activityId);
                    // Each activity id is resolved to its Activity object, which becomes the
                    // dictionary key.
                    var activity = ActivityHelper.GetActivityById(activityId);
                    response.ActivityCounts.Add(activity, counter);
                }

                response.Succeeded = true;
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("GetAllAvailableBulkOperations faild. UserId = {0}", request.UserId), exc);
                throw;
            }

            return response;
        }

        public ApplyBulkTransitionResponse ApplyBulkTransition(ApplyBulkTransitionRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            ApplyBulkTransitionResponse response = new ApplyBulkTransitionResponse();

            try
            {
                // Set once any item is transitioned, so the single history write after the loop is
                // skipped when nothing moved.
                bool somethingChanged = false;
                // Owned Workitems
                foreach (long workitemId in request.WorkitemIds)
                {
                    // Verify that an operation is allowed
                    GetAllNextTransitionsRequest getAllNextTransitionsRequest = new GetAllNextTransitionsRequest
                    {
                        WorkItemId = workitemId,
                        UserId = request.UserId,
                        OperationType = request.Operation
                    };
                    // Only transitions the user may take for the requested operation come back.
                    // Items with none are skipped silently.
                    GetAllNextTransitionsResponse getAllNextTransitionsResponse = GetAllNextTransitions(getAllNextTransitionsRequest);
                    if (getAllNextTransitionsResponse != null
                        && getAllNextTransitionsResponse.StateTransitions != null
                        && getAllNextTransitionsResponse.StateTransitions.Count > 0)
                    {
                        // When several transitions qualify, the first one returned is applied.
                        StateTransition stateTransition = getAllNextTransitionsResponse.StateTransitions.FirstOrDefault();
                        if (stateTransition != null)
                        {
                            var workItem = WorkItemHelper.GetWorkItem(workitemId);
                            object value = null;
                            // The command decides what value the actionable receives. Approving an
                            // exception sends a composition update built from the exception
                            // object, and dismissing sends an exception update with the user and
                            // note. Approving or rejecting an override sends the override's
                            // exception id, and any other command passes null.
                            switch (stateTransition.Command)
                            {
                                case "exception_approve":
                                    if (workItem != null)
                                    {
                                        var actionable = GetActionableFactory().GetInstance(workItem.ContextId);
                                        // The actionable for the item's context loads the object
                                        // behind the work item. The approve value copies its
                                        // composition, target attribute, view, source row and
                                        // overwrite value.
                                        var itemObjectResponse = actionable.GetItemObject(new GetItemObjectIdRequest { Id = workItem.ObjectId, ActivityId = workItem.ActivityId, UserId = request.UserId });
                                        var exception = itemObjectResponse.ItemObject as GalveVoException;
                                        value = new UpdateCompositionColumnRequest
                                        {
                                            ExceptionId = workItem.ObjectId,
                                            CompositionName = exception.CompositionName,
                                            CompositionAttributeName = exception.TargetAttributeName,
                                            CompositionViewId = exception.CompositionViewId,
                                            SourceRowId = exception.SourceRowId,
                                            UserId = request.UserId,
                                            UserName = request.UserId,
                                            Value = exception.OverwriteValue
                                        };
                                    }

                                    break;

                                case "exception_dismiss":
                                    value = new GalveVoExceptionUpdate
                                    {
                                        Id = workItem.ObjectId,
                                        ActivityId = workItem.ActivityId,
                                        AssignedTo = request.UserId,
                                        Comment = request.Note
                                    };
                                    break;

                                case "override_approve":
                                case "override_reject":
                                    long overrideId = OverrideHelper.GetOverrideExceptionId(workItem.ObjectId);
                                    value = overrideId;
                                    break;
                            }
                            // Do the actual transition
                            long? tempWorkItemId;
                            long tempObjectId; bool tempAllow;
                            // Applies the transition through the shared core with saveHistory
                            // false and no identifier or error message, using the item's own
                            // activity, message and object id. The out results are not used here.
                            ApplyTransition(workitemId, stateTransition.StateTransitionId, stateTransition.ContextId, workItem.ActivityId, workItem.Message, workItem.ObjectId,
                                request.Note, value, null, null, false, false, request.UserId, out tempWorkItemId, out tempObjectId, out tempAllow);
                            somethingChanged = true;
                        }
                    }
                }

                // One history write covers every item moved in this call. An exception from any
                // item stops the loop after the earlier items have already been moved.
                if (somethingChanged)
                {
                    // SAVE HISTORY
                    SaveHistory(request.UserId);
                }
                response.Succeeded = true;
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("ApplyBulkTransition faild. UserId = {0}", request.UserId), exc);
                throw;
            }
            return response;
        }

        public IsAllowedStateMachineResponse IsAllowed(IsAllowedStateMachineRequest request)
        {
            var response = new IsAllowedStateMachineResponse();
            var securityService = new SecurityService();
            // Fetches the user's roles through a new SecurityService and the roles attached to the
            // transition. The transition is allowed when RolesHelper finds the two sets intersect.
            var userRoles = securityService.GetAllUserRoles(new GetAllUserRolesRequest { UserId = request.UserId }).Roles;
            var allowedRoles = StateTransitionHelper.GetStateTransitionRoles(request.StateTransitionId);
            response.Allowed = RolesHelper.HasIntersection(userRoles, allowedRoles);
            return response;
        }

        /// <summary>
        /// Returns WorkItem object for given object id
        /// </summary>
        /// <param name="request">GetWorkItemByObjectIdRequest</param>
        /// <returns>GetWorkItemResponse</returns>
        public GetWorkItemByObjectIdResponse GetWorkItemByObjectId(GetWorkItemByObjectIdRequest request)
        {
            // A zero object id is rejected with the same ArgumentNullException as a null request.
            if (request == null || request.Objectid == 0) throw new ArgumentNullException("request");
            
            GetWorkItemByObjectIdResponse response = new GetWorkItemByObjectIdResponse();

            string command = "SELECT workitem_id from adm.workitem where object_id=@objectId AND context_id=@contextId";
                            
            using (SqlConnection conn = new SqlConnection(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(command, conn))
                {
                    cmd.Parameters.Add("@objectId", SqlDbType.BigInt).Value = request.Objectid;
                    // The context enum is cast to int and sent as the context id.
                    cmd.Parameters.Add("@contextId", SqlDbType.BigInt).Value = (int)request.Context;
                   
                    var result = cmd.ExecuteScalar();

                    // No matching row leaves WorkItemId at its default. With several matches,
                    // ExecuteScalar returns the first row's id.
                    if (result == null || result == DBNull.Value)
                    {
                        return response;
                    }

                    response.WorkItemId = Convert.ToInt64(result);
                    return response;
                }
            }
        }
        /// <summary>
        /// Gets states of contexts with workflows 
        /// <remarks>When using "ExcludeTeminalStates" flag some impacted states (transitions) could be excluded</remarks>
        /// </summary>
        /// <param name="request">GetStatesForContextsRequest object</param>
        /// <returns>An instance of GetStatesForContextsResponse</returns>
        public GetStatesForContextsResponse GetStatesForContexts(GetStatesForContextsRequest request)
        {
            string strContextTypesList;

            // A null request or an empty ContextTypes list means no context filter, so states from
            // every context are returned.
            if (request == null || request.ContextTypes == null || request.ContextTypes.Count <= 0)
            {
                strContextTypesList = string.Empty;
            }
            else
            {
                strContextTypesList = CommonHelper.GetListOfIds(request.ContextTypes.Select(ct => (int)ct).ToList());
            }

            // Combines the states that transitions leave from with the states they lead to,
            // omitting the state named Overridden; UNION also removes duplicates across the two
            // halves. The context filter {0} goes into both halves. ExcludeTeminalStates adds the
            // join {1} and condition {2} only to the target-state half, which drops target states
            // with no outgoing transition.
            string selectCommand = string.Format(@"
                                select distinct s.* from adm.state_transition t 
                                join adm.state s on t.from_state_id = s.state_id
                                where s.state_name<>'Overridden' 
                                {0}
                                union 
                                select distinct s.* from adm.state_transition t 
                                join adm.state s on t.to_state_id = s.state_id
                                {1}
                                where s.state_name<>'Overridden' 
                                {0}
                                {2}",
                string.IsNullOrEmpty(strContextTypesList) ? "" : " and t.context_id in (" + strContextTypesList + ")",
                request.ExcludeTeminalStates ? " left outer join adm.state_transition t1 on t.to_state_id = t1.from_state_id " : "",
                request.ExcludeTeminalStates ? "and t1.state_transition_id is not null": "");

            GetStatesForContextsResponse response = new GetStatesForContextsResponse();
            response.States = new List<State>();

            using (SimpleDataAccess simpleDataAccess = new SimpleDataAccess(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
            {
                using (SqlCommand cmd = new SqlCommand(selectCommand, simpleDataAccess.Connection))
                {
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            State state = new State();
                            // Reads s.* by position, so it depends on the state table's first
                            // three columns being id, name and prevent-update flag, in that order.
                            state.StateId = rdr.GetInt32(0);
                            state.StateName = rdr.GetString(1);
                            state.PreventObjectUpdate = rdr.GetBoolean(2);
                            response.States.Add(state);
                        }
                    }
                }
            }
            return response;
        }

        public GetDefaultNextTransitionResponse GetDefaultNextTransition(GetDefaultNextTransitionRequest request)
        {

            if (request == null)
                throw new ArgumentNullException("request");

            GetDefaultNextTransitionResponse response = new GetDefaultNextTransitionResponse();
            try
            {
                // Delegates to StateTransitionHelper with both the context and the work item.
                // UserId appears only in the log message.
                response.StateTransition = StateTransitionHelper.GetDefaultStateTransition(request.ContextId, request.WorkItemId);
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("GetDefaultNextTransition faild for WorkItemId = {0} and ContextId = {1} and UserId = {2}", request.WorkItemId, request.ContextId, request.UserId), exc);
                throw;
            }

            return response;
        }

        private List<Role> GetUserRoles(string userId)
        {
            GetAllUserRolesRequest getAllUserRolesRequest = new GetAllUserRolesRequest 
                { UserId = userId };
                
            // Creates a new SecurityService per call and returns its role list as is.
            // GetAllWorkItems reads Count on that list directly.
            var getAllUserRolesResponse = new SecurityService().GetAllUserRoles(getAllUserRolesRequest);
                
            return getAllUserRolesResponse.Roles;
        }

        private static StateTransition GetStateTransition(long? stateTransitionId, long contextId)
        {
            StateTransition stateTransition = null;
            // An explicit id wins; without one, the context's default transition is used. Either
            // lookup may yield null, which callers turn into an ArgumentException.
            if (stateTransitionId.HasValue)
            {
                stateTransition = StateTransitionHelper.GetStateTransitionById(stateTransitionId.Value);
            }
            else
            {
                stateTransition = StateTransitionHelper.GetDefaultStateTransition(contextId);
            }
            return stateTransition;
        }

        private void SaveHistory(string userId)
        {
            // Passes the instance's DDLService to the static overload, which does the work.
            SaveHistory(userId, _ddlService);
        }

        private static void SaveHistory(string userId, DDLService ddlService)
        {
            try
            {
                // Locates the work-item entity in the adm schema and creates one audit log record
                // stamped with the current time and user. It then saves the entity's history under
                // that record's id.
                var schema = ddlService.Schemas[SCHEMA_NAME];
                var entity = schema.Entities.Where(e => e.Name == ENTITY_TABLE).FirstOrDefault();
                long auditLogHistoryId = HistoryManager.CreateHistoryLogRecord(entity.HistoryEntity.Schema, DateTime.Now, userId);

                var hm = new HistoryManager(entity);

                hm.SaveHistory(auditLogHistoryId, true);
            }
            catch (Exception exc)
            {
                // Failures are logged and swallowed, so a transition that has already written its
                // rows still completes when history cannot be saved.
                LoggingManager.LogGalveVoSystemError(String.Format("StateMachineManagerService - SaveHistory for user: {0}", userId), exc);
            }
        }
    }
}
