/*
 * Base message types shared by every request and response. The root carries a version string, and
 * responses add a required status and a link back to their request. New messages should come from
 * CreateInstance so that the version gets filled in.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Common
{
    [Serializable]
    [DataContract(Name="message", Namespace="http://contracts.example/api")]
    [XmlRoot(ElementName="message", Namespace="http://contracts.example/api")]
    public abstract class BaseMessage
    {
        public const string Namespace = "http://contracts.example/api";

        protected BaseMessage()
        {
        }

        /// <summary>
        /// Stamps Version with the four-part assembly version of the assembly that declares T, not
        /// the assembly of the caller.
        /// </summary>
        public static T CreateInstance<T> () where T: BaseMessage, new ()
        {
            var result = new T ();
            result.Version = typeof (T).Assembly.GetName().Version.ToString ();
            return result;
        }

        [DataMember]
        [XmlAttribute("version")]
        public string Version { get; set; }

    }

    [DataContract]
    public abstract class BaseRequest : BaseMessage
    {
        /// <summary>
        /// `new` hides BaseMessage.Namespace, so code that reads Namespace through this type gets
        /// the request namespace.
        /// </summary>
        public new const string Namespace = "http://contracts.example/api/request";
        protected BaseRequest()
        {
        }   
    }

    [DataContract]
    public abstract class BaseResponse : BaseMessage
    {
        public new const string Namespace = "http://contracts.example/api/response";

        /// <summary>
        /// Status and Request are public fields marked IsRequired, so DataContractSerializer
        /// rejects a response in which either one is missing.
        /// </summary>
        [DataMember (IsRequired = true)]
        public string Status;

        [DataMember (IsRequired = true)]
        public BaseRequest Request;

        protected BaseResponse()
        {
        }
    }
}
