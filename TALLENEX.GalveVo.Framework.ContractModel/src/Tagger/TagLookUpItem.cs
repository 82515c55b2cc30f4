/*
 * Data contract for one tag lookup entry: a numeric id and its string value.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
	[DataContract]
	public class TagLookUpItem 
	{
		[DataMember]
		public long LookUpId { get; set; }

		[DataMember]
		public string LookUpValue { get; set; }
	}
}
