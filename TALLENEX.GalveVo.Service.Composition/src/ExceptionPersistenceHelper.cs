using System;
using System.Linq;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.Service.StateMachine;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;

using ContractModel = TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;


namespace TALLENEX.GalveVo.Service.Composition
{
    /// <summary>
    /// Assists in building exceptions information during composition execution.
    /// Created as a helper class to assist CompositionProcess.
    /// </summary>
    public class ExceptionPersistenceHelper
    {
        private const string CompositionSchemaName = "cdm";

        /// <summary>
        /// Resolved once from the composition schema and then reused for every later rule, so a
        /// helper instance serves one composition only.
        /// </summary>
        private Entity _compositionEntity;
        /// <summary>
        /// Stays null until GetSourcePrimaryKeyName runs; bags built before then carry a null
        /// SourceRowPrimaryKey.
        /// </summary>
        private string _sourcePrimaryKeyName;

        public ContractModel.GalveVoExceptionCore QueuedException { get; set; }

        /// <summary>
        /// Sets context that is common for a row.
        /// </summary>
        public void PersistRowExceptionInformation(long sourceRowId, CompositionRuleColumn lastColumn, ExceptionBag galveVoException)
        {
            galveVoException.SourceRowId = sourceRowId;
            galveVoException.CompositionColumnName = lastColumn.Name;
            // A column whose attribute is not on the composition entity gets a TargetAttributeId
            // of zero instead of failing.
            TALLENEX.TM.Framework.DDL.Attribute compositionAttribute = _compositionEntity == null ? null : _compositionEntity.Attributes.FirstOrDefault(a => a.AttributeName == lastColumn.CompositionAttributeName);
            if (compositionAttribute != null)
            {
                galveVoException.TargetAttributeId = compositionAttribute.ID;
            }
            else
            {
                galveVoException.TargetAttributeId = 0;
            }
        }

        /// <summary>
        /// Determines the environment for exceptions information.
        /// </summary>
        public ExceptionBag SetupRuleExceptionData(string userName, long compositionViewId, CompositionRule compositionRule, DDLService ddlService)
        {
            // The lookup runs only while nothing has been cached; if it finds no entity it is
            // retried on the next call.
            if (_compositionEntity == null)
            {
                _compositionEntity = ddlService.Schemas[CompositionSchemaName].Entities.Where(e => e.EntityLabel == compositionRule.CompositionName).FirstOrDefault();
            }
            return new ExceptionBag
            {
                RuleId = 0,
                CompositionId = compositionRule.RuleVersionId,
                CompositionName = string.IsNullOrEmpty(compositionRule.CompositionName) ? (string.IsNullOrEmpty(compositionRule.Notes) ? compositionRule.RuleName : compositionRule.Notes) : compositionRule.CompositionName,
                SourceRowPrimaryKey = _sourcePrimaryKeyName,  // this is determined in the row processing, not the rule-global context
                SourceEntityId = compositionRule.Focus,
                ActivityId = (int)ActivityType.Composition,
                TargetEntityId = _compositionEntity == null ? 0 : _compositionEntity.ID,
                CompositionViewId = compositionViewId,
                User = userName
            };
        }

        /// <summary>
        /// Prefers the first column flagged as part of the record name; the result is also cached
        /// for SetupRuleExceptionData.
        /// </summary>
        internal string GetSourcePrimaryKeyName(CompositionRule compositionRule)
        {
            // we should appropriately set the SourceRowPrimaryKey context
            foreach (CompositionRuleColumn col in compositionRule.Columns)
            {
                if (col.IsPartOfRecordName)
                {
                    _sourcePrimaryKeyName = col.CompositionAttributeName;
                    break;
                }
            }
            // Once a name is cached, later calls keep the earlier column even for another rule. A
            // rule with no columns throws on the fallback index.
            if (string.IsNullOrEmpty(_sourcePrimaryKeyName))
            {
                // could not find a column that is part of the record name, use the first column
                _sourcePrimaryKeyName = compositionRule.Columns[0].CompositionAttributeName;
            }
            return _sourcePrimaryKeyName;
        }

        /// <summary>
        /// Update output value used when the full processing of the columns is complete
        /// </summary>
        public void SaveException(CompositionProcess compositionProcess, string outputValue)
        {
            // Does nothing unless an exception was queued, so the output value is stamped only on
            // rows that raised one.
            if (QueuedException != null)
            {
                QueuedException.OutputValue = outputValue;
                compositionProcess.QueueException(this.QueuedException);
            }
        }

    }
}
