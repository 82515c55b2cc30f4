namespace TALLENEX.GalveVo.Framework.Visualization3D
{
    /// <summary>
    /// View for listing visualization domain objects
    /// </summary>
    public class VisualizationView
    {
        #region properties
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public int VisualizationId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string VisualizationName { get; set; }

        /// <summary>
        /// Gets or sets the name of the entity.
        /// </summary>
        /// <value>The name of the entity.</value>
        public string EntityName { get; set; }

        /// <summary>
        /// True when the view is marked as a source; set by both constructors.
        /// </summary>
        public bool IsSource { get; set; }

        public string SchemaName { get; set; }

        public bool IsDataInput { get; set; }

        public int Id { get; set; }

        public int ParentId { get; set; }

        #endregion // properties

        #region Constructor methods

        /// <summary>
        /// Parameterless constructor leaves every property at its default, so ids are zero rather
        /// than -1.
        /// </summary>
        public VisualizationView()
        {
        }

        /// <summary>
        /// The last argument sets IsDataInput; Id and ParentId are never set here and stay zero.
        /// </summary>
        public VisualizationView(
            int visualizationId,
            string visualizationName,
            string entityName,
            bool isSource,
            string schemaName,
            bool isDataEntity)
        {
            VisualizationId = visualizationId;
            VisualizationName = visualizationName;
            EntityName = entityName;
            IsSource = isSource;
            SchemaName = schemaName;
            IsDataInput = isDataEntity;
        }

        #endregion // constructor methods
    }
}
