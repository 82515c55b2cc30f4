/*
 * Data contract carrying a whole tag type to save, including its lookup items.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
	[DataContract]
	public class SaveTagTypeRequest
	{
		[DataMember]
		public TagType TagTypeItem { get; set; }
	}
}
