/*
 * Carries the rows that a where-clause check returns, as an ADO.NET DataSet.
 */
using System.Runtime.Serialization;
using System.Data;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
	[DataContract]
	public class ValidateWhereClauseResponse
    {
		[DataMember]
		public DataSet Data { get; set; }
	}
}
