/*
 * Creates a second exception-core object and copies each listed property from the source onto it,
 * one assignment at a time. The copy is returned, and the source is never modified.
 */
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;

namespace TALLENEX.GalveVo.Service.Common
{
    public static class ACInvestExceptionExtensions
    {
        /// <summary>
        /// Called on a null reference, this fails with NullReferenceException at the first property
        /// read, because an extension method does not check its receiver.
        /// </summary>
        public static GalveVoExceptionCore Clone(this GalveVoExceptionCore acInvestExceptionCore)
        {
            
            // Only the properties assigned below carry over. Any other property of the type keeps
            // its default value on the copy unless a matching assignment is added here.
            GalveVoExceptionCore acInvestExCore= new GalveVoExceptionCore();

            acInvestExCore.ActivityId = acInvestExceptionCore.ActivityId;
            acInvestExCore.AdditionalAttributes = acInvestExceptionCore.AdditionalAttributes;
            acInvestExCore.CompositionColumnName = acInvestExceptionCore.CompositionColumnName;
            acInvestExCore.CompositionId = acInvestExceptionCore.CompositionId;
            acInvestExCore.CompositionName = acInvestExceptionCore.CompositionName;
            acInvestExCore.CompositionViewId = acInvestExceptionCore.CompositionViewId;
            acInvestExCore.ExceptionInfo = acInvestExceptionCore.ExceptionInfo;
            acInvestExCore.ExceptionMessage = acInvestExceptionCore.ExceptionMessage;
            acInvestExCore.ExceptionTypeId = acInvestExceptionCore.ExceptionTypeId;
            acInvestExCore.Id = acInvestExceptionCore.Id;
            acInvestExCore.RuleId = acInvestExceptionCore.RuleId;
            acInvestExCore.SeverityId = acInvestExceptionCore.SeverityId;
            acInvestExCore.SourceAttributeId = acInvestExceptionCore.SourceAttributeId;
            acInvestExCore.SourceEntityId = acInvestExceptionCore.SourceEntityId;
            acInvestExCore.SourceRowId = acInvestExceptionCore.SourceRowId;
            acInvestExCore.SourceRowPrimaryKey = acInvestExceptionCore.SourceRowPrimaryKey;
            acInvestExCore.TargetAttributeId = acInvestExceptionCore.TargetAttributeId;
            acInvestExCore.TargetEntityId = acInvestExceptionCore.TargetEntityId;
            acInvestExCore.User = acInvestExceptionCore.User;
            return acInvestExCore;
        }
    }
}
