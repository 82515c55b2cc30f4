/*
 * Declares a WCF service contract with thirteen operations for exception records: adding one or a
 * batch, updating one, fetching one by id, listing them by status, process or type, and listing
 * the statuses, exception types and severities. The interface holds no state, and client and
 * service share it so both sides agree on operation names and message types.
 */
using System.ServiceModel;

namespace TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager
{
  /// <summary>
  /// AddExceptions returns nothing, so callers get no ids back for a batch. The ListAll members and
  /// ListExceptionsCountByProcess take no request and cannot filter.
  /// </summary>
  [ServiceContract]
  public interface IExceptionManager
  {
    [OperationContract]
    AddExceptionResponse AddException(AddExceptionRequest request);
    [OperationContract]
    UpdateExceptionResponse UpdateException(UpdateExceptionRequest request);
    [OperationContract]
    GetExceptionByIdResponse GetExceptionById(GetExceptionByIdRequest request);
    [OperationContract]
    ListExceptionsByStatusResponse ListExceptionsByStatus(ListExceptionsByStatusRequest request);
    [OperationContract]
    ListExceptionsByProcessResponse ListExceptionsByProcess(ListExceptionsByProcessRequest request);
    [OperationContract]
    ListExceptionsByTypeResponse ListExceptionsByType(ListExceptionsByTypeRequest request);
    [OperationContract]
    ListAllExceptionsResponse ListAllExceptions();
    [OperationContract]
    ListAllErrorsResponse ListAllErrors();
    [OperationContract]
    ListAllStatusesResponse ListAllStatuses();
    [OperationContract]
    ListAllExceptionTypesResponse ListAllExceptionTypes();
    [OperationContract]
    ListAllSeveritiesResponse ListAllSeverities();
    /// <summary>
    /// This operation is not marked one-way, so even though it returns void the caller still waits
    /// for the reply and any fault reaches it.
    /// </summary>
    [OperationContract]
    void AddExceptions(AddExceptionsRequest request);
    [OperationContract]
    ListExceptionsCountByProcessResponse ListExceptionsCountByProcess();
  }
}
