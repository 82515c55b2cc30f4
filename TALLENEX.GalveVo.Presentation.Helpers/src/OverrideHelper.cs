/*
 * Turns a raised exception into a saved override and reads saved overrides back for display.
 * CreateOverrideAndProcess first resolves the source row ids: one row, or every row matched into a
 * bucket when the source entity is in the "ldm" schema. For composition exceptions it then runs
 * the chosen override rule through a logic execution engine to compute a replacement value,
 * submits the override as a state-machine transition, and moves the exception's work item toward
 * the overridden state. CanCreateOverride reuses the same row-id lookup to find an existing
 * override, and GetOverrideDetail assembles match or composition context around a stored one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.Matching;
using TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Composition;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.Service.StateMachine;
using TALLENEX.GalveVo.Service.Matching;
using TALLENEX.GalveVo.Service.Override;
using System.Linq;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Presentation.Helpers
{
    /// <summary>
    /// Instances keep only one ExceptionPersistenceHelper and the event between calls; every
    /// service object is created inside the method that uses it.
    /// </summary>
    public class OverrideHelper
    {
        /// <summary>
        /// Raised with empty EventArgs each time an execution engine built by
        /// TryCalculateValueBasedOnComposition signals a business exception; the engine's own event
        /// arguments are not passed on to subscribers.
        /// </summary>
        public event EventHandler<EventArgs> OverrideRaisedException;

        /// <summary>
        /// Shared by every composition calculation on this instance, both to build the exception
        /// bag placed into engine memory and to record the row being evaluated.
        /// </summary>
        private ExceptionPersistenceHelper _compositionExceptionPersistenceHelper = new ExceptionPersistenceHelper();

        /// <summary>
        /// Returns false, with calculatedValue empty, only when a composition value cannot be
        /// computed (no matching rule column or no related records); nothing is saved in that case.
        /// Other activities skip the calculation entirely. Exceptions thrown by the services are
        /// not caught here and reach the caller.
        /// </summary>
        public bool CreateOverrideAndProcess(
            ExceptionData exceptionData,
            DateTime activeDate,
            string description, DateTime expireDate,
            int overrideRuleId,
            bool sourceDataChange, string userId, out string calculatedValue)
        {
            var ddlService = new DDLService();
            var overrideService = new OverrideService();

            var srcRowIds = new List<long>();
            // isGrouped is true when RowId is a bucket id, so the calculation below is told the
            // source is not a single row.
            bool isGrouped = TryGetRowIds(ddlService, exceptionData, srcRowIds);

            // Non-composition overrides are saved with process id 0 and an empty process name.
            long processId = 0;
            string processName = string.Empty;
            calculatedValue = string.Empty;
            if (exceptionData.ActivityId == (int)ActivityType.Composition)
            {
                // RowId and CompositionViewId are read with .Value, which throws
                // InvalidOperationException if either is null.
                if (!TryCalculateValueBasedOnComposition(userId,
                                                        !isGrouped,
                                                        exceptionData.RowId.Value,
                                                        exceptionData.SourceEntityId,
                                                        (int)exceptionData.CompositionId,
                                                        exceptionData.CompositionViewId.Value,
                                                        exceptionData.CompositionColumnName,
                                                        overrideRuleId,
                                                        ddlService,
                                                        overrideService,
                                                        out calculatedValue))
                {
                    return false;
                }
                processId = exceptionData.CompositionId;
                processName = exceptionData.CompositionName;
            }

            // The override is saved before the work item is moved, so the exception transition
            // below runs only after the override transition was applied; a null RuleMasterId is
            // stored as rule id 0.
            CreateOverride(exceptionData.SourceEntityId, srcRowIds, activeDate, exceptionData.ActivityId, description, expireDate, exceptionData.OutputValue, overrideRuleId,
                processId, processName,
                sourceDataChange, (exceptionData.RuleMasterId == null ? 0 : exceptionData.RuleMasterId.Value),
                exceptionData.RuleName, exceptionData.TargetAttributeName, userId, exceptionData.Id, exceptionData.SourceRowPrimaryKey, exceptionData.ExceptionMessage);

            if (exceptionData.ActivityId == (int)ActivityType.Composition)
            {
                // Writes into the caller's ExceptionData in place, so the caller sees the new
                // value and user after the call returns.
                exceptionData.OverwriteValue = calculatedValue;
                exceptionData.OverwriteUser = userId;

                // When the exception has no work item, or no transition leads to the overridden
                // state, the move is skipped silently and true is still returned; the override
                // stays saved.
                WorkItem workItem = WorkItemHelper.GetWorkItemIdByExceptionId(exceptionData.Id);
                if (workItem != null)
                {
                    var stateTransition = StateTransitionHelper.GetStateTransitionLeadingToExceptionOverrriden(workItem.WorkItemId);
                    if (stateTransition != null)
                    {
                        // Built with the DDLService already in use here, while CreateOverride
                        // builds its own service with no arguments.
                        var workItemService = new StateMachineManagerService(ddlService);
                        var exceptionManagerUpdate = new GalveVoExceptionUpdate
                        {
                            Id = exceptionData.Id,
                            ActivityId = (int)ActivityType.Composition,
                            AssignedTo = userId,
                            Comment = description,
                            OverwriteUser = userId,
                            OverwriteValue = calculatedValue
                        };

                        // The exception update travels as Value in the CompositionExceptionRaised
                        // context, keyed by ObjectId and WorkItemId; the transition history is
                        // saved asynchronously.
                        ApplyTransitionRequest applyTransitionRequest = new ApplyTransitionRequest
                        {
                            ActivityId = (int)ActivityType.Composition,
                            ContextId = (int)ContextType.CompositionExceptionRaised,
                            Message = description,
                            Note = string.Empty,
                            ObjectId = exceptionData.Id,
                            StateTransitionId = stateTransition.StateTransitionId,
                            UserId = userId,
                            Value = exceptionManagerUpdate,
                            WorkItemId = workItem.WorkItemId,
                            Identifier = exceptionData.SourceRowPrimaryKey,
                            ErrorMessage = exceptionData.ExceptionMessage,
                            SaveHistoryAsync = true
                        };
                        workItemService.ApplyTransition(applyTransitionRequest);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// If isGrouped use matchingService to get the srcRowIds for the bucket represented by rowId. 
        /// If isGrouped == false, get the single  bucketId from exceptionData.RowId.Value.
        /// </summary>
        private bool TryGetRowIds(DDLService ddlService, ExceptionData exceptionData, List<long> sourceRowIds)
        {
            var isGrouped = false;
            // Grouping depends only on the entity's schema name: only "ldm" entities treat RowId
            // as a bucket id and expand it to the matched row ids. Rows are appended to the
            // caller's list rather than replacing its contents.
            if (ddlService.Get<Entity>(exceptionData.SourceEntityId).Schema.SchemaName != "ldm")
            {
                sourceRowIds.Add(exceptionData.RowId.Value);
            }
            else
            {
                var matchingService = new MatchingService();
                sourceRowIds.AddRange(
                    (matchingService.GetMatchIdsForBucket(
                        new GetMatchIdsForBucketRequest { BucketId = exceptionData.RowId.Value }).RowIds));
                isGrouped = true;
            }
            return isGrouped;
        }

        /// <summary>
        /// Packs all override fields into a SaveOverrideRequest and submits it as the Value of a
        /// CompositionOverrideCreated transition with no work item, object or transition id.
        /// outputValue is stored as OriginalValue and userName as UserId. The transition's
        /// ActivityId is always Composition, even when the activityId stored in the definition
        /// differs.
        /// </summary>
        private void CreateOverride(
            long sourceEntityId,
            List<long> sourceRowIds,
            DateTime activeDate,
            int activityId,
            string description,
            DateTime expireDate,
            string outputValue,
            int overrideRuleId,
            long processId,
            string processName,
            bool sourceDataChange,
            long ruleId,
            string ruleName,
            string targetAttributeName,
            string userName,
            long? exceptionId,
            string sourceRowPrimaryKey,
            string exceptionMessage)
        {
            var request = new SaveOverrideRequest
                          {
                              SourceEntityId = sourceEntityId,
                              SourceRowIds = sourceRowIds,
                              OverrideDefinition = new OverrideDefinition
                                                   {
                                                       ActiveDate = activeDate,
                                                       ActivityId = activityId,
                                                       Description = description,
                                                       ExpireDate = expireDate,
                                                       OriginalValue = outputValue,
                                                       OverrideRuleId = overrideRuleId,
                                                       ProcessId = processId,
                                                       ProcessName = processName,
                                                       SourceDataChange = sourceDataChange,
                                                       SourceRuleId = ruleId,
                                                       SourceRuleName = ruleName,
                                                       TargetAttributeName = targetAttributeName,
                                                       UserId = userName,
                                                       ExceptionId = exceptionId
                                                   }
                          };

            var overrideService = new StateMachineManagerService();
            var overrideRequest = new ApplyTransitionRequest
            {
                ActivityId = (int)ActivityType.Composition,
                ContextId = (int)ContextType.CompositionOverrideCreated,
                Message = description,
                Note = string.Empty,
                ObjectId = null,
                StateTransitionId = null,
                UserId = userName,
                Value = request,
                WorkItemId = null,
                Identifier = sourceRowPrimaryKey,
                ErrorMessage = exceptionMessage,
                SaveHistoryAsync = true
            };
            overrideService.ApplyTransition(overrideRequest);
        }

        /// <summary>
        /// Computes the override value for one row or one bucket. Fails early, returning false with
        /// an empty value, when the composition rule has no column whose Name equals columnName, or
        /// when no related records are found.
        /// </summary>
        private bool TryCalculateValueBasedOnComposition(
            string userName,
            bool isSingleSource,
            long sourceRowId,
            long entityId,
            int compositionId,
            long compositionViewId,
            string columnName,
            int overrideRuleId,
            DDLService ddlService,
            OverrideService overrideService,
            out string calculatedValue)
        {
            var compositionRuleManager = new CompositionRuleManager();
            var compositionRule = compositionRuleManager.GetCompositionRule(compositionId);
            // Columns are matched by Name here, while CanCreateOverride matches them by
            // CompositionAttributeName.
            var compositionRuleColumn = compositionRule.Columns.FirstOrDefault(c => c.Name == columnName);

            if (compositionRuleColumn == null)
            {
                calculatedValue = string.Empty;
                return false;
            }

            var compositionDDLInterface = new CompositionDDLInterface();
            // The attributes the rule needs are derived from the rule itself, and the rule's data
            // sources are passed along; isSingleSource is false when sourceRowId is a bucket id.
            var recordSet = compositionDDLInterface.GetRelatedRecordset(entityId,
                                                                        compositionRuleManager.DetermineRequiredAttributes(compositionRule, ddlService),
                                                                        compositionRule.DataSources, sourceRowId, isSingleSource);

            if (recordSet == null || recordSet.RelatedDataRows.Count == 0)
            {
                calculatedValue = string.Empty;
                return false;
            }

            // A new engine is built on every call from the rules cache for "Delivery" and
            // "Composition", so the handler subscription lasts only as long as this engine.
            var logicEngineAdmin = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
            var executionEngine = new ExecutionEngine(logicEngineAdmin.GetRulesCache("Delivery", "Composition"));
            executionEngine.RaiseBusinessException += executionEngine_RaiseBusinessException;


            // The exception bag and the related records are both placed into the engine's
            // LocalMemory before CalculateOverrideValue receives the engine, so the rule
            // evaluation runs against them.
            var exceptionABag = _compositionExceptionPersistenceHelper.SetupRuleExceptionData(userName, compositionViewId, compositionRule,ddlService);
            executionEngine.LocalMemory.SetElement(LogicEngineVariables.CURRENT_RULE_DATA, ResultType.String, exceptionABag);
            
            _compositionExceptionPersistenceHelper.PersistRowExceptionInformation(sourceRowId, compositionRuleColumn, exceptionABag);
            PutRecordSetIntoContext(recordSet, executionEngine);

            // The rule is looked up by its alternate id, the overrideRuleId passed in. Whatever
            // the service returns as Value becomes the calculated value, and true is returned
            // regardless of its content.
            var logicRule = logicEngineAdmin.GetRuleByAlternateId(overrideRuleId);
            var request = new CalculateOverrideValueRequest
            {
                ExecutionEngine = executionEngine,
                LogicRule = logicRule
            };
            calculatedValue = overrideService.CalculateOverrideValue(request).Value;

            return true;
        }

        void executionEngine_RaiseBusinessException(object sender, RaiseBusinessExceptionEventArgs e)
        {
            if (OverrideRaisedException != null)
                OverrideRaisedException(this, new EventArgs());
        }

        /// <summary>
        /// Each related data set is stored in engine memory as Data under its own key; for example,
        /// sets keyed "A" and "B" become two elements named "A" and "B".
        /// </summary>
        private static void PutRecordSetIntoContext(RelatedRecordSet recordSet, ExecutionEngine executionEngine)
        {
            foreach (string name in recordSet.RelatedDataRows.Keys)
            {
                executionEngine.LocalMemory.SetElement(name, ResultType.Data, recordSet.RelatedDataRows[name]);
            }
        }

        /// <summary>
        /// Returns a positive existing override id when one already covers the cell, 0 when a new
        /// override may be created, and -1 when none exists and the target attribute is not a
        /// composition column. For non-composition activities only the row ids are sent, without a
        /// process, attribute or active-only filter.
        /// </summary>
        public long CanCreateOverride(ExceptionData exceptionData)
        {
            var overrideService = new OverrideService();
            var request = new GetOverrideIdForCellRequest { SourceRowIds = new List<long>() };

            var ddlService = new DDLService();
            TryGetRowIds(ddlService, exceptionData, request.SourceRowIds);
            if (exceptionData.ActivityId == (int)ActivityType.Composition)
            {
                request.ProcessId = exceptionData.CompositionId;
                request.TargetAttributeName = exceptionData.TargetAttributeName;
                request.ActiveOnly = true;
            }
            var overrideId = overrideService.GetOverrideIdForCell(request).OverrideId;

            if (overrideId > 0) return overrideId; //use this id if present

            //If override id not found (not present by rule id) check if this is a composition column
            var compositionRuleManager = new CompositionRuleManager();
            // This fallback runs for any activity whenever no id was found, and it looks the
            // target attribute up by CompositionAttributeName.
            var compositionRule = compositionRuleManager.GetCompositionRule(Convert.ToInt32(exceptionData.CompositionId));
            var compositionRuleColumn = compositionRule.Columns.FirstOrDefault(c => c.CompositionAttributeName == exceptionData.TargetAttributeName);
            if (compositionRuleColumn == null)
                return -1; //no override created, no composition column

            return 0; //create this override, it should be ok
        }

        /// <summary>
        /// Loads the core override first to learn its activity, then gathers context for that
        /// activity. Matching overrides get the source match grid, composition overrides get the
        /// last run date and last computed value. Any other activity, Allocation included, throws
        /// ArgumentOutOfRangeException before the detail is fetched.
        /// </summary>
        public static GetOverrideDetailResponse GetOverrideDetail(long overrideId, OverrideService overrideService)
        {
            // Get the Override info
            var getCoreOverrideRequest = new GetCoreOverrideRequest();
            getCoreOverrideRequest.OverrideId = overrideId;
            var coreOverrideresponse = overrideService.GetCoreOverride(getCoreOverrideRequest);

            // Get override data
            // Request to get information for override
            GetOverrideDetailRequest getOverrideDetailsRequest = new GetOverrideDetailRequest();
            getOverrideDetailsRequest.OverrideId = overrideId;

            string lastCalculatedValue = string.Empty;
            DateTime lastProcessRunDate;
            DataTable matchData = null, targetMatchData = null;
            int freezedColumns = 0, targetFreezedColumns = 0;
            
            switch (coreOverrideresponse.ActivityId)
            {
                case (int)ActivityType.Matching: // Match
                    var matchService = new MatchingService();
                    var matchDetailResponse = matchService.GetMatchDelailsForOverride(new GetMatchDelailsForOverrideRequest { OverrideId = overrideId, Target = false });
                    matchData = matchDetailResponse.Data;
                    freezedColumns = matchDetailResponse.FreezedColumnsCount;
                    if (coreOverrideresponse.MatchActionId == (int)MatchActionType.Make)
                    {
                        // Only a Make action fetches a second grid with Target = true; any other
                        // match action leaves the target grid null and its frozen-column count at
                        // 0.
                        matchDetailResponse = matchService.GetMatchDelailsForOverride(new GetMatchDelailsForOverrideRequest { OverrideId = overrideId, Target = true });
                        targetMatchData = matchDetailResponse.Data;
                        targetFreezedColumns = matchDetailResponse.FreezedColumnsCount;
                    }
                    break;
                case (int)ActivityType.Composition: // Composition
                    GetCompositionProcessInformation(coreOverrideresponse.ProcessId, coreOverrideresponse.OverrideRowIds, coreOverrideresponse.TargetAttributeName, out lastProcessRunDate, out lastCalculatedValue);
                    getOverrideDetailsRequest.LastCalculatedValue = lastCalculatedValue;
                    getOverrideDetailsRequest.LastProcessRunDate = lastProcessRunDate;
                    break;
                case (int)ActivityType.Allocation:
                default:
                    throw new ArgumentOutOfRangeException(); 
            }

            // For composition overrides the grids stay null and the frozen counts stay 0; these
            // values are copied onto the detail only after the service call.
            var response = overrideService.GetOverrideDetail(getOverrideDetailsRequest); 
            response.OverrideDetail.ActionTypeId = coreOverrideresponse.ActivityId;
            response.OverrideDetail.Instrument = matchData;
            response.OverrideDetail.InstrumentFixedColumns = freezedColumns;
            response.OverrideDetail.TargetInstrumentFixedColumns = targetFreezedColumns;

            response.OverrideDetail.TargetInstrument = targetMatchData;

            return response;
        }

        /// <summary>
        /// Opens one connection and shares it between both composition service calls.
        /// overrideRowIds must hold at least one entry, and only its first row is used to look up
        /// buckets.
        /// </summary>
        private static void GetCompositionProcessInformation(long compositionId, List<long> overrideRowIds, string targetAttributeName, out DateTime lastProcessRunDate, out string lastCalculatedValue)
        {
            using (var connection = new System.Data.SqlClient.SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                // Get composition date
                var compositionService = new CompositionService();
                lastProcessRunDate = compositionService.GetActiveCompositionViewDate(compositionId, connection);

                // Get all bucket ids
                var service = new MatchingService();
                var response = service.GetBucketIdsForMatch(new GetBucketIdsForMatchRequest { SourceRowId = overrideRowIds[0] });
                var bucketIds = response.BucketIds;
                // If the first row belongs to no bucket (the list is null, empty, or its first id
                // is 0), the override's own row ids are used instead; for example, a bucket list
                // of [0] falls back to overrideRowIds.
                if (bucketIds == null || bucketIds.Count == 0 || bucketIds[0] == 0)
                {
                    bucketIds = overrideRowIds;
                }
                lastCalculatedValue = compositionService.GetActiveColumnValue(compositionId, connection, targetAttributeName, bucketIds);
            }
        }
    }
}
