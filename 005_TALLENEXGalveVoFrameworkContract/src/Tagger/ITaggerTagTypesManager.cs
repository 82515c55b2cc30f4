using System.ServiceModel;
using System.ServiceModel.Web;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
  [ServiceContract]
  public interface ITaggerTagTypesManager
  {
    /// <summary>
    /// The last four members, SaveTag to GetTagById, lack OperationContract and are not exposed
    /// through WCF.
    /// </summary>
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
    SaveTagResponse SaveTag(SaveTagRequest request);
    DeleteTagResponse DeleteTag(DeleteTagRequest request);
    GetAllTagsResponse GetAllTags();
    GetTagByIdResponse GetTagById(GetTagByIdRequest request);
  }
}
