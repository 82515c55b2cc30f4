using System;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;

namespace TALLENEX.GalveVo.Framework.Visualization3D
{
    /// <summary>
    /// Represents a display column for the visualization.
    /// </summary>
    public class VisualizationColumn : IEquatable<VisualizationColumn>
    {

        public int VisualizationColumnId { get; set; }

        public int VisualizationId { get; set; }

        public string EntityName { get; set; }

        public string AttributeName { get; set; }

        public string AttributeLabel { get; set; }

        public string AttributeGroup { get; set; }

        public int Order { get; set; }

        public ColumnSortOrder ColumnSort { get; set; }

        public DataTypeEnum DataType { get; set; }

        public string DataFormat { get; set; }

        public bool Search { get; set; }

        #region constructor methods

        public VisualizationColumn() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualizationColumn"/> class.
        /// </summary>
        /// <param name="entityName">Name of the entity object that the display column is associated with.</param>
        /// <param name="attributeName">Name of the field that will be displayed.</param>
        /// <param name="attributeLabel">The label for the field that will be rendered in the header part of the display.</param>
        /// <param name="attributeGroup">Entity name of the entity that the field is associated with.</param>
        /// <param name="order">The order the field will be displayed.</param>
        /// <param name="columnSort">Lists sorting options for columns.</param>
        /// <param name="dataType">The data type of the column.</param>
        /// <param name="search">Specifies whether the column is able to be searched.</param>
        public VisualizationColumn(string entityName, string attributeName, string attributeLabel, string attributeGroup, 
            int order, ColumnSortOrder columnSort, DataTypeEnum dataType, bool search)
            : this(entityName, attributeName, attributeLabel, attributeGroup, order, columnSort, dataType, null, search)
        {
        }

        public VisualizationColumn(string entityName, string attributeName, string attributeLabel, string attributeGroup, 
            int order, ColumnSortOrder columnSort, DataTypeEnum dataType, string dataFormat, bool search)
        {
            // -1 in both ids marks a column not yet saved and not yet tied to a view.
            VisualizationColumnId = -1;
            VisualizationId = -1;

            EntityName = entityName;
            AttributeName = attributeName;
            AttributeGroup = attributeGroup;
            AttributeLabel = attributeLabel;
            Order = order;
            ColumnSort = columnSort;
            DataFormat = dataFormat;
            DataType = dataType;
            Search = search;
        }

        #endregion //constructor methods



        #region IEquatable<VisualizationColumn> Members

        /// <summary>
        /// AttributeLabel, ColumnSort and Search are left out, so columns differing only in these
        /// compare equal. GetHashCode and Equals(object) are not overridden, so hashed collections
        /// and object-typed comparisons still use reference identity.
        /// </summary>
        public bool Equals(VisualizationColumn other)
        {
            if (other == null)
            {
                return false;
            }

            // Ids take part, so an unsaved column (-1) never equals its saved copy.
            if (VisualizationColumnId == other.VisualizationColumnId
                && AttributeName == other.AttributeName
                && EntityName == other.EntityName
                && AttributeGroup == other.AttributeGroup
                && VisualizationId == other.VisualizationId
                && Order == other.Order
                && DataFormat == other.DataFormat
                && DataType == other.DataType)
                return true;

            return false;
        }

        #endregion
    }
}
