/*
 * Loads one work item row from adm.workitem, found by its id, by its object, activity and context,
 * or through a join with adm.exception_entry, adm.override or the state-transition tables. Each
 * public method only builds the SQL text and a fresh parameter list and passes them to
 * GetWorkItemByParameters. That method opens its own connection from
 * DDLService.GetDefaultConnectionString(), maps the first row into a WorkItem and returns null
 * when no row matches. Every query must select the same twelve columns, because the mapper
 * resolves all of them by name.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Service.StateMachine
{
    /// <summary>
    /// helper class for work item
    /// </summary>
    public static class WorkItemHelper
    {
        /// <summary>
        /// Gets a workitem by specific parameters
        /// </summary>
        /// <param name="workItemId">primary key</param>
        /// <returns>WorkItem</returns>
        public static WorkItem GetWorkItem(long workItemId)
        {
            // Lookup by primary key, so at most one row.
            const string _sql = "SELECT w.workitem_id, w.context_id, w.object_id, w.current_state_id, w.note, w.activity_id, " +
                                "w.date_created, w.message, w.last_updated_date, w.last_updated_user, w.identifier, w.error_message FROM adm.workitem w WHERE workitem_id = @workItemId";

            return GetWorkItemByParameters(_sql, 
                                           new List<SqlParameter>() 
                                           { 
                                               new SqlParameter("@workItemId", System.Data.SqlDbType.BigInt) { Value = workItemId }  
                                           });
        }

        /// <summary>
        /// Gets a workitem by business entity id, activity and context parameters
        /// </summary>
        /// <param name="objectId">definition id</param>
        /// <param name="activityId">activity id</param>
        /// <param name="context">context</param>
        /// <returns>WorkItem</returns>
        public static WorkItem GetWorkItem(long objectId, long activityId, ContextType context)
        {
            // If several work items share this object, activity and context, only the first row
            // returned is used.
            const string _sql = "SELECT w.workitem_id, w.context_id, w.object_id, w.current_state_id, w.note, w.activity_id, " +
                                "w.date_created, w.message, w.last_updated_date, w.last_updated_user, w.identifier, w.error_message FROM adm.workitem w " +
                                "WHERE activity_id = @activityId AND object_id = @objectId AND [context_id] = @contextId";
            return GetWorkItemByParameters(_sql, 
                                           new List<SqlParameter>() 
                                           { 
                                               new SqlParameter("@objectId", System.Data.SqlDbType.BigInt) { Value = objectId}, 
                                               new SqlParameter("@activityId", System.Data.SqlDbType.BigInt) { Value = activityId }, 
                                               new SqlParameter("@contextId", System.Data.SqlDbType.BigInt) { Value = (long)context }  
                                           });
        }

        /// <summary>
        /// Gets work item by exception (exception_entry) id
        /// </summary>
        /// <param name="exceptionId">exception id</param>
        /// <returns>WorkItem or null, if not found</returns>
        public static WorkItem GetWorkItemIdByExceptionId(long exceptionId)
        {
            // Returns the whole WorkItem. Context and activity are fixed to
            // CompositionExceptionRaised and Composition, and the exception id is matched against
            // object_id. A work item only qualifies when some transition from its current state,
            // in its context, leads to a state named 'Overridden'; otherwise null is returned.
            const string _sql = "SELECT w.workitem_id, w.context_id, w.object_id, w.current_state_id, w.note, w.activity_id, " +
                                "w.date_created, w.message, w.last_updated_date, w.last_updated_user, w.identifier, w.error_message " +
                                "FROM adm.workitem w " +
                                "INNER JOIN adm.state_transition t ON t.from_state_id = w.current_state_id AND t.context_id = w.context_id " +
                                "INNER JOIN adm.state s ON t.to_state_id = s.state_id WHERE w.object_id = @exceptionId " +
                                "AND w.context_id = @contextId " +
                                "AND w.activity_id = @activityId " +
                                "AND s.state_name = 'Overridden'";

            // If more than one transition from that state leads to a state named 'Overridden', the
            // join repeats the work item, and only the first copy is mapped.
            return GetWorkItemByParameters(_sql, 
                                           new List<SqlParameter>() 
                                           { 
                                               new SqlParameter("@exceptionId", System.Data.SqlDbType.BigInt) { Value = exceptionId},
                                               new SqlParameter("@contextId", System.Data.SqlDbType.BigInt) { Value = (long) ContextType.CompositionExceptionRaised },
                                               new SqlParameter("@activityId", System.Data.SqlDbType.BigInt) { Value = (int)ActivityType.Composition }  
                                           });
        }

        /// <summary>
        /// Gets a workitem by exception id, activity and context parameters
        /// </summary>
        /// <param name="exceptionId">exception id</param>
        /// <param name="activityId">activity id</param>
        /// <param name="context">context</param>
        /// <returns>WorkItem</returns>
        public static WorkItem GetWorkItemByExceptionId(long exceptionId, long activityId, ContextType context)
        {
            // Because of the inner join to adm.exception_entry, null is also returned when the
            // work item exists but no exception entry with that id does.
            const string _sql = "SELECT w.workitem_id, w.context_id, w.object_id, w.current_state_id, w.note, w.activity_id, " +
                                "w.date_created, w.message, w.last_updated_date, w.last_updated_user, w.identifier, w.error_message FROM adm.workitem w " +
                                "INNER JOIN adm.exception_entry e ON e.exception_entry_id = w.object_id " +
                                "WHERE context_id = @contextId AND exception_entry_id = @exceptionId AND w.activity_id = @activityId";

            return GetWorkItemByParameters(_sql, 
                                           new List<SqlParameter>() 
                                           { 
                                               new SqlParameter("@exceptionId", System.Data.SqlDbType.BigInt) { Value = exceptionId },
                                               new SqlParameter("@contextId", System.Data.SqlDbType.BigInt) { Value = (long)context },
                                               new SqlParameter("@activityId", System.Data.SqlDbType.BigInt) { Value = activityId }  
                                           });
        }

        /// <summary>
        /// Gets a workitem by override id, activity and context parameters
        /// </summary>
        /// <param name="overrideId">override id</param>
        /// <param name="activityId">activity id</param>
        /// <param name="context">context</param>
        /// <returns>WorkItem</returns>
        public static WorkItem GetWorkItemByOverrideId(long overrideId, long activityId, ContextType context)
        {
            // Same pattern as the exception lookup, joined to adm.override instead. The
            // bracket-quoted names refer to the same columns and do not change the result.
            const string _sql = "SELECT w.workitem_id, w.context_id, w.[object_id], w.[current_state_id], w.[note], w.[activity_id], " +
                                "w.[date_created], w.[message], w.[last_updated_date], w.[last_updated_user], w.[identifier], w.[error_message] FROM [adm].[workitem] w " +
                                "INNER JOIN [adm].[override] o ON o.[override_id] = w.[object_id] " +
                                "WHERE w.[context_id] = @contextId AND o.[override_id] = @overrideId AND w.[activity_id] = @activityId";

            return GetWorkItemByParameters(_sql, 
                                           new List<SqlParameter>() 
                                           { 
                                               new SqlParameter("@overrideId", System.Data.SqlDbType.BigInt) { Value = overrideId },
                                               new SqlParameter("@contextId", System.Data.SqlDbType.BigInt) { Value = (long)context },
                                               new SqlParameter("@activityId", System.Data.SqlDbType.BigInt) { Value = activityId }  
                                           });
        }

        /// <summary>
        /// Gets a workitem by specific parameters
        /// </summary>
        /// <param name="sql">sql command</param>
        /// <param name="sqlParameters">sql parameters</param>
        /// <returns>WorkItem</returns>
        private static WorkItem GetWorkItemByParameters(string sql, List<SqlParameter> sqlParameters)
        {
            // Stays null unless a row is read, which is how every lookup in this class reports no
            // match.
            WorkItem _item = null;
            using (SqlConnection _cn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                _cn.Open();
                using (SqlCommand _cmd = new SqlCommand(sql, _cn))
                {
                    // A SqlParameter can be in only one collection at a time, so every caller
                    // builds a new list for each call.
                    sqlParameters.ForEach(p => _cmd.Parameters.Add(p));

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        // Ordinals are resolved from the schema before Read, so they are valid
                        // even for an empty result. A missing column makes GetOrdinal throw
                        // IndexOutOfRangeException.
                        int _ordinalWorkItemId = _reader.GetOrdinal("workitem_id");
                        int _ordinalContextId = _reader.GetOrdinal("context_id");
                        int _ordinalObjectId = _reader.GetOrdinal("object_id");
                        int _ordinalCurrentStateId = _reader.GetOrdinal("current_state_id");
                        int _ordinalNote = _reader.GetOrdinal("note");
                        int _ordinalActivityId = _reader.GetOrdinal("activity_id");
                        int _ordinalDateCreated = _reader.GetOrdinal("date_created");
                        int _ordinalMessage = _reader.GetOrdinal("message");
                        int _ordinalLastUpdatedDate = _reader.GetOrdinal("last_updated_date");
                        int _ordinalLastUpdatedUser = _reader.GetOrdinal("last_updated_user");
                        int _ordinalIdentifer = _reader.GetOrdinal("identifier");
                        int _ordinalErrorMessage = _reader.GetOrdinal("error_message");

                        // Only the first row is mapped; any further rows are ignored.
                        if (_reader.Read())
                        {
                            // These four columns are read with no NULL check. workitem_id,
                            // context_id and object_id must be bigint and current_state_id int,
                            // since the typed getters do not convert.
                            _item = new WorkItem
                                        {
                                            WorkItemId = _reader.GetInt64(_ordinalWorkItemId), 
                                            ContextId = _reader.GetInt64(_ordinalContextId), 
                                            ObjectId = _reader.GetInt64(_ordinalObjectId), 
                                            CurrentStateId = _reader.GetInt32(_ordinalCurrentStateId)
                                        };

                            // note, message, identifier and error_message may be NULL; in that
                            // case the property is left unset.
                            if (!_reader.IsDBNull(_ordinalNote))
                            {
                                _item.Note = _reader.GetString(_ordinalNote);
                            }

                            // activity_id, date_created, last_updated_date and last_updated_user
                            // are also read without NULL checks, so a NULL in any of them throws
                            // instead of being skipped.
                            _item.ActivityId = _reader.GetInt32(_ordinalActivityId);
                            _item.DateCreated = _reader.GetDateTime(_ordinalDateCreated);

                            if (!_reader.IsDBNull(_ordinalMessage))
                            {
                                _item.Message = _reader.GetString(_ordinalMessage);
                            }

                            _item.LastUpdatedDate = _reader.GetDateTime(_ordinalLastUpdatedDate);
                            _item.LastUpdatedUserName = _reader.GetString(_ordinalLastUpdatedUser);

                            if (!_reader.IsDBNull(_ordinalIdentifer))
                            {
                                _item.Identifier = _reader.GetString(_ordinalIdentifer);
                            }

                            if (!_reader.IsDBNull(_ordinalErrorMessage))
                            {
                                _item.ErrorMessage = _reader.GetString(_ordinalErrorMessage);
                            }
                        }
                    }
                }
            }

            return _item;
        }
    }
}
