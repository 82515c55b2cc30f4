/*
 * Extends RuleSummary with a where clause, an active flag and a rule type id.
 */
using System.Runtime.Serialization;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
	[DataContract]
	public class TagRule : RuleSummary
	{
		[DataMember]
		public string WhereClause { get; set; }

		[DataMember]
		public bool Active { get; set; }

		[DataMember]
		public long RuleTypeId { get; set; }

		/// <summary>
		/// This property has no DataMember attribute, so serialization skips it and a receiver gets
		/// the default value 0.
		/// </summary>
		public long TagId { get; set; }
	}
}
