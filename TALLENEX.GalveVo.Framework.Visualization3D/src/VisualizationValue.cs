using System;

namespace TALLENEX.GalveVo.Framework.Visualization3D
{
    /// <summary>
    /// One cell of a view: RowId groups cells into a row and AttributeName names the field.
    /// </summary>
    public class VisualizationValue
    {
        public int VisualizationValueId { get; set; }
        public int VisualizationColumnId { get; set; }
        public int RowId { get; set; }
        public string EntityName { get; set; }
        public string AttributeName { get; set; }
        public string Value { get; set;  }

        #region constructor methods
        public VisualizationValue() { }
    
        /// <summary>
        /// Initializes a new instance of the <see cref="VisualizationValue"/> class.
        /// </summary>
        /// <param name="rowId">The row id place holder for each entity.</param>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="value">The value.</param>
        public VisualizationValue(int rowId, string entityName, string attributeName, string value)
        {
            // An empty name is rejected too, but still reported as ArgumentNullException.
            if (string.IsNullOrEmpty(attributeName)) { throw new ArgumentNullException("attributeName"); }

            // -1 ids mark a value not yet stored or linked to a column.
            VisualizationValueId = -1;
            VisualizationColumnId = -1;
            RowId = rowId;
            AttributeName = attributeName;
            EntityName = entityName;
            Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualizationValue"/> class.
        /// </summary>
        /// <param name="rowId">The row id place holder for each entity.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="value">The value.</param>
        public VisualizationValue(int rowId, string attributeName, string value)
            : this(rowId, null, attributeName, value)
        { }

        #endregion // constructor methods
    }
}
