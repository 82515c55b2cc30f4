/*
 * Tag type id, name and locked flag. KnownType lets a TagType be serialized where a TagTypeSummary
 * is declared.
 */
using System;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
	[DataContract]
	[KnownType(typeof(TagType))]
	public class TagTypeSummary
	{
		[DataMember]
		public long TagTypeId { get; set; }

		[DataMember]
		public string TagTypeName { get; set; }

		[DataMember]
		public Boolean Locked { get; set; }
	}
}
