/*
 * A request for a composition's attributes that names its view by flat id, name and timestamp
 * fields instead of a views array. GetViews turns those fields into a single CompositionView, and
 * this is what the inherited ToString prints.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes;

namespace TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes
{
    [DataContract(Namespace="http://contracts.example/api/composition/extract/getAttributesRequest",Name = "request")]
    public class GetAttributesRequest : CompositionExtract.DataTypes.BaseExtractRequest <GetAttributesResponse>
    {
        [ DataMember (IsRequired=false) ]
        [ XmlAttribute (AttributeName="composition-view-id") ]
        public long  CompositionViewID { get; set; }

        [ DataMember (IsRequired=true) ]
        [ XmlAttribute (AttributeName="composition-name") ]
        public string CompositionName { get; set; }

        [ DataMember (IsRequired=false) ]
        [ XmlAttribute (AttributeName="timestamp") ]
        public string TimeStamp { get; set; }

        /// <summary>
        /// The check is for the exact type, so asking for DataSource yields nothing. Each call
        /// builds a new view, and the cast goes through object because T is unconstrained.
        /// </summary>
        public override IEnumerable <T> GetViews <T>() 
        {
            if
            (
                typeof (T) == typeof (CompositionView)
            )
            {
                var compositionView = new CompositionView () 
                {
                    ID = CompositionViewID,
                    Name = CompositionName,
                    TimeStamp = TimeStamp
                };

                yield return (T) ((object) compositionView);
            }
        }

        public override string ToString()
        {
            return "GetAttributesRequest " + base.ToString ();
        }
    }
}
