/*
 * Data contract that carries back the id of the saved tag type.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
	[DataContract]
	public class SaveTagTypeResponse
	{
		[DataMember]
		public long TagTypeId { get; set; }
	}
}
