/*
 * A plain data record that links a visualization and an entity name to a file import definition
 * id, with a file name filter and location. Both constructors set the record's own id to -1, while
 * VisualizationId stays 0.
 */
namespace TALLENEX.GalveVo.Framework.Visualization3D
{
    public class VisualizationFileImportDefinition
    {
        public long VisualizationFileImportDefinitionId { get; set; }

        public int VisualizationId { get; set; }

        public string EntityName { get; set; }

        public long FileImportDefinitionId { get; set; }

        public string FileNameFilter { get; set; }

        public string FileLocation { get; set; }

        public VisualizationFileImportDefinition() { VisualizationFileImportDefinitionId = -1; }

        public VisualizationFileImportDefinition(string entityName, long fileImportDefinitionId)
        {
            VisualizationFileImportDefinitionId = -1;
            EntityName = entityName;
            FileImportDefinitionId = fileImportDefinitionId;
        }
    }
}
