/*
 * Flattens one GalveVoException into a settable record for grids and detail views. The internal
 * constructor copies each source field, renaming several so the record exposes display-oriented
 * names. It maps an original id of 0 to null and parses the additional-attribute string into a
 * list. The public parameterless constructor builds an empty record whose properties are filled
 * one by one afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine;
using System.Web.Security;
using TALLENEX.GalveVo.Framework.ContractModel.Matching;
using System.Diagnostics;
using TALLENEX.GalveVo.Framework.ContractModel;


namespace TALLENEX.GalveVo.Presentation.Helpers
{
    /// <summary>
    /// A display record for one raised exception, flattened from GalveVoException for grids and
    /// detail views.
    /// </summary>
    public class ExceptionData
    {
        /// <summary>
        /// Every property keeps its default here: Id is 0, DateRaised is DateTime.MinValue, and
        /// every string, nullable and list property is null.
        /// </summary>
        public ExceptionData() { }

		/// <summary>
		/// Copies the fields one to one. The renamed mappings below matter for anything bound by
		/// property name.
		/// </summary>
		internal ExceptionData(GalveVoException galveVoException)
		{
			Id = (int)galveVoException.Id;
			DateRaised = galveVoException.DateRaised;
			// ExceptionInfo surfaces as Description and, two lines down, ExceptionType as Type, so
			// bindings must use the new names.
			Description = galveVoException.ExceptionInfo;
			Severity = galveVoException.Severity;
			Process = galveVoException.Process;
			Type = galveVoException.ExceptionType;
			TargetEntityId = galveVoException.TargetEntityId;
			TargetEntityName = galveVoException.TargetEntityName;
			TargetAttributeId = galveVoException.TargetAttributeId;
			TargetAttributeName = galveVoException.TargetAttributeName;
			TargetRowId = galveVoException.TargetRowId; 
			TargetAttributeGroupName = galveVoException.TargetAttributeGroupName;

			SourceEntityId = galveVoException.SourceEntityId;
			// Only some source fields lose their Source prefix. SourceTableName becomes TableName,
			// SourceRowId becomes RowId and SourceAttributeName becomes Column, while
			// SourceEntityId and SourceRowPrimaryKey keep theirs.
			TableName = galveVoException.SourceTableName;
			RowId = galveVoException.SourceRowId;
			Column = galveVoException.SourceAttributeName;
			DataSourceName = galveVoException.DataSourceName;
			SourceRowPrimaryKey = galveVoException.SourceRowPrimaryKey;

			// The AssignedTo value is stored as AssignedUserGroup.
			AssignedUserGroup = galveVoException.AssignedTo;
			Comment = galveVoException.Comment;
			RuleMasterId = galveVoException.RuleMasterId;
			// The source RuleId is exposed as RuleVersionId, alongside RuleMasterId.
			RuleVersionId = galveVoException.RuleId;
			RuleName = galveVoException.RuleName;
			OutputValue = galveVoException.OutputValue;
			OverwriteValue = galveVoException.OverwriteValue;
			// The source User field is the last updater, so it lands in LastUpdatedUser beside
			// LastUpdatedDate.
			LastUpdatedUser = galveVoException.User;
			LastUpdatedDate = galveVoException.LastUpdatedDate;
			OverwriteUser = galveVoException.OverwriteUser;
			OverwriteDate = galveVoException.OverwriteDate;
			OriginalDateRaised = galveVoException.OriginalDateRaised;
			// PreviousOutputValue is exposed as PreviousPublishedValue, which sits next to
			// OutputValue and OverwriteValue as the third of the value columns.
			PreviousPublishedValue = galveVoException.PreviousOutputValue;
			ExceptionMessage = galveVoException.ExceptionMessage;
			CompositionName = galveVoException.CompositionName;
			// An original exception id of 0 is treated as "no original exception" and stored as
			// null.
			OriginalExceptionId = galveVoException.OriginalExceptionId == 0 ? null : galveVoException.OriginalExceptionId;
			// The source CompositionId becomes CompositionVersionId, and CompositionMasterId
			// becomes CompositionId. Keep these pairs aligned when adding composition fields.
			CompositionVersionId = galveVoException.CompositionId;
			CompositionId = galveVoException.CompositionMasterId;
			CompositionViewId = galveVoException.CompositionViewId;
			CompositionColumnName = galveVoException.CompositionColumnName;
			ActivityId = galveVoException.ActivityId;
			// This is null when the exception has no additional attributes, so consumers must
			// check for null before iterating.
			ExceptionAttributeValues = ExceptionAttributeValue.GetListFromString(galveVoException.AdditionalAttributes);
		}

        public long CompositionVersionId { get; set;}
        public int ActivityId { get; set; }
        public long CompositionId { get; set; }
        /// <summary>
        /// Nullable so the constructor can record "no original exception". For example, a source
        /// OriginalExceptionId of 0 reads back here as null, never as 0.
        /// </summary>
        public long? OriginalExceptionId { get; set; }
        public string CompositionName { get; set; }
        public string ExceptionMessage { get; set; }
        public string SourceRowPrimaryKey { get; set; }
		public string TargetAttributeGroupName { get; set; }
        public DateTime? OriginalDateRaised { get; set; }
        public string DataSourceName { get; set; }
        public long SourceEntityId { get; set; }
        public long? TargetRowId { get; set; }
        public string TargetAttributeName { get; set; }
        public long TargetAttributeId { get; set; }
        public string TargetEntityName { get; set; }
        public long TargetEntityId { get; set; }
        public int Id { get; set; }
        public DateTime DateRaised { get; set; }
        public string Description { get; set; }
        public string Severity { get; set; }
        public string Process { get; set; }
        public long? CompositionViewId { get; set; }
        public string TableName {get;set;}
        public long? RowId {get;set;}
        public string Column {get;set;}
        /// <summary>
        /// Nothing in this file assigns EntityName, so records built from a GalveVoException leave
        /// it null unless other code sets it.
        /// </summary>
        public string EntityName {get;set;}
        public string Type {get;set;}
        public string AssignedUserGroup { get; set; }
        public string Comment { get; set; }
        public int? RuleMasterId { get; set; }
        public int? RuleVersionId { get; set; }
        public string RuleName { get; set; }
        public string OutputValue { get; set; }
		public string OverwriteValue { get; set; }
		public string PreviousPublishedValue { get; set; }
        public string LastUpdatedUser { get; set; }
        /// <summary>
        /// Unlike OverwriteDate, this date is not nullable, so an unset value reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime LastUpdatedDate { get; set; }
        public string OverwriteUser { get; set; }
        public DateTime? OverwriteDate { get; set; }
        public string CompositionColumnName { get; set; }
		/// <summary>
		/// Holds whatever ExceptionAttributeValue.GetListFromString returned for the source's
		/// AdditionalAttributes string.
		/// </summary>
		public List<ExceptionAttributeValue> ExceptionAttributeValues { get; set; }
	}
}
