/*
 * Response to an attributes request, which adds only serialization metadata to the shared extract
 * response.
 */
using System.Runtime.Serialization;

using TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes;

namespace TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes
{
    /// <summary>
    /// The known types let the Request member and the sources it carries deserialize as their
    /// concrete types.
    /// </summary>
    [ KnownType (typeof (GetAttributesRequest)) ]
    [ KnownType (typeof (MatchSet)) ]
    [ KnownType (typeof (CompositionView)) ]
    [ DataContract (Namespace="http://contracts.example/api/response/getAttributesResponse", Name="response") ]
    public class GetAttributesResponse : DataTypes.BaseExtractResponse
    {
    }
}
