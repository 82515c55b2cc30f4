/*
 * Pairs a find request with its response. The request holds a list of data sources and a where
 * clause, and its GetViews override filters that list by runtime type, which in turn feeds the
 * inherited ToString. The KnownType entries let DataContractSerializer resolve the concrete
 * subtypes that travel in base-typed members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes;

namespace TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes
{
    /// <summary>
    /// The XmlRoot namespace here is the general response namespace, not the extract namespace used
    /// by BaseExtractResponse.
    /// </summary>
    [ KnownType (typeof (FindDataRequest)) ]
    [ KnownType (typeof (MatchSet)) ]
    [ KnownType (typeof (CompositionView)) ]
    [ DataContract (Namespace="http://contracts.example/api/response/findDataResponse",Name="response") ]
    [ XmlRoot ("response", Namespace = "http://contracts.example/api/response") ]
    public class FindDataResponse : CompositionExtract.DataTypes.BaseExtractResponse
    {
    }

    [ KnownType (typeof (MatchSet)) ]
    [ KnownType (typeof (CompositionView)) ]
    [ DataContract (Namespace="http://contracts.example/api/composition/extract/findDataRequest",Name="request") ]
    [ XmlRoot ("request", Namespace = CompositionExtract.DataTypes.BaseExtractRequest<FindDataResponse>.Namespace ) ]
    public class FindDataRequest : DataTypes.BaseExtractRequest <FindDataResponse>
    {
        /// <summary>
        /// XmlSerializer maps only CompositionView to an item element name ("composition-view")
        /// inside "views".
        /// </summary>
        [ DataMember ]
        [ XmlArray (ElementName="views") ]
        [ XmlArrayItem (typeof (CompositionView), ElementName="composition-view") ]
        public DataSource[] Views { get; set; }

        [ DataMember ]
        [ XmlElement (ElementName="where") ]
        public Where WhereClause { get; set; }

        /// <summary>
        /// A null Views yields nothing, and null entries are skipped because `null is T` is false;
        /// for example, Views = [CompositionView, MatchSet] with T = CompositionView yields only
        /// the first.
        /// </summary>
        public override IEnumerable <T> GetViews <T> ()
        {
            if (Views != null)
            {
                foreach (var view in Views)
                {
                    if (view is T)
                    {
                        yield return (T) view;
                    }
                }
            }
        }

        public override string ToString()
        {
            return "FindDataRequest " + base.ToString ();
        }
    }
}
