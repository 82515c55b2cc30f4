/*
 * Static wrappers around StateMachineManagerService list work items, next transitions and states
 * for a user or a set of contexts. A classifier maps a context id to exception, override or
 * unknown, based on the simple type name of the service instance ActionFactory returns for it.
 * CleanAfterAbandonOverride deletes the work item and exception entry rows tied to one exception
 * id in a single SQL batch. IdNameLabelType adds a metadata data type to IdNameLabel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Service.StateMachine;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Utilities.Logging.Manager;


namespace TALLENEX.GalveVo.Presentation.Helpers
{
    public class StateMachineHelper
    {
        #region GetWorkItems

        /// <summary>
        /// Returns the service's work item list. When the response object itself is null it logs a
        /// debug message and returns null, so callers must handle null.
        /// </summary>
        public static List<WorkItem> GetWorkItems(StateMachineManagerService stateMachineService, string userId, long? guardConditionId)
        {
            var request = new GetAllWorkItemsRequest
            {
                UserId = userId,
                GuardConditionId = guardConditionId
            };

            var workItemResponse = stateMachineService.GetAllWorkItems(request);

            if (workItemResponse != null)
            {
                return workItemResponse.WorkItems;
            }

            LoggingManager.Debug("workItemResponse is null.");
            return null;
        }
        #endregion

        #region GetAvailableNextTransitions

        /// <summary>
        /// Returns all available state transitions that can be accessed from WorkItemId. There can be multiple paths that
        /// can be followed.
        /// </summary>
        public static List<StateTransition> GetAvailableNextTransitions(StateMachineManagerService stateMachineService, string userId, long workItemId)
        {
            var request = new GetAllNextTransitionsRequest
            {
                WorkItemId = workItemId,
                UserId = userId
            };
            var transitionsResponse = stateMachineService.GetAllNextTransitions(request);

            // As with GetWorkItems, a null response leads to a debug log and a null return rather
            // than an empty list.
            if (transitionsResponse != null)
            {
                return transitionsResponse.StateTransitions;
            }

            LoggingManager.Debug("transitionsResponse is null.");
            return null;
        }
        #endregion

        #region GetUnderlyingItemType
        public enum ItemObjectEnum
        {
            Exception,
            Override,
            Unknown
        }
        #endregion

        #region ListAllStates
        /// <summary>
        /// Creates its own service instance instead of taking one, and passes the flag through as
        /// ExcludeTeminalStates.
        /// </summary>
        public static List<State> ListAllStates(List<ContextType> contextTypes, bool excludeTerminalStates)
        {
            var stateMachineManagerService = new StateMachineManagerService();
            var request = new GetStatesForContextsRequest { ContextTypes = contextTypes, ExcludeTeminalStates = excludeTerminalStates };
            return stateMachineManagerService.GetStatesForContexts(request).States;
        }
        #endregion


        #region GetUnderlyingItemType
        /// <summary>
        /// Matches on the simple type name only, so only the two listed names are recognised and
        /// every other type maps to Unknown. Any exception thrown while getting the instance is
        /// logged and also reported as Unknown rather than rethrown.
        /// </summary>
        public static ItemObjectEnum GetUnderlyingItemType(long contextId)
        {
            try
            {
                var itemObject = ItemObjectEnum.Unknown;
                var concreteService = new ActionFactory().GetInstance(contextId);
                switch (concreteService.GetType().Name)
                {
                    case "ExceptionManagerService":
                        itemObject = ItemObjectEnum.Exception;
                        break;
                    case "OverrideService":
                        itemObject = ItemObjectEnum.Override;
                        break;
                    default:
                        itemObject = ItemObjectEnum.Unknown;
                        break;
                }
                return itemObject;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                return ItemObjectEnum.Unknown;
            }
        }
        #endregion

        /// <summary>
        /// Both DELETE statements run in one command, with the exception id bound as a BigInt
        /// parameter. Any failure is logged together with that id and then rethrown to the caller.
        /// </summary>
        public static void CleanAfterAbandonOverride(long exceptionId)
        {
            try
            {
                using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
                {
                    connection.Open();
                    using (var cmd = new SqlCommand(
                    @"
                    DELETE FROM adm.[workitem] WHERE context_id = 1 AND object_id = @exceptionId; 
                    DELETE FROM adm.exception_entry WHERE [activity_id] = 5 AND [exception_type_id] = 1 AND [exception_entry_id] = @exceptionId;"
                    , connection))
                    {
                        cmd.Parameters.Add("@exceptionId", SqlDbType.BigInt).Value = exceptionId;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Unable to clean after abandon override. CleanAfterAbandonOverride for ExceptionId = {0}", exceptionId), ex);
                throw;
            }
        }

    }

    /// <summary>
    /// Carries a metadata data type alongside the id, name and label that the base class handles.
    /// </summary>
    public class IdNameLabelType : IdNameLabel
    {
        public TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum DataType { get; set; }

        public IdNameLabelType()
            : base()
        {
        }

        public IdNameLabelType(long id, string name, string label, TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum dataType)
            : base(id, name,label)
        {
            this.DataType = dataType;
        }
    }
}
