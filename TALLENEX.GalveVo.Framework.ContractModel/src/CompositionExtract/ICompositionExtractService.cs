/*
 * Declares a web service whose operations each take one JSON request object and return one JSON
 * response object, for getting data, finding data and getting attributes of composition extracts;
 * implementations must also provide Dispose.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes;

namespace TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract
{
  [ServiceContract]
  public interface ICompositionExtractService : IDisposable
  {
    #region operations
    /// <summary>
    /// Method "*" accepts any HTTP verb, and Bare body style means the JSON body is the request
    /// object itself, with no wrapper.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "*", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    GetDataResponse GetData(GetDataRequest request);

    [OperationContract]
    [WebInvoke(Method = "*", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    FindDataResponse FindData(FindDataRequest request);

    [OperationContract]
    [WebInvoke(Method = "*", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    GetAttributesResponse GetAttributes(GetAttributesRequest request);

    #endregion
  }
}
