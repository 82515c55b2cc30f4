/*
 * Data contract carrying the tag rule to save; SaveRuleResponse carries back a rule id.
 */
using System.Runtime.Serialization;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
	[DataContract]
	public class SaveRuleRequest
	{
		[DataMember]
		public TagRule Rule { get; set; }
	}
}
