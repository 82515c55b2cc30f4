/*
 * Generic paged extract request, bound through its type parameter to the response type it
 * produces. Subclasses give their data sources through GetViews, and both ToString and callers
 * read the first composition view from it. CreateResponse builds the matching response, already
 * linked back to this request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes
{
    [DataContract]
    [XmlRoot("request", Namespace = Namespace)]
    public abstract class BaseExtractRequest<T>: Common.BaseRequest where T: BaseExtractResponse, new()
    { 
        /// <summary>
        /// Hides BaseRequest.Namespace, and the XmlRoot above resolves Namespace to this value.
        /// </summary>
        public new const string Namespace = "http://contracts.example/api/composition/extract";

        [DataMember (IsRequired=true)]
        [ XmlAttribute ( AttributeName = "page-nbr") ]
        public int PageNbr { get; set; }

        [ XmlAttribute ( AttributeName = "page-length") ]
        [DataMember (IsRequired=true)]
        public int PageLength { get; set; }

        /// <summary>
        /// Copies only Version and the back-reference to the new response; PageNbr and PageLength
        /// are not copied.
        /// </summary>
        public virtual T CreateResponse()
        {
            var result = new T();
            result.Version = base.Version;
            result.Request= this;

            return result;
        }
        public static Type ResponseType
        {
            get
            {
                return typeof (T);
            }
        }

        /// <summary>
        /// By default this yields nothing, so ToString prints "no composition view" unless a
        /// subclass overrides it.
        /// </summary>
        public virtual IEnumerable <T0> GetViews <T0> ()  where T0 : DataSource
        {
            yield break;
        }

        public override string ToString()
        {
            var sb = new StringBuilder ();

            var theView = GetViews <CompositionView> ().FirstOrDefault ();

            if (theView != null)
            { 
                sb.Append (" view:"); sb.Append (theView.Name ?? "<none>");
                sb.Append (" id:");   sb.Append (theView.ID);

                sb.Append (" timestamp:"); sb.Append (theView.TimeStamp??"<none>");
            }
            else
            {
                sb.Append ("no composition view");
            }
            return sb.ToString ();
        }
    }
}
