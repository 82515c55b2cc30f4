using System;
using System.Linq;

namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
	/// <summary>
	/// Definition of one override on a cell, identified by ProcessId and TargetAttributeName, with
	/// make-and-break fields for matching.
	/// </summary>
	public class OverrideDefinition
	{
		/// <summary>
		/// Name of the rule to which the original attribute
		/// value is from
		/// </summary>
		public string SourceRuleName { get; set; }
        
		/// <summary>
		/// Also called OverrideId
		/// </summary>
		public long OverrideId { get; set; }

		/// <summary>
		/// Also called CompositionViewId
		/// </summary>
		public long ProcessId { get; set; }

		/// <summary>
		/// Also called CompositionName
		/// </summary>
		public string ProcessName { get; set; }

		/// <summary>
		/// Also called CompositionColumnName
		/// </summary>
		public string TargetAttributeName { get; set; }

		/// <summary>
		/// The rule ID of the override rule
		/// </summary>
		public int? OverrideRuleId { get; set; }

		/// <summary>
		/// Description of the override
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Override activation date
		/// </summary>
		public DateTime ActiveDate { get; set; }

		/// <summary>
		/// Last down process date. This defaults to MaxValue for overrides that
		/// don't have that kind of concept when calculating the override value.
		/// </summary>
		/// <remarks>
		/// This is invalid for daily process overrides, as they could start expiring
		/// before the daily process runs, resulting this field to be equal to ActiveDate
		/// </remarks>
		public DateTime? ExpireDate { get; set; }

		/// <summary>
		/// False if overriden value is also found in expected source feed
		/// </summary>
		public bool SourceDataChange { get; set; }

		/// <summary>
		/// The original value of the attribute which has been overriden
		/// </summary>
		public string OriginalValue { get; set; }

		/// <summary>
		/// The rule Id of the attribute which has been overriden
		/// </summary>
		public long SourceRuleId { get; set; }

		/// <summary>
		/// The user who created this override
		/// </summary>
		public string UserId { get; set; }

		/// <summary>
		/// The activity ID
		/// </summary>
		public int ActivityId { get; set; }

		/// <summary>
		/// The activity name
		/// </summary>
		public string ActivityName { get; set; }

        /// <summary>
        /// Bool indicating if the override is active
        /// </summary>
        public bool Active { get; set; }

		/// <summary>
		/// Id of the exception which decides if the override is to active or not
		/// </summary>
		public long? ExceptionId { get; set; }

        /// <summary>
        /// Identifies what kind of action should be performed when this override kicks in
        /// </summary>
        public int? ActionTypeId { get; set; }

        /// <summary>
        /// Identifies which row this row is being matched to. To be used with make and break
        /// </summary>
        public long? MatchToRowId { get; set; }

        /// <summary>
        /// To be used along with match to row id for 'in quality' and 'out of quality' functionality as part
        /// of make and break
        /// </summary>
        public int? PushToQuality { get; set; }

        /// <summary>
        /// To be used to remember the Make and Break action
        /// </summary>
        public long? MatchActionId { get; set; }
	}
}
