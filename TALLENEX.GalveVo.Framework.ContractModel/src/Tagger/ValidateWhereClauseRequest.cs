/*
 * Input for checking a where clause against a named entity, with counts limiting the rows and
 * columns returned.
 */
using System;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
	[DataContract]
	public class ValidateWhereClauseRequest
	{
		[DataMember]
		public String WhereClause { get; set; }
		
		[DataMember]
		public int ReturnTopRecords { get; set; }
		
		[DataMember]
		public String EntityName { get; set; }
		
		[DataMember]
		public int MaxColumnsReturned { get; set; }
	}
}
