/*
 * Data contract that carries back the id of the saved lookup item.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
	[DataContract]
	public class SaveTagLookUpResponse 
	{
		[DataMember]
		public long TagLookUpItemId { get; set; }
	}
}
