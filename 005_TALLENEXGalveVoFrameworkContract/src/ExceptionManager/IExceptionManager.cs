namespace TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager
{
  /// <summary>
  /// Not marked ServiceContract, so it cannot be exposed over WCF as it stands. AddExceptions
  /// returns nothing, so callers get no ids back for a batch. The ListAll members and
  /// ListExceptionsCountByProcess take no request and cannot filter.
  /// </summary>
  public interface IExceptionManager
  {
    AddExceptionResponse AddException(AddExceptionRequest request);
    UpdateExceptionResponse UpdateException(UpdateExceptionRequest request);
    GetExceptionByIdResponse GetExceptionById(GetExceptionByIdRequest request);
    ListExceptionsByStatusResponse ListExceptionsByStatus(ListExceptionsByStatusRequest request);
    ListExceptionsByProcessResponse ListExceptionsByProcess(ListExceptionsByProcessRequest request);
    ListExceptionsByTypeResponse ListExceptionsByType(ListExceptionsByTypeRequest request);
    ListAllExceptionsResponse ListAllExceptions();
    ListAllErrorsResponse ListAllErrors();
    ListAllStatusesResponse ListAllStatuses();
    ListAllExceptionTypesResponse ListAllExceptionTypes();
    ListAllSeveritiesResponse ListAllSeverities();
    void AddExceptions(AddExceptionsRequest request);
    ListExceptionsCountByProcessResponse ListExceptionsCountByProcess();
  }
}
