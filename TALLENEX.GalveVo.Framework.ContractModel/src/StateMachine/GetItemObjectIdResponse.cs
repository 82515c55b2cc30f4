namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    [DataContract]
    public class GetItemObjectIdResponse :BaseRequest
    {
        /// <summary>
        /// Typed as object, so its runtime type must be known to the serializer.
        /// </summary>
        [DataMember]
        public object ItemObject { get; set; }
    }
}
