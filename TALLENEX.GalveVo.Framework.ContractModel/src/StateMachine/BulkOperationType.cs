using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
  [DataContract]
  public enum BulkOperationType
  {
    /// <summary>
    /// EnumMember on each value is needed for DataContract enums; a value without it fails to
    /// serialize.
    /// </summary>
    [EnumMember]
    Approve = 1,
    [EnumMember]
    Dismiss = 2,
    [EnumMember]
    Reject = 3,
    /// <summary>
    /// Added for callers after the highest stored number, so stored values keep their meaning.
    /// </summary>
    [EnumMember]
    Cancel = 4
  }
}
