/*
 * Reads state-machine transition definitions from adm.state_transition, either alone or joined
 * with adm.workitem, adm.guard_condition and the role tables. Each call opens its own SQL Server
 * connection from DDLService.GetDefaultConnectionString() and disposes it before returning. The
 * single-transition lookups differ only in their SQL text and parameters: each builds a fresh
 * parameter list and hands it to GetStateTransitionByParameters, which maps the first row to a
 * StateTransition or returns null when nothing matches. The list lookups map every row themselves.
 * Every query that takes a work item id joins on its current_state_id and context_id, so it only
 * finds transitions leaving the state the work item is in now; no state is shared between calls.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ContractModel.Security;

namespace TALLENEX.GalveVo.Service.StateMachine
{
    /// <summary>
    /// state transition helper
    /// </summary>
    public static class StateTransitionHelper
    {

        /// <summary>
        /// Gets ids of terminal states (states no transition leads out of)
        /// </summary>
        /// <returns></returns>
        public static List<long> GetTerminalStateTransitions()
        {
            List<long> _result = new List<long>();

            // A state is terminal when it is the target of some transition but the source of none.
            // Example: with rows A->B and B->C, the targets are {B, C} and the sources are {A, B},
            // so only C is returned. The IS NOT NULL filter in the subquery matters: rows with a
            // null from_state_id would put a NULL inside the NOT IN list, and that makes the
            // comparison unknown for every row, so the query would return nothing.
            string _cmdText = "SELECT DISTINCT to_state_id FROM adm.state_transition WHERE to_state_id NOT IN " +
                              "(SELECT DISTINCT from_state_id FROM adm.state_transition WHERE from_state_id IS NOT NULL)";
            using (SqlConnection _cn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                _cn.Open();

                using (SqlCommand _cmd = new SqlCommand(_cmdText, _cn))
                {
                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        while (_reader.Read())
                        {
                            // to_state_id is read as a 32-bit int and widened to long for the
                            // list; GetInt32 does no conversion, so the column must be of int
                            // type. DISTINCT keeps duplicates out, and an empty table yields an
                            // empty list.
                            _result.Add(_reader.GetInt32(0)); // ToStateId
                        }
                    }
                }
            }
            return _result;
        }
        /// <summary>
        /// Gets StateTransition by specific primary key
        /// </summary>
        /// <param name="stateTransitionId">primary key</param>
        /// <returns>StateTransition</returns>
        public static StateTransition GetStateTransitionById(long stateTransitionId)
        {
            // Lookup by primary key, so at most one row; null is returned when the id does not
            // exist.
            const string _sql =
            "SELECT state_transition_id, transition_name, transition_label, context_id, " +
            "from_state_id, to_state_id, default_transition, transition_command, bulk_operation_id " +
            "FROM adm.state_transition WHERE state_transition_id = @stateTransitionId";

            return GetStateTransitionByParameters(_sql,
                                                  new List<SqlParameter>() 
                                                  {
                                                      new SqlParameter("@stateTransitionId", System.Data.SqlDbType.BigInt) {Value = stateTransitionId}
                                                  });
        }

        /// <summary>
        /// Gets StateTransition by specific work item parameters
        /// </summary>
        /// <param name="contextId">context id</param>
        /// <returns>StateTransition</returns>
        public static StateTransition GetDefaultStateTransition(long contextId)
        {
            // Selects the context's transition that is flagged as default and has no source state,
            // so it does not depend on any work item's current state. If several rows qualify,
            // only the first row the server returns is used, and without ORDER BY that choice is
            // not fixed.
            const string _sql = "SELECT state_transition_id, transition_name, transition_label, context_id, from_state_id, to_state_id, default_transition, transition_command, bulk_operation_id " +
                                "FROM adm.state_transition WHERE context_id = @contextId AND default_transition = 1 AND from_state_id IS NULL";

            return GetStateTransitionByParameters(_sql,
                                                  new List<SqlParameter>() 
                                                  {
                                                      new SqlParameter("@contextId", System.Data.SqlDbType.BigInt) {Value = contextId} 
                                                  });
        }

        /// <summary>
        /// Gets StateTransition by specific work item parameters
        /// </summary>
        /// <param name="contextId">context id</param>
        /// <param name="workItemId">work item id</param>
        /// <returns>StateTransition</returns>
        public static StateTransition GetDefaultStateTransition(long contextId, long workItemId)
        {
            // Finds the default transition leaving the state the given work item currently sits
            // in. The join also requires the work item's own context to equal the transition's, so
            // passing a contextId that differs from the work item's context gives null.
            const string _sql = "SELECT t.state_transition_id, t.transition_name, t.transition_label, t.context_id, t.from_state_id, t.to_state_id, t.default_transition, t.transition_command, t.bulk_operation_id " +
                                "FROM adm.state_transition t " +
                                "INNER JOIN adm.workitem w on w.current_state_id = t.from_state_id and w.context_id = t.context_id " +
                                "WHERE t.context_id = @contextId AND t.default_transition = 1 AND w.workitem_id = @workItemId";


            return GetStateTransitionByParameters(_sql,
                                                  new List<SqlParameter>() 
                                                  {
                                                      new SqlParameter("@contextId", System.Data.SqlDbType.BigInt) {Value = contextId},
                                                      new SqlParameter("@workItemId", System.Data.SqlDbType.BigInt) {Value = workItemId}
                                                  });
        }

        /// <summary>
        /// Gets exception StateTransition by specific work item parameters where exception pushed into overridden state
        /// </summary>
        /// <param name="workItemId">work item id</param>
        /// <returns>StateTransition</returns>
        public static StateTransition GetStateTransitionLeadingToExceptionOverrriden(long workItemId)
        {
            // Matches only transitions whose transition_command is the literal
            // 'exception_overriden' and that leave the work item's current state, and only for
            // work items whose activity is ActivityType.Composition. Returns null when the work
            // item is in another state or another activity.
            const string _sql = "SELECT t.state_transition_id, t.transition_name, t.transition_label, t.context_id, t.from_state_id, " +
                                "t.to_state_id, t.default_transition, t.transition_command, t.bulk_operation_id FROM adm.state_transition t " +
                                "INNER JOIN adm.workitem w ON w.current_state_id = t.from_state_id AND w.context_id = t.context_id " +
                                "WHERE t.transition_command = 'exception_overriden' " +
                                "AND w.activity_id = @activityId " +
                                "AND workitem_id = @workItemId";


            // The activity id is fixed here rather than passed in; it is cast to int and sent in a
            // BigInt parameter.
            return GetStateTransitionByParameters(_sql,
                                                  new List<SqlParameter>() 
                                                  {
                                                      new SqlParameter("@activityId", System.Data.SqlDbType.BigInt) {Value = (int)ActivityType.Composition},
                                                      new SqlParameter("@workItemId", System.Data.SqlDbType.BigInt) {Value = workItemId}
                                                  });
        }
        /// <summary>
        /// Gets state transition by its command
        /// </summary>
        /// <param name="workItemId">work item id</param>
        /// <param name="activityId">activity id</param>
        /// <param name="context">record context</param>
        /// <param name="transitionCommand">transition command</param>
        /// <returns>StateTransition</returns>
        public static StateTransition GetStateTransition(long workItemId, long activityId, ContextType context, string transitionCommand)
        {
            // Matches by command name plus the work item's activity and context, starting from the
            // work item's current state. Example: for a work item in state 5, command 'approve'
            // finds the row with from_state_id 5 and transition_command 'approve' in the same
            // context, or null if that state has no such command.
            const string _sql = "SELECT t.state_transition_id, t.transition_name, t.transition_label, t.context_id, t.from_state_id, " +
                                "t.to_state_id, t.default_transition, t.transition_command, t.bulk_operation_id FROM adm.state_transition t " +
                                "INNER JOIN adm.workitem w ON w.current_state_id = t.from_state_id AND w.context_id = t.context_id " +
                                "WHERE t.transition_command = @transitionCmd AND activity_id = @activityId AND w.context_id = @contextId AND w.workitem_id = @workItemId";


            // The ContextType enum is sent as its numeric value. transitionCommand is sent as
            // NVarChar with no size set, so the provider takes the size from the value.
            return GetStateTransitionByParameters(_sql,
                                                  new List<SqlParameter>() 
                                                  {
                                                      new SqlParameter("@activityId", System.Data.SqlDbType.BigInt) {Value = activityId},
                                                      new SqlParameter("@workItemId", System.Data.SqlDbType.BigInt) {Value = workItemId},
                                                      new SqlParameter("@contextId", System.Data.SqlDbType.BigInt) {Value = (long)context},
                                                      new SqlParameter("@transitionCmd", System.Data.SqlDbType.NVarChar) {Value = transitionCommand}
                                                  });
        }

        /// <summary>
        /// Gets StateTransition by specific parameters
        /// </summary>
        /// <param name="sql">sql cmd</param>
        /// <param name="sqlParameters">sql params</param>
        /// <returns>StateTransition</returns>
        private static StateTransition GetStateTransitionByParameters(string sql, List<SqlParameter> sqlParameters)
        {
            // Stays null unless a row is read, which is how every single-transition lookup in this
            // class signals that nothing matched.
            StateTransition _item = null;
            using (SqlConnection _cn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                _cn.Open();
                using (SqlCommand _cmd = new SqlCommand(sql, _cn))
                {
                    // A SqlParameter can belong to only one SqlParameterCollection at a time,
                    // which is why every caller builds a new list per call instead of reusing
                    // parameter objects.
                    sqlParameters.ForEach(p => _cmd.Parameters.Add(p));

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        // Ordinals are resolved once from the result schema before Read, so this
                        // also works for an empty result. Every query passed in must therefore
                        // return all nine columns under these names, otherwise GetOrdinal throws
                        // IndexOutOfRangeException.
                        int _ordinalStateTransitionId = _reader.GetOrdinal("state_transition_id");
                        int _ordinalTransitionName = _reader.GetOrdinal("transition_name");
                        int _ordinalTransitionLabel = _reader.GetOrdinal("transition_label");
                        int _ordinalContextId = _reader.GetOrdinal("context_id");
                        int _ordinalFromStateId = _reader.GetOrdinal("from_state_id");
                        int _ordinalToStateId = _reader.GetOrdinal("to_state_id");
                        int _ordinalDefaultTransition = _reader.GetOrdinal("default_transition");
                        int _ordinalTransitionCommand = _reader.GetOrdinal("transition_command");
                        int _ordinalBulkOperationId = _reader.GetOrdinal("bulk_operation_id");


                        // An if rather than a while: only the first row is mapped and any further
                        // rows are ignored.
                        if (_reader.Read())
                        {
                            _item = new StateTransition();
                            // state_transition_id and context_id are read as 64-bit values, while
                            // the state ids and bulk_operation_id are read as 32-bit ones. The
                            // typed getters do not convert, so each column's SQL type must match
                            // its getter.
                            _item.StateTransitionId = _reader.GetInt64(_ordinalStateTransitionId);
                            _item.TransitionName = _reader.GetString(_ordinalTransitionName);
                            _item.TransitionLabel = _reader.GetString(_ordinalTransitionLabel);
                            _item.ContextId = _reader.GetInt64(_ordinalContextId);

                            // Nullable columns are checked with IsDBNull first because the typed
                            // getters throw on NULL; when a column is NULL, the property is left
                            // unset.
                            if (!_reader.IsDBNull(_ordinalFromStateId))
                            {
                                _item.FromStateId = _reader.GetInt32(_ordinalFromStateId);
                            }
                            if (!_reader.IsDBNull(_ordinalToStateId))
                            {
                                _item.ToStateId = _reader.GetInt32(_ordinalToStateId);
                            }

                            // default_transition, transition_name and transition_label are read
                            // without a NULL check, so they must hold non-null values or the read
                            // throws.
                            _item.DefaultTransition = _reader.GetBoolean(_ordinalDefaultTransition);

                            if (!_reader.IsDBNull(_ordinalTransitionCommand))
                            {
                                _item.Command = _reader.GetString(_ordinalTransitionCommand);
                            }

                            if (!_reader.IsDBNull(_ordinalBulkOperationId))
                            {
                                _item.BulkOperationId = _reader.GetInt32(_ordinalBulkOperationId);
                            }
                        }
                    }
                }
            }

            return _item;
        }

        /// <summary>
        /// Gets state transition roles
        /// </summary>
        /// <param name="stateTransitionId">state transition id</param>
        /// <returns>state transition roles</returns>
        public static List<Role> GetStateTransitionRoles(long stateTransitionId)
        {
            List<Role> _result = new List<Role>();

            // Returns the roles named by the transition's role-type guard conditions:
            // guard_condition_value holds a role id, which is matched against adm.ui_role.roleid.
            // A transition with no role guards yields an empty list.
            const string _cmdText = "SELECT r.roleid, r.rolesdesc FROM adm.ui_role r " +
                                    "WHERE r.roleid in " +
                                    "(SELECT guard_condition_value FROM adm.guard_condition " +
                                    " WHERE state_transition_id = @stateTransitionId AND guard_condition_type_id = @conditionTypeRole)";

            using (SqlConnection _cn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                _cn.Open();
                using (SqlCommand _cmd = new SqlCommand(_cmdText, _cn))
                {
                    _cmd.Parameters.Add("@stateTransitionId", System.Data.SqlDbType.BigInt).Value = stateTransitionId;
                    _cmd.Parameters.Add("@conditionTypeRole", System.Data.SqlDbType.Int).Value = GuardConditionType.Role;

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        int _ordinalId = _reader.GetOrdinal("roleid");
                        int _ordinalName = _reader.GetOrdinal("rolesdesc");

                        while (_reader.Read())
                        {
                            Role _role = new Role();
                            // roleid is read as int and rolesdesc as a string with no NULL check,
                            // so a NULL description would throw.
                            _role.RoleId = _reader.GetInt32(_ordinalId);
                            _role.RoleLabel = _reader.GetString(_ordinalName);

                            // adding role to the list
                            _result.Add(_role);
                        }
                    }
                }
            }

            return _result;
        }

        /// <summary>
        /// Gets state transitions for specific guard condition and user
        /// </summary>
        /// <param name="conditionType">guard condition type</param>
        /// <param name="userName">user name</param>
        /// <param name="workItemId">work item id</param>
        /// <param name="includeUIHidden">Include UI hidden or not</param>
        /// <returns>list of state transitions</returns>
        public static List<StateTransition> GetStateTransitons(GuardConditionType conditionType, string userName, long workItemId, bool? includeUIHidden)
        {
            // Convenience overload that applies no bulk-operation filtering.
            return GetStateTransitons(conditionType, userName, workItemId, includeUIHidden, false);
        }

        /// <summary>
        /// Gets state transitions for specific guard condition and user
        /// </summary>
        /// <param name="conditionType">guard condition type</param>
        /// <param name="userName">user name</param>
        /// <param name="workItemId">work item id</param>
        /// <param name="includeUIHidden">Include UI hidden or not</param>
        /// <param name="bulkOperationNotNull">bulk operation identifier not null</param>
        /// <returns>list of state transitions</returns>
        public static List<StateTransition> GetStateTransitons(GuardConditionType conditionType, string userName, long workItemId, bool? includeUIHidden, bool bulkOperationNotNull)
        {
            // Forwards bulkOperationNotNull but names no specific bulk operation.
            return GetStateTransitons(conditionType, userName, workItemId, includeUIHidden, bulkOperationNotNull, null);
        }
        
        /// <summary>
        /// Gets state transitions for specific guard condition and user
        /// </summary>
        /// <param name="conditionType">guard condition type</param>
        /// <param name="userName">user name</param>
        /// <param name="workItemId">work item id</param>
        /// <param name="includeUIHidden">Include UI hidden or not</param>
        /// <param name="bulkOperationNotNull">bulk operation identifier not null</param>
        /// <param name="bulkOperation">bulk operation id</param>
        /// <returns>list of state transitions</returns>
        public static List<StateTransition> GetStateTransitons(GuardConditionType conditionType, string userName, long workItemId, bool? includeUIHidden, bool bulkOperationNotNull, BulkOperationType? bulkOperation)
        {
            List<StateTransition> _result = new List<StateTransition>();

            // Returns transitions leaving the work item's current state that are guarded by a
            // condition of the given type whose value is one of the user's role ids from
            // adm.ui_user_role. DISTINCT removes the repeats the guard join produces: a transition
            // allowed for roles 3 and 7 would otherwise come back twice for a user holding both.
            // ui_hidden is compared for equality, so true selects only hidden transitions and
            // false only visible ones.
            string _cmdText = "SELECT DISTINCT t.state_transition_id, t.transition_name, t.transition_label, t.context_id, t.from_state_id, t.to_state_id, t.default_transition, t.transition_command, t.bulk_operation_id FROM adm.state_transition t " +
                             "INNER JOIN adm.workitem w ON w.current_state_id = t.from_state_id AND w.context_id = t.context_id " +
                             "INNER JOIN adm.guard_condition g ON g.state_transition_id = t.state_transition_id " +
                             "WHERE g.guard_condition_type_id = @guardType " +
                             "AND g.guard_condition_value IN (SELECT roleid FROM adm.ui_user_role WHERE username = @userName) " +
                             "AND w.workitem_id = @workItemId " +
                             "AND ui_hidden = @uiHidden";

            // include only state transitions presenting a bulk operation
            if (bulkOperationNotNull && !bulkOperation.HasValue)
            {
                // This clause is appended only when no specific bulk operation is given, because
                // an equality test on a value already excludes NULL. Example:
                // (bulkOperationNotNull true, bulkOperation null) adds IS NOT NULL; (false, X) or
                // (true, X) adds only the equality to X; (false, null) adds neither.
                _cmdText += " AND t.bulk_operation_id IS NOT NULL";
            }

            if (bulkOperation.HasValue)
            {
                // This clause and the @bulkOperation parameter added below depend on the same
                // HasValue test, and they must stay in step or the command refers to an undeclared
                // parameter.
                _cmdText += " AND t.bulk_operation_id = @bulkOperation";
            }

            using (SqlConnection _cn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                _cn.Open();

                using (SqlCommand _cmd = new SqlCommand(_cmdText, _cn))
                {
                    _cmd.Parameters.Add("@guardType", System.Data.SqlDbType.Int).Value = conditionType;
                    // userName is sent as NVarChar(256); with the size set, a longer value is cut
                    // to 256 characters by the provider.
                    _cmd.Parameters.Add("@userName", System.Data.SqlDbType.NVarChar, 256).Value = userName;
                    _cmd.Parameters.Add("@workItemId", System.Data.SqlDbType.BigInt).Value = workItemId;
                    // A parameter whose Value is a C# null is not sent, and the command then
                    // throws, so a null includeUIHidden is sent as DBNull.Value instead. The cast
                    // to object lets ?? combine a bool? with DBNull.
                    _cmd.Parameters.Add("@uiHidden", System.Data.SqlDbType.Bit).Value = (object)includeUIHidden ?? System.DBNull.Value;
                    if(bulkOperation.HasValue)
                    _cmd.Parameters.Add("@bulkOperation", System.Data.SqlDbType.Int).Value = (int) bulkOperation.Value;

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        // Uses the same ordinal lookup and column mapping as
                        // GetStateTransitionByParameters; the two copies must be changed together
                        // when columns change.
                        int _ordinalStateTransitionId = _reader.GetOrdinal("state_transition_id");
                        int _ordinalTransitionName = _reader.GetOrdinal("transition_name");
                        int _ordinalTransitionLabel = _reader.GetOrdinal("transition_label");
                        int _ordinalContextId = _reader.GetOrdinal("context_id");
                        int _ordinalFromStateId = _reader.GetOrdinal("from_state_id");
                        int _ordinalToStateId = _reader.GetOrdinal("to_state_id");
                        int _ordinalDefaultTransition = _reader.GetOrdinal("default_transition");
                        int _ordinalTransitionCommand = _reader.GetOrdinal("transition_command");
                        int _ordinalBulkOperationId = _reader.GetOrdinal("bulk_operation_id");

                        // Unlike the single lookups, every row is mapped; no match gives an empty
                        // list, never null.
                        while(_reader.Read())
                        {
                            StateTransition _item = new StateTransition();
                            _item.StateTransitionId = _reader.GetInt64(_ordinalStateTransitionId);
                            _item.TransitionName = _reader.GetString(_ordinalTransitionName);
                            _item.TransitionLabel = _reader.GetString(_ordinalTransitionLabel);
                            _item.ContextId = _reader.GetInt64(_ordinalContextId);
                            
                            if (!_reader.IsDBNull(_ordinalFromStateId))
                            {
                                _item.FromStateId = _reader.GetInt32(_ordinalFromStateId);
                            }
                            if (!_reader.IsDBNull(_ordinalToStateId))
                            {
                                _item.ToStateId = _reader.GetInt32(_ordinalToStateId);
                            }

                            _item.DefaultTransition = _reader.GetBoolean(_ordinalDefaultTransition);

                            if(!_reader.IsDBNull(_ordinalTransitionCommand))
                            {
                                _item.Command = _reader.GetString(_ordinalTransitionCommand);
                            }

                            if (!_reader.IsDBNull(_ordinalBulkOperationId))
                            {
                                _item.BulkOperationId = _reader.GetInt32(_ordinalBulkOperationId);
                            }

                            _result.Add(_item);
                        }
                    }
                }
            }

            return _result;
        }
    }
}
