/*
 * Helpers for composition work: adding rule columns for selected metadata attributes, building
 * rule entries for columns, raising manual exceptions through the state machine service, and
 * saving composition view labels. The rule overload of GetRuleEntry turns each attribute's full
 * name into a source-qualified name through Get4PartAttributeQualifiers. It then attaches that
 * name to a new column through the column overload of GetRuleEntry. RaiseManualExceptions applies
 * a default state transition to the given exception cores and, when asked to overwrite, applies
 * the next default transition to the single created exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.Matching;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Composition;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Service.StateMachine;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Service.ExceptionManager;

namespace TALLENEX.GalveVo.UI
{
	public static class CompositionHelper
	{
		private static readonly string _ldmSchemaName = "ldm";

		#region Rule Column Management

		public static void GetRuleEntry(CompositionRule rule,
			List<MetadataObjectView> attributes,
			string source,
			CompositionRuleManager compositionRuleManager)
		{
			// A null rule or an empty attribute list leaves the rule unchanged.
			if (rule == null ||
				attributes == null || attributes.Count == 0)
			{
				return;
			}

			// New columns are numbered after the existing ones, so a rule with 3 columns gets
			// orders 4, 5 and so on for the attributes added.
			int columnOrder = rule.Columns.Count + 1;
            foreach (var attribute in attributes)
            {
                string attributeName = string.Empty;
                string attributeLabel = string.Empty;
                string storeName = string.Empty;

                Get4PartAttributeQualifiers(attribute, out attributeName, out attributeLabel, out storeName, source);

                // An attribute already present as an AttributeName entry is skipped. Because new
                // columns are added inside the loop, a duplicate attribute in the list is also
                // added only once.
                var ruleColumn = rule.Columns.Where(r => r.ColumnRuleEntry != null && 
                                                         r.ColumnRuleEntry.Text == attributeName
                                                         && r.ColumnRuleEntry.Type == ParameterType.AttributeName)
                                                         .FirstOrDefault();

                if (ruleColumn == null)
                {
                    var r = new TALLENEX.GalveVo.Service.Composition.LogicRules.CompositionRuleColumn();
                    r.Name = attribute.ObjectLabel;
                    r.ColumnOrder = columnOrder++;
                    r.CompositionAttributeName = compositionRuleManager.GetUniqueAttributeName(attribute.ObjectLabel, 0, rule);
                    r.DataSource = source;
                    r.DataStore = storeName;
                    r.AttributeLabel = attributeLabel;
                    CompositionHelper.GetRuleEntry(r, 0, attributeName, ParameterType.AttributeName);
                    rule.Columns.Add(r);
                }
            }
		}

		/// <summary>
		/// Takes the store name from the first dot-separated segment and inserts a segment after
		/// it. For the ldm store that segment is the given source, e.g. 'ldm.tbl.col' with source
		/// 's1' gives 'ldm.s1.tbl.col'. Any other store gets the literal segment 'source', e.g.
		/// 'ext.tbl.col' gives 'ext.source.tbl.col'.
		/// </summary>
		static void Get4PartAttributeQualifiers(MetadataObjectView attribute, out string attributeName, out string attributeLabel, out string storeName, string source)
		{
			// Throws instead of producing empty qualifiers when the attribute, or its full name or
			// full label, is missing.
			if (attribute == null ||
				 string.IsNullOrEmpty(attribute.ObjectFullName) ||
				 string.IsNullOrEmpty(attribute.ObjectFullLabel))
			{
				throw new ArgumentNullException("attribute", "AttributeFullName ot AttributeFullLabel is empty");
			}
			string store = attribute.ObjectFullName.Split('.')[0];
			storeName = store == _ldmSchemaName ? _ldmSchemaName : store;
			if (storeName == _ldmSchemaName)
			{
				attributeName = attribute.ObjectFullName.Replace(storeName + ".",
					 storeName + "." + source + ".");
				attributeLabel = attribute.ObjectFullLabel.Replace(storeName + ".",
					 storeName + "." + source + ".");
			}
			else
			{
				// The leading space anchors the match to the start, so only the store prefix is
				// rewritten and not a later segment that happens to match the store name.
				attributeName = (" " + attribute.ObjectFullName).Replace(" " + storeName + ".",
					 storeName + ".source.");
				attributeLabel = (" " + attribute.ObjectFullLabel).Replace(" " + storeName + ".",
					 storeName + ".source.");
			}
		}

		public static void GetRuleEntry(CompositionRuleColumn column, int ruleId,
			string ruleName, ParameterType type)
		{
			if (column == null)
			{
				return;
			}
			RuleEntry ruleEntry = new RuleEntry(type, ruleName);
			// A ruleId of 0 leaves RuleEntry.RuleId as the constructor set it.
			if (ruleId != 0)
			{
				ruleEntry.RuleId = ruleId;
			}

			column.ColumnRuleEntry = ruleEntry;

		}

		#endregion
		#region Exceptino Management

		public static List<long> RaiseManualExceptions(string description,
		ExceptionSeverity exceptionSeverity, bool shouldOverwrite, string overwriteValue,
		string userName, List<GalveVoExceptionCore> exceptionCores)
		{
			StateMachineManagerService stateMachineManagerService =
				new StateMachineManagerService();

			// Starts from the default transition for context 1; the same context id is used in
			// every request below.
			StateTransition stateTransition = StateTransitionHelper.GetDefaultStateTransition(1);

			ApplyTransitionsResponse individualResponse =
				stateMachineManagerService.ApplyTransitions(new ApplyTransitionsRequest()
				{
					ActivityId = 5,
					ContextId = 1,
					Message = ExceptionManagerService.DefaultManualExceptionMessage,
					Note = string.Empty,
					StateTransitionId = stateTransition.StateTransitionId,
					UserId = userName,
					Value = exceptionCores,
					SaveHistoryAsync = true //history issue
				});



			// The overwrite step runs only when exactly one exception object was created.
			// Otherwise the ids are returned with no further transition.
			if (individualResponse.ObjectIds.Count == 1)
			{
				long scheduleId = stateMachineManagerService.GetWorkItemByObjectId(
					new GetWorkItemByObjectIdRequest()
					{
						Context = ContextType.CompositionExceptionRaised,
						Objectid = individualResponse.ObjectIds[0]
					}).WorkItemId;

				// When the lookup returns work item 0, the overwrite transition is skipped.
				if (shouldOverwrite && scheduleId != 0)
				{
					// Gets the transition that follows the one just applied for this work item,
					// then applies it with an update carrying the overwrite value, comment and
					// assignee. exceptionCores[0] supplies the activity id, so this path needs at
					// least one core.
					long overridesFollowingstateTransitionId =
						stateMachineManagerService.GetDefaultNextTransition(
							new GetDefaultNextTransitionRequest()
							{
								ContextId = 1,
								WorkItemId = scheduleId
							}).StateTransition.StateTransitionId;

					GalveVoExceptionUpdate exceptionUpdate =
						new GalveVoExceptionUpdate()
						{
							Id = individualResponse.ObjectIds[0],
							ActivityId = exceptionCores[0].ActivityId,
							AssignedTo = userName,
							Comment = description,
							OverwriteUser = userName,
							OverwriteValue = overwriteValue
						};
					stateMachineManagerService.ApplyTransition(new ApplyTransitionRequest()
					{
						ActivityId = 5,
						ContextId = 1,
						Message = ExceptionManagerService.DefaultManualExceptionMessage,
						Note = string.Empty,
						ObjectId = individualResponse.ObjectIds[0],
						StateTransitionId = overridesFollowingstateTransitionId,
						UserId = userName,
						Value = exceptionUpdate,
						WorkItemId = scheduleId,
						SaveHistoryAsync = true //history issue
					});
				}
			}
			// Ids of the objects created by the first transition, whether or not an overwrite
			// followed.
			return individualResponse.ObjectIds;
		}

		#endregion

        /// <summary>
        /// Delegates to the DDL interface to save the label text for the given composition and
        /// view.
        /// </summary>
        public static void AddCompositionViewLabel(long compositionId, long compViewId, string labeltext)
        {
            CompositionDDLInterface ddl = new CompositionDDLInterface();
            ddl.SaveCompositionViewLabel(compositionId, compViewId, labeltext);
        }

	}
}
