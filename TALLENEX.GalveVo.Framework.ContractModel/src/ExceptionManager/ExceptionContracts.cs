/*
 * Carries data for an exception-tracking service as plain property bags with no behaviour or
 * validation. A caller raises exceptions by sending one GalveVoExceptionCore record, or a list of
 * them, in an add request. It reads them back as GalveVoException, which inherits every core field
 * and adds display, history and overwrite fields, and edits them through GalveVoExceptionUpdate,
 * which carries only the editable fields and the Id. Unset value-type properties arrive as their
 * defaults (0, false, DateTime.MinValue), so a receiver cannot tell them from deliberate zeros.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager
{
    /// <summary>
    /// Batch form of AddExceptionRequest with the same SaveHistoryAsync flag; nothing here rejects
    /// a null or empty list.
    /// </summary>
    public class AddExceptionsRequest : BaseRequest
    {
        public System.Collections.Generic.List<GalveVoExceptionCore> GalveVoExceptions { get; set; }
        public bool SaveHistoryAsync { get; set; }
    }

    /// <summary>
    /// Base shape used when raising an exception; the derived GalveVoException adds the display and
    /// overwrite fields returned by reads.
    /// </summary>
    public class GalveVoExceptionCore
    {
        /// <summary>
        /// Nullable, unlike every other id in this class, so a new record can leave it null instead
        /// of sending 0.
        /// </summary>
        public long? Id { get; set; }
        public int ActivityId { get; set; }
        public long ExceptionTypeId { get; set; }
        public long TargetEntityId { get; set; }
        public long TargetAttributeId { get; set; }
        public long SourceEntityId { get; set; }
        public long SourceAttributeId { get; set; }
        public long SourceRowId { get; set; }
        public string SourceRowPrimaryKey { get; set; }
        public int RuleId { get; set; }
        public string User { get; set; }
        public long SeverityId { get; set; }
        public string ExceptionMessage { get; set; }
        public string ExceptionInfo { get; set; }
        public string CompositionName { get; set; }
        public string CompositionColumnName { get; set; }
        public string AdditionalAttributes { get; set; }
        public long CompositionId { get; set; }
        public long CompositionViewId { get; set; }
        /// <summary>
        /// Not nullable, so a sender that never sets it transmits DateTime.MinValue.
        /// </summary>
        public System.DateTime CreateDate { get; set; }
        public string OutputValue { get; set; }
    }

    /// <summary>
    /// Read shape used by GetExceptionByIdResponse and every list response in this file; because it
    /// derives from the core type, a read result can be passed wherever a GalveVoExceptionCore is
    /// expected.
    /// </summary>
    public class GalveVoException : GalveVoExceptionCore
    {
        public System.DateTime DateRaised { get; set; }
        public string Severity { get; set; }
        public string Process { get; set; }
        public string ExceptionType { get; set; }
        public string AssignedTo { get; set; }
        public System.DateTime LastUpdatedDate { get; set; }
        public string Comment { get; set; }
        public int? RuleMasterId { get; set; }
        public string RuleName { get; set; }
        public string TargetEntityName { get; set; }
        public string TargetAttributeName { get; set; }
        public string TargetAttributeGroupName { get; set; }
        public string PreviousOutputValue { get; set; }
        public string SourceTableName { get; set; }
        public string DataSourceName { get; set; }
        public string SourceAttributeName { get; set; }
        public string RuleTag { get; set; }
        public string RuleMasterName { get; set; }
        /// <summary>
        /// Nullable, as are RuleMasterId, TargetRowId, OverwriteDate and OriginalExceptionId, so
        /// readers must handle null for each of them.
        /// </summary>
        public System.DateTime? OriginalDateRaised { get; set; }
        public long? TargetRowId { get; set; }
        public string OverwriteValue { get; set; }
        public string OverwriteUser { get; set; }
        public System.DateTime? OverwriteDate { get; set; }
        public long? OriginalExceptionId { get; set; }
        public long CompositionMasterId { get; set; }
    }

    public class GalveVoExceptionSeverity
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public bool IsActionable { get; set; }
    }

    public class GalveVoExceptionStatus
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class GalveVoExceptionType
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Id is a plain long here, so an update that omits it carries id 0, and any text field left
    /// unset is sent as null.
    /// </summary>
    public class GalveVoExceptionUpdate
    {
        public long Id { get; set; }
        public string AssignedTo { get; set; }
        public string Comment { get; set; }
        public string OverwriteValue { get; set; }
        public string OverwriteUser { get; set; }
        public int ActivityId { get; set; }
    }

    /// <summary>
    /// Single-record counterpart of AddExceptionsRequest; its response returns one ExceptionId.
    /// </summary>
    public class AddExceptionRequest : BaseRequest
    {
        public GalveVoExceptionCore GalveVoException { get; set; }
        public bool SaveHistoryAsync { get; set; }
    }

    public class AddExceptionResponse
    {
        public long ExceptionId { get; set; }
    }

    public class GetExceptionByIdRequest
    {
        public long ExceptionId { get; set; }
        public int ExceptionActivityType { get; set; }
    }

    public class GetExceptionByIdResponse
    {
        public GalveVoException GalveVoException { get; set; }
    }

    /// <summary>
    /// Same shape as ListAllExceptionsResponse; the two differ only in type name.
    /// </summary>
    public class ListAllErrorsResponse
    {
        public System.Collections.Generic.List<GalveVoException> GalveVoExceptions { get; set; }
    }

    public class ListAllExceptionsResponse
    {
        public System.Collections.Generic.List<GalveVoException> GalveVoExceptions { get; set; }
    }

    public class ListAllExceptionTypesResponse
    {
        public System.Collections.Generic.List<GalveVoExceptionType> GalveVoExceptionTypes { get; set; }
    }

    public class ListAllSeveritiesResponse
    {
        public System.Collections.Generic.List<GalveVoExceptionSeverity> GalveVoSeverities { get; set; }
    }

    public class ListAllStatusesResponse
    {
        public System.Collections.Generic.List<GalveVoExceptionStatus> GalveVoStatuses { get; set; }
    }

    public class ListExceptionsByProcessRequest
    {
        public int GalveVoProcessId { get; set; }
        public bool ExcludeClosed { get; set; }
    }

    public class ListExceptionsByProcessResponse
    {
        public System.Collections.Generic.List<GalveVoException> GalveVoExceptions { get; set; }
    }

    public class ListExceptionsByStatusRequest
    {
        public long ExceptionStatusId { get; set; }
        public int ActivityId { get; set; }
    }

    public class ListExceptionsByStatusResponse
    {
        public System.Collections.Generic.List<GalveVoException> GalveVoExceptions { get; set; }
		
    }

    public class ListExceptionsByTypeRequest
    {
        public long ExceptionTypeId { get; set; }
    }

    public class ListExceptionsByTypeResponse
    {
        public System.Collections.Generic.List<GalveVoException> GalveVoExceptions { get; set; }
    }

    /// <summary>
    /// Carries the narrow GalveVoExceptionUpdate rather than the full record, so only the fields in
    /// that type can be sent for change.
    /// </summary>
    public class UpdateExceptionRequest : BaseRequest
    {
        public GalveVoExceptionUpdate GalveVoException { get; set; }
        public bool SaveHistoryAsync { get; set; }
    }

    /// <summary>
    /// Carries an ExceptionId, like AddExceptionResponse.
    /// </summary>
    public class UpdateExceptionResponse
    {
        public long ExceptionId { get; set; }
    }
}
