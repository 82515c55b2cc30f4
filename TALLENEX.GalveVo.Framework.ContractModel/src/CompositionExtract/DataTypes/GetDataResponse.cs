/*
 * Response to a data request, which adds only serialization metadata to the shared extract
 * response.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

using TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes;

namespace TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes
{
    /// <summary>
    /// GetDataRequest is the only known type declared here, unlike the find and attributes
    /// responses.
    /// </summary>
    [ KnownType (typeof (GetDataRequest)) ]
    [DataContract(Namespace="http://contracts.example/api/response/getDataResponse", Name="response")]
    [XmlRoot ("response", Namespace = "http://contracts.example/api/response")]
    public class GetDataResponse : CompositionExtract.DataTypes.BaseExtractResponse
    {
    }
}
