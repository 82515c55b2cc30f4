/*
 * Guard condition kinds, serialized as data contract enum members numbered 1 to 3.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
  [DataContract]
  public enum GuardConditionType
  {
    [EnumMember]
    Role = 1,
    [EnumMember]
    ForEyes = 2,
    [EnumMember]
    DismissOnly = 3
  }
}
