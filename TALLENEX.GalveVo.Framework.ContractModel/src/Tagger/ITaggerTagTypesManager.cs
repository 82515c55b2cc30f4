/*
 * Declares a WCF contract for maintaining tag types, tag look-ups and tags. It has save and delete
 * operations for each, and fetch-by-id and list-all operations for tag types and tags.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
  [ServiceContract]
  public interface ITaggerTagTypesManager
  {
    [OperationContract]
    GetAllTagTypesResponse GetAllTagTypes(GetAllTagTypesRequest request);

    [OperationContract]
    SaveTagTypeResponse SaveTagType(SaveTagTypeRequest request);

    [OperationContract]
    GetTagTypeByIdResponse GetTagTypeById(GetTagTypeByIdRequest request);

    [OperationContract]
    DeleteTagTypeResponse DeleteTagType(DeleteTagTypeRequest request);

    [OperationContract]
    SaveTagLookUpResponse SaveTagLookUp(SaveTagLookUpRequest request);

    [OperationContract]
    DeleteTagLookUpResponse DeleteTagLookUp(DeleteTagLookUpRequest request);

    [OperationContract]
    SaveTagResponse SaveTag(SaveTagRequest request);

    [OperationContract]
    DeleteTagResponse DeleteTag(DeleteTagRequest request);

    /// <summary>
    /// Unlike GetAllTagTypes, this operation takes no request, so the caller cannot narrow the list
    /// of tags it returns.
    /// </summary>
    [OperationContract]
    GetAllTagsResponse GetAllTags();

    [OperationContract]
    GetTagByIdResponse GetTagById(GetTagByIdRequest request);
  }
}
