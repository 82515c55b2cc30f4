/*
 * Data contract carrying one lookup item to save under the tag type given by its id.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
	[DataContract]
	public class SaveTagLookUpRequest
	{
		[DataMember]
		public long TagTypeId { get; set; }

		[DataMember]
		public TagLookUpItem LookUpItem { get; set; }
	}
}
