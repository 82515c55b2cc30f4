namespace TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Xml.Serialization;

    /// <summary>
    /// The data contract name and XML root use different namespaces, so the WCF and XML wire forms
    /// are not interchangeable.
    /// </summary>
    [DataContract(Name = "request", Namespace = "http://contracts.example/invest/composition/extract/getDataRequest")]
    [KnownType(typeof(MatchSet))]
    [KnownType(typeof(CompositionView))]
    [XmlRoot(ElementName = "request", Namespace = "http://contracts.example/invest/composition/extract")]
    public class GetDataRequest : BaseExtractRequest<GetDataResponse>
    {
        /// <summary>
        /// In XML each element is written as composition-view or match-set, according to its
        /// runtime type, all within one views array.
        /// </summary>
        [XmlArray(ElementName = "views")]
        [XmlArrayItem(typeof(CompositionView), ElementName = "composition-view")]
        [XmlArrayItem(typeof(MatchSet), ElementName = "match-set")]
        [DataMember(IsRequired = true)]
        public DataSource[] Views { get; set; }

        /// <summary>
        /// Optional filter; when null it is left out of the data contract.
        /// </summary>
        [XmlElement(ElementName = "where")]
        [DataMember(IsRequired = false)]
        public Where WhereClause { get; set; }

        /// <summary>
        /// Filters Views by runtime type using deferred iteration. For example, [view, matchSet,
        /// view] with T as MatchSet yields only the match set. A null Views yields an empty
        /// sequence.
        /// </summary>
        public override IEnumerable<T> GetViews<T>()
        {
            if (Views != null)
            {
                foreach (DataSource viewDataSource in Views)
                {
                    if (viewDataSource is T)
                        yield return (T)viewDataSource;
                }
            }
        }

        /// <summary>
        /// Prefixes the base description with the request type name.
        /// </summary>
        public override string ToString()
        {
            return "GetDataRequest " + base.ToString();
        }
    }

    /// <summary>
    /// A builder to provide <see cref="http://en.wikipedia.org/wiki/Fluent_interface"/> to the GetDataRequest
    /// </summary>
    public static class GetDataRequestBuilder
    {
        /// <summary>
        /// Creates a new request
        /// </summary>
        /// <returns></returns>
        public static GetDataRequest Create()
        {
            // Starts with Views null; the Add helpers treat null as empty.
            return new GetDataRequest();
        }

        /// <summary>
        /// Adds a column to columns array in composite-view.
        /// </summary>
        /// <param name="lhs">Composite View on which the operation is performed.</param>
        /// <param name="columns">Columns to be added in the array.</param>
        /// <returns>CompositeView with additional columns added.</returns>
        public static CompositionView Add(this CompositionView lhs, params Column[] columns)
        {
            // A null Columns array is treated as empty, so the first Add creates the array.
            List<Column> containerForColumns = new List<Column>(lhs.Columns ?? new Column[0]);
            // Adds in argument order and does not remove duplicates. For example, two existing
            // columns plus three new ones gives five.
            containerForColumns.AddRange(columns);
            // A new array replaces the old one, so earlier references to Columns no longer reflect
            // changes.
            lhs.Columns = containerForColumns.ToArray();
            // Returns the same instance so calls can be chained.
            return lhs;
        }

        /// <summary>
        /// Adds a column to columns array in composite-view.
        /// </summary>
        /// <param name="lhs">Composite View on which the operation is performed.</param>
        /// <param name="columns">Columns to be added in the array.</param>
        /// <returns>CompositeView with additional columns added.</returns>
        public static CompositionView Add(this CompositionView lhs, IEnumerable<Column> columns)
        {
            // Same as the params overload; the sequence is enumerated once here.
            List<Column> containerForColumns = new List<Column>(lhs.Columns ?? new Column[0]);
            containerForColumns.AddRange(columns);
            lhs.Columns = containerForColumns.ToArray();
            return lhs;
        }


        /// <summary>
        /// Adds a column to columns array in match-set.
        /// </summary>
        /// <param name="lhs">Match Set on which the operation is performed.</param>
        /// <param name="columns">Columns to be added in the array.</param>
        /// <returns>MatchSet with additional columns added.</returns>
        public static MatchSet Add(this MatchSet lhs, params Column[] columns)
        {
            // For a match set, a null Columns array is treated as empty.
            List<Column> containerForColumns = new List<Column>(lhs.Columns ?? new Column[0]);
            containerForColumns.AddRange(columns);
            lhs.Columns = containerForColumns.ToArray();
            return lhs;
        }

        /// <summary>
        /// Adds a column to columns array in match-set.
        /// </summary>
        /// <param name="lhs">Match Set on which the operation is performed.</param>
        /// <param name="columns">Columns to be added in the array.</param>
        /// <returns>MatchSet with additional columns added.</returns>
        public static MatchSet Add(this MatchSet lhs, IEnumerable<Column> columns)
        {
            // Same as the params overload, but takes any sequence.
            List<Column> containerForColumns = new List<Column>(lhs.Columns ?? new Column[0]);
            containerForColumns.AddRange(columns);
            lhs.Columns = containerForColumns.ToArray();
            return lhs;
        }

        /// <summary>
        /// Adds a field collection to match set.
        /// </summary>
        /// <param name="lhs">Match Set on which the operation is performed.</param>
        /// <param name="rows">An array of fields to add to the data.</param>
        /// <returns>MatchSet with data added in the form of field collection.</returns>
        public static MatchSet Add(this MatchSet lhs, Field[][] rows)
        {
            // Replaces any existing Data rather than appending to it; each inner array is one row.
            lhs.Data = rows;
            return lhs;
        }

        /// <summary>
        ///  Adds a view to the request.
        /// </summary>
        /// <param name="lhs">GetDataRequest on which the operation is to be performed.</param>
        /// <param name="views">Views to be added to the list</param>
        /// <returns>Request with additional views for getting the data.</returns>
        public static GetDataRequest Add(this GetDataRequest lhs, params CompositionView[] views)
        {
            // Existing views are kept and new ones appended, so a request can hold both
            // composition views and match sets.
            List<DataSource> viewsContainer = new List<DataSource>(lhs.Views ?? new CompositionView[0]);
            viewsContainer.AddRange(views);
            lhs.Views = viewsContainer.ToArray();
            return lhs;
        }

        /// <summary>
        /// Adds a view to the request.
        /// </summary>
        /// <param name="lhs">GetDataRequest on which the operation is to be performed.</param>
        /// <param name="matchSets">Match Sets to be added to the list</param>
        /// <returns>Request with additional views for getting the data.</returns>
        public static GetDataRequest Add(this GetDataRequest lhs, params MatchSet[] matchSets)
        {
            // Existing views of either kind are kept; match sets are appended after them.
            List<DataSource> viewsContainer = new List<DataSource>(lhs.Views ?? new MatchSet[0]);
            viewsContainer.AddRange(matchSets);
            lhs.Views = viewsContainer.ToArray();
            return lhs;
        }
    }
}
