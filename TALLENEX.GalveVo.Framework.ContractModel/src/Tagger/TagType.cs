/*
 * A full tag type: the summary fields plus its list of lookup items.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
	[DataContract]
	public class TagType : TagTypeSummary
	{
		[DataMember]
		public List<TagLookUpItem> LookUpItems { get; set; }
	}
}
