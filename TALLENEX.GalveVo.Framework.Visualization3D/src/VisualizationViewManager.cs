/*
 * Reads visualization records, their columns and entities, and file import definitions from a
 * database through a VisualizationModelDataContext built from the connection string kept at
 * construction. Each query method opens its own context, runs a LINQ query, turns the result into
 * a list and disposes the context before returning, so calls share no state beyond the connection
 * string. The public GetAllVisualizations and GetAllDataInputVisualizations overloads pass into
 * two workers that filter on is_data_input, one also on is_source and the other by page.
 * GetFocusEntityFid works only on an object already in memory.
 */
using System.Linq;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Framework.Visualization3D
{

    /// <summary>
    /// None is zero, so a default ColumnSortOrder value is None.
    /// </summary>
    public enum ColumnSortOrder
    {
        None = 0,
        Ascending = 1,
        Descending = 2,
    }
    public class VisualizationViewManager
    {
        private readonly string _connectionString;

        public VisualizationViewManager(string connectionString)
        {
            _connectionString = connectionString;
        }
        /// <summary>
        /// Fixes dataInput to false, so only visualizations that are not data input and whose
        /// is_source equals searchSource are returned.
        /// </summary>
        public List<VisualizationView> GetAllVisualizations(bool searchSource)
        {
            return GetAllVisualizations(false, searchSource);
        }

        public List<VisualizationView> GetAllDataInputVisualizations()
        {
            return GetAllVisualizations(true, false);
        }

        public List<VisualizationView> GetAllVisualizations(int itemsPerPage, int pageNumber, out int rowCount)
        {
            return GetAllVisualizations(false, itemsPerPage, pageNumber, out rowCount);
        }

        public List<VisualizationView> GetAllDataInputVisualizations(int itemsPerPage, int pageNumber, out int rowCount)
        {
            return GetAllVisualizations(true, itemsPerPage, pageNumber, out rowCount);
        }

        /// <summary>
        /// pageNumber counts from 1: with itemsPerPage 20 and pageNumber 3, Skip passes 40 rows and
        /// Take returns rows 41 to 60. rowCount is the total of matching rows across all pages,
        /// taken by a separate count query before the page query runs.
        /// </summary>
        private List<VisualizationView> GetAllVisualizations(bool dataInput, int itemsPerPage, int pageNumber, out int rowCount)
        {
            List<VisualizationView> visualizationViews = null;
            using (VisualizationModelDataContext dc = new VisualizationModelDataContext(_connectionString))
            {
                // rowCount counts the rows in the visualizations table whose is_data_input
                // matches dataInput.
                rowCount = dc.visualizations.Count(v => v.is_data_input == dataInput);
                var data = from v in dc.visualizations
                         .Where(v => v.is_data_input == dataInput)
                         .Skip((pageNumber - 1) * itemsPerPage)
                         .Take(itemsPerPage)
                           select new VisualizationView(
                               v.visualization_id,
                               v.visualization_name,
                               v.entity_name,
                               v.is_source,
                               v.entity_schema_name,
                               v.is_data_input);
                visualizationViews = data.ToList<VisualizationView>();
            }
            return visualizationViews;
        }

        /// <summary>
        /// Both flags must match, so a row is returned only when is_source equals searchSource and
        /// is_data_input equals dataInput.
        /// </summary>
        public List<VisualizationView> GetAllVisualizations(bool dataInput, bool searchSource)
        {
            List<VisualizationView> visualizationViews = null;
            using (VisualizationModelDataContext dc = new VisualizationModelDataContext(_connectionString))
            {
                var data = from v in dc.visualizations
                           .Where(v => v.is_source == searchSource && v.is_data_input == dataInput)
                           select new VisualizationView(
                               v.visualization_id,
                               v.visualization_name,
                               v.entity_name,
                               v.is_source,
                               v.entity_schema_name,
                               v.is_data_input);
                visualizationViews = data.ToList<VisualizationView>();
            }
            return visualizationViews;

        }

        /// <summary>
        /// Returns each entity name that has a column in the given visualization, except
        /// focusEntityName, once each because of Distinct; the list is empty when no other entity
        /// has columns there.
        /// </summary>
        public List<string> GetRelatedEntitiesNamesForVisualization(int visualizationId, string focusEntityName)
        {
            List<string> re = null;
            using (VisualizationModelDataContext dc = new VisualizationModelDataContext(_connectionString))
            {
                var data = dc.visualization_columns.Where(vc =>
                           (vc.entity_name != focusEntityName) && (vc.visualization_id == visualizationId))
                           .Select(vc => vc.entity_name);

                re = data.Distinct().ToList<string>();

            }
            return re;
        }

        public List<IdNameLabel> GetVisualizationEntities(int visualizationId)
        {
            List<IdNameLabel> re = null;
            using (VisualizationModelDataContext dc = new VisualizationModelDataContext(_connectionString))
            {
                // Subquery of the column ids that belong to the visualization, used below to limit
                // the join.
                var vColumns = dc.visualization_columns
                    .Where(c => c.visualization_id == visualizationId)
                    .Select(c => c.visualization_column_id)
                    .Distinct();
                // Joins columns to entities by entity_name, so one IdNameLabel is produced per
                // matching column; an entity with several columns appears several times, since no
                // Distinct is applied here.
                var data = from vc in dc.visualization_columns
                           join e in dc._entities
                           on vc.entity_name equals e.entity_name
                           where vColumns.Contains(vc.visualization_column_id)
                           select new IdNameLabel(e.entity_id, e.entity_name, e.entity_label);

                re = data.ToList<IdNameLabel>();
            }
            return re;
        }

        public List<IdNameLabel> GetFileImportDefinitions()
        {
            List<IdNameLabel> fidIdNames = null;
            using (VisualizationModelDataContext dc = new VisualizationModelDataContext(_connectionString))
            {
                var sqlQ = dc.File_Import_Definitions
                    .Select(f => new
                    {
                        FidId = f.file_import_definition_id,
                        FidName = f.file_import_definition_name,
                        Location = f.File_location.location_name,
                        FidFilter = f.file_name_filter
                    });
                // The filter runs in memory after ToList because Directory.Exists checks the local
                // file system and cannot run in the database; it keeps definitions whose location
                // folder exists and whose file name filter contains a '*' wildcard.
                var fidsFilterd = sqlQ.ToList().Where(f =>
                {
                    return System.IO.Directory.Exists(f.Location) && f.FidFilter.Contains('*');
                });

                // A fixed entry with id -1 named "None" is always placed first, so the returned
                // list is never empty even when no definition passes the filter.
                fidIdNames = new List<IdNameLabel>() { new IdNameLabel(-1, "None", "None") };
                fidIdNames.AddRange(fidsFilterd.Select(f => new IdNameLabel(f.FidId, f.FidName, f.FidName)));
            }
            return fidIdNames;
        }

        /// <summary>
        /// Both out values stay null when no definition has the given id.
        /// </summary>
        public void GetFileImportDefinitionById(long fidId, out string fileLocation, out string fileNameFilter)
        {
            fileNameFilter = null;
            fileLocation = null;
            using (VisualizationModelDataContext dc = new VisualizationModelDataContext(_connectionString))
            {
                File_Import_Definition definition = dc.File_Import_Definitions
                    .FirstOrDefault(f => f.file_import_definition_id == fidId);

                if (definition == null) return;

                fileNameFilter = definition.file_name_filter;
                // The location name is read through the File_location relation while the context
                // is still open, before it is disposed.
                fileLocation = definition.File_location.location_name;

            }
        }

        /// <summary>
        /// Returns the import definition whose EntityName equals the visualization's own
        /// EntityName, or null when vis or its definition list is null, the list is empty, or no
        /// entry matches.
        /// </summary>
        public VisualizationFileImportDefinition GetFocusEntityFid(Visualization vis)
        {
            if (vis == null || vis.VisualizationFileImportDefinitions == null || vis.VisualizationFileImportDefinitions.Count == 0) return null;
            return vis.VisualizationFileImportDefinitions.Where(f => f.EntityName == vis.EntityName).FirstOrDefault();
        }

    }
}
