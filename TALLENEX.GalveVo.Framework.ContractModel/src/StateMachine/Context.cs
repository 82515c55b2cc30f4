/*
 * Serializable description of a state-machine context: its id, its name and a UseForEyes flag.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    [DataContract]
    public class Context
    {
        [DataMember]
        public long ContextId { get; set; }

        [DataMember]
        public string ContextName { get; set; }

        [DataMember]
        public bool UseForEyes { get; set; }
    }
}
