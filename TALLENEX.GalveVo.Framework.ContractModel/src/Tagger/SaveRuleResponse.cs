/*
 * Data contract that carries back the saved rule's id as a long.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
	[DataContract]
	public class SaveRuleResponse
	{
		[DataMember]
		public long RuleId { get; set; }
	}
}
