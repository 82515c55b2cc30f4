/*
 * Holds a visualization's header fields, inherited from VisualizationView, together with three
 * in-memory lists: display columns, cell values and file import definitions. The lookup methods
 * filter the column and value lists by entity name with LINQ. They return new lists, so adding to
 * or removing from a result leaves the stored list unchanged, although the items themselves are
 * shared. The file import list is only exposed while IsDataInput is true.
 */
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.GalveVo.Framework.Visualization3D
{
    public class Visualization : VisualizationView
    {
        #region properties

        /// <summary>
        /// The lists start empty, so the getters return non-null until a setter assigns null.
        /// </summary>
        private List<VisualizationColumn> _visualizationColumns =
            new List<VisualizationColumn>();

        private List<VisualizationValue> _visualizationValues =
            new List<VisualizationValue>();
        private List<VisualizationFileImportDefinition> _visualizationFileImportDefinitions =
            new List<VisualizationFileImportDefinition>();

        #endregion // properties

        #region constructor methods

        /// <summary>
        /// Initializes a new instance of the <see cref="Visualization"/> class.
        /// </summary>
        public Visualization()
        {
        }

        public Visualization(int visualizationId,
            string name,
            string entityName,
            string schemaName,
            bool isSource,
            bool isDataEntry)
        {
            // Sets the inherited properties directly. VisualizationView's constructor takes
            // isSource before schemaName, so forwarding these arguments to it would need that pair
            // swapped.
            VisualizationId = visualizationId;
            VisualizationName = name;
            EntityName = entityName;
            SchemaName = schemaName;
            IsSource = isSource;
            IsDataInput = isDataEntry;
        }

        /// <summary>
        /// Chains to the six-argument constructor with VisualizationId -1 and IsDataInput false.
        /// </summary>
        public Visualization(string name,
            string entityName,
            string schemaName,
            bool isSource)
            : this(-1, name, entityName, schemaName, isSource, false)
        {
        }

        /// <summary>
        /// Same as the four-argument form, with VisualizationId -1, but passes isDataEntry through
        /// to IsDataInput.
        /// </summary>
        public Visualization(string name, string entityName, string schemaName, bool isSource, bool isDataEntry)
            : this(-1, name, entityName, schemaName, isSource, isDataEntry)
        {
        }


        #endregion // constructor methods

        public List<VisualizationColumn> VisualizationColumns
        {
            get { return _visualizationColumns; }
            set { _visualizationColumns = value; }
        }

        public List<VisualizationValue> VisualizationValues
        {
            get { return _visualizationValues; }
            set { _visualizationValues = value; }
        }

        public List<VisualizationFileImportDefinition> VisualizationFileImportDefinitions
        {
            get {
                // When IsDataInput is false, each read returns a fresh empty list, so anything
                // added to it is lost. The setter still stores its value, which becomes visible
                // once IsDataInput is true.
                if (!IsDataInput)
                    return new List<VisualizationFileImportDefinition>();
                else 
                return _visualizationFileImportDefinitions; }
            set { _visualizationFileImportDefinitions = value; }
        }

        public List<VisualizationColumn> GetColumnsForEntity(string entityName)
        {
            // Uses exact, case-sensitive string equality. A null entityName matches columns whose
            // EntityName is null, and no match yields an empty list.
            return _visualizationColumns.Where(c => c.EntityName == entityName).ToList();
        }

        public List<VisualizationValue> GetValuesForEntity(string entityName)
        {
            return _visualizationValues.Where(v => v.EntityName == entityName).ToList();
        }

        public VisualizationColumn GetColumn(string entityName, string attributeLabel)
        {
            // Returns null when nothing matches. If several columns share the same entity and
            // label, the earliest in list order wins.
            return _visualizationColumns.Where(c => c.EntityName == entityName && c.AttributeLabel == attributeLabel).FirstOrDefault();
        }
    }
}
