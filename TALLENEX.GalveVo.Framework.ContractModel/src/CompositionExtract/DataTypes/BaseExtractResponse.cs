/*
 * Response body shared by the extract operations: paging echo, an optional total count and the
 * returned table.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes
{
    [DataContract]
    [XmlRoot("response", Namespace = "http://contracts.example/api/composition/extract")]
    public class BaseExtractResponse : Common.BaseResponse
    {
        /// <summary>
        /// TotalRecords is a public field, not a property, and it is optional in the data contract.
        /// </summary>
        [DataMember (IsRequired=false)]
        public long TotalRecords;

        [ DataMember (IsRequired=false) ]
        [ XmlAttribute (AttributeName="page-nbr") ]
        public int PageNbr { get; set; }

        [ XmlAttribute (AttributeName="page-length") ]
        [DataMember (IsRequired=false)]
        public int PageLength { get; set; }

        /// <summary>
        /// Serialized by XmlSerializer as a "data" element that holds the TableData.
        /// </summary>
        [DataMember]
        [XmlElement(ElementName="data")]
        public TableData Data { get; set; }
    }
}
