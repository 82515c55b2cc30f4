/*
 * Loads, saves and deletes visualization definitions through a LINQ to SQL data context, and
 * builds and runs SQL searches over entities described by DDL metadata. Loading maps the
 * visualization row, its columns, its values and its file import links into contract model
 * objects. Saving writes the header first so that its stored id can be stamped onto columns and
 * file import links. Searching turns each row of the visualization's values into a SELECT with
 * match criteria, joins these with UNION, and wraps the result in an ORDER BY or a row_number
 * page. Entity metadata comes from a lazily created DDLObjectManager that every call on one
 * instance shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TALLENEX.TM.Utilities.QueryBuilder.Expression;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.TM.Utilities.QueryBuilder;
using TALLENEX.TM.Utilities.Extensions;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.TM.Framework.DDL;
using IColumn = TALLENEX.TM.Utilities.QueryBuilder.IColumn;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;
using SelectQueryExpression = TALLENEX.TM.Framework.DDL.QueryBuilder.SelectQueryExpression;

namespace TALLENEX.GalveVo.Framework.Visualization3D
{
    public partial class VisualizationManager
    {
        /// <summary>
        /// Connection string for the visualization data context only; searches run against
        /// DDLService's default connection instead.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Backing field for ObjectManager, created on first use and then reused for every entity
        /// lookup on this instance.
        /// </summary>
        private DDLObjectManager _objectManager;

        public VisualizationManager(string connectionString)
        {
            _connectionString = connectionString;
        }

        #region Public methods

        /// <summary>
        /// Returns null when no visualization row has the id. Otherwise it builds the full model
        /// while the data context is still open, because the mapping follows navigation properties
        /// that load through that context.
        /// </summary>
        public Visualization GetVisualization(int visualizationId)
        {
            Visualization visualization = null;

            using (var dc = new VisualizationModelDataContext(_connectionString))
            {
                var vis = (from v in dc.visualizations
                           where v.visualization_id == visualizationId
                           select v).FirstOrDefault();

                if (vis != null)
                {
                    visualization = GetVisualization(dc, vis);
                }
            }

            return visualization;
        }

        /// <summary>
        /// A null view gives null; otherwise only the view's VisualizationId is used, so this is a
        /// fresh database read.
        /// </summary>
        public Visualization GetVisualization(VisualizationView visualizationView)
        {
            if (visualizationView == null)
            {
                return null;
            }
            
            return GetVisualization(visualizationView.VisualizationId);
        }

        /// <summary>
        /// Each column's label is looked up in entity metadata using the column's own entity name
        /// with the visualization's schema and source flag. Values are selected through their
        /// column's visualization_id, so a value belongs to this visualization only by way of its
        /// column. File import links also copy the location name and file filter from the linked
        /// import definition.
        /// </summary>
        private Visualization GetVisualization(VisualizationModelDataContext dc, visualization vis)
        {
            var visualization = new Visualization(vis.visualization_id, vis.visualization_name, vis.entity_name,
                                                  vis.entity_schema_name, vis.is_source, vis.is_data_input);

            foreach (var viscol in vis.visualization_columns)
            {
                visualization.VisualizationColumns.Add(GetVisualizationColumn(viscol, GetEntity(viscol.entity_name, vis.entity_schema_name, vis.is_source)));
            }

            foreach (var vv in dc.visualization_values.Where(v => v.visualization_column.visualization_id == vis.visualization_id))
            {
                visualization.VisualizationValues.Add(GetVisualizationValue(vv));
            }

            foreach (var vfid in dc.visualization_fids.Where(f => f.visualization_id == vis.visualization_id))
            {
                visualization.VisualizationFileImportDefinitions.Add(new VisualizationFileImportDefinition(vfid.entity_name, vfid.file_import_definition_id)
                {
                    VisualizationFileImportDefinitionId = vfid.visualization_fid_id,
                    VisualizationId = vfid.visualization_id,
                    FileLocation = vfid.File_Import_Definition.File_location.location_name,
                    FileNameFilter = vfid.File_Import_Definition.file_name_filter
                });
            }

            return visualization;
        }

        /// <summary>
        /// Updates the row whose id matches the model, or inserts a new one after rejecting a
        /// duplicate name. Returns the stored visualization_id and also writes it back to the
        /// model. File import links are replaced only for data-input visualizations.
        /// </summary>
        public int SaveVisualization(Visualization visualization)
        {
            var visualizationId = -1;

            using (var dc = new VisualizationModelDataContext(_connectionString))
            {
                var vis = (from v in dc.visualizations
                           where v.visualization_id == visualization.VisualizationId
                           select v).FirstOrDefault();

                if (vis != null)
                {
                    vis = SetVisualization(vis, visualization);
                }
                else
                {
                    // The name check runs only for inserts, so this method does not reject
                    // renaming an existing visualization to a name already in use. The check opens
                    // its own data context.
                    if (CheckIfVisualizationNameExist(visualization))
                    {
                        throw new ArgumentException("Visualization with the given name already exists.");
                    }

                    vis = SetVisualization(vis, visualization);
                    dc.visualizations.InsertOnSubmit(vis);
                }

                // This submit gives the header row its stored id before any column, which carries
                // visualization_id, is written.
                dc.SubmitChanges();

                // Copies the id back onto the model, because the column and file-import steps
                // below read visualization.VisualizationId.
                visualizationId = visualization.VisualizationId = vis.visualization_id;

                SetVisualizationColumns(dc, visualization);
                // New columns must be in the table before UpdateVisualizationColumnsIds can find
                // them by attribute name.
                dc.SubmitChanges();
                UpdateVisualizationColumnsIds(dc, visualization);

                if (visualization.IsDataInput)
                {
                    SetVisualizationFileImportDefinition(dc, visualization);
                    dc.SubmitChanges();
                }
            }

            return visualizationId;
        }

        /// <summary>
        /// True when any visualization has the same name and the same data-input flag. A name may
        /// therefore exist once as data input and once as not.
        /// </summary>
        public bool CheckIfVisualizationNameExist(Visualization visualization)
        {
            var exists = false;
            
            using (var dc = new VisualizationModelDataContext(_connectionString))
            {
                var count = (from v in dc.visualizations
                             where v.visualization_name == visualization.VisualizationName && v.is_data_input == visualization.IsDataInput
                             select v).Count();

                exists = (count > 0) ? true : false;
            }

            return exists;
        }

        /// <summary>
        /// Resolves ids for columns still marked -1 (not yet stored). It finds the stored column
        /// with the same visualization id and attribute name and writes that id onto the model. It
        /// must run after the columns have been submitted. If two model columns share an attribute
        /// name, both get the first match.
        /// </summary>
        private static void UpdateVisualizationColumnsIds(VisualizationModelDataContext dc, Visualization visualization)
        {
            if (visualization == null || visualization.VisualizationColumns.Count == 0 || dc == null)
            {
                return; 
            }

            foreach (var column in visualization.VisualizationColumns)
            {
                if (column.VisualizationColumnId == -1)
                {
                    var tmp = (from c in dc.visualization_columns
                               where ((c.visualization_id == visualization.VisualizationId) &&
                                     (c.attribute_name == column.AttributeName))
                               select c).FirstOrDefault();

                    if (tmp != default(visualization_column))
                    {
                        column.VisualizationColumnId = tmp.visualization_column_id; 
                    }
                }
            }
        }

        /// <summary>
        /// Replaces all file import links of the visualization. The old rows are deleted and each
        /// non-null definition is inserted anew, both in the caller's next submit. When the model
        /// has no definitions the method returns early, so the stored links are kept as they are.
        /// </summary>
        private static void SetVisualizationFileImportDefinition(VisualizationModelDataContext dc, Visualization visualization)
        {
            if (visualization == null || visualization.VisualizationFileImportDefinitions.Count == 0 || dc == null)
            {
                return;
            }

            dc.visualization_fids.DeleteAllOnSubmit(dc.visualization_fids.Where(vf => vf.visualization_id == visualization.VisualizationId));

            foreach (var vfid in visualization.VisualizationFileImportDefinitions)
            {
                if (vfid != null)
                {
                    var tmpVfid = new visualization_fid();

                    tmpVfid.visualization_id = visualization.VisualizationId;
                    tmpVfid.entity_name = vfid.EntityName;
                    tmpVfid.file_import_definition_id = vfid.FileImportDefinitionId;
                
                    dc.visualization_fids.InsertOnSubmit(tmpVfid);
                }
            }
        }

        /// <summary>
        /// Same pattern as UpdateVisualizationColumnsIds, for values marked -1: it takes the id of
        /// the first stored value with the same column id. It returns early when the visualization
        /// has no columns.
        /// </summary>
        private static void UpdateVisualizationValuesIds(VisualizationModelDataContext dc, Visualization visualization)
        {
            if (visualization == null || visualization.VisualizationColumns.Count == 0 || dc == null)
            {
                return; 
            }

            foreach (var value in visualization.VisualizationValues)
            {
                if (value.VisualizationValueId == -1)
                {
                    var tmp = (from v in dc.visualization_values
                               where v.visualization_column_id == value.VisualizationColumnId
                               select v).FirstOrDefault();

                    if (tmp != default(visualization_value))
                    {
                        value.VisualizationValueId = tmp.visualization_value_id;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when no row has the model's id. Otherwise it queues deletion of the file
        /// import links and then of the header, and applies both in one submit.
        /// </summary>
        public void DeleteVisualization(Visualization visualization)
        {

            using (var dc = new VisualizationModelDataContext(_connectionString))
            {
                var vis = (from v in dc.visualizations
                           where v.visualization_id == visualization.VisualizationId
                           select v).FirstOrDefault();

			    if (vis != null)
                {
                    dc.visualization_fids.DeleteAllOnSubmit(dc.visualization_fids.Where(v => v.visualization_id == visualization.VisualizationId));
                    dc.visualizations.DeleteOnSubmit(vis);
				    dc.SubmitChanges();
			    }
            }
        }

        /// <summary>
        /// Unpaged search over the focus entity. When no search SQL can be built, it returns a
        /// table shaped from the visualization's own columns and values instead of querying. That
        /// happens when GetEntity gives null, no column belongs to the entity, or no value row has
        /// a non-empty value. The ORDER BY has its table prefixes removed so it can name columns of
        /// the outer "search" alias.
        /// </summary>
        public DataTable Search(Visualization visualization)
        {
            if (visualization == null)
            {
                return null;
            }

            var fes = GetFocusEntitySearchSelect(visualization);

            if (string.IsNullOrEmpty(fes))
            {
                return GetEmptyTable(visualization, visualization.EntityName);
            }
            
            var sql = GetFocusEntitySelectStatement(fes, GetFocusEntitySearchOrder(visualization, true));

            if (string.IsNullOrEmpty(sql))
            {
                return null;
            }
            
            // Runs against the DDL default connection, not the connection string this manager was
            // built with.
            using (var ds = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            {
                return ds.ExecuteQuery(sql); 
            }
        }

        /// <summary>
        /// Same as the unpaged search above, limited to rows mapped from a source entity in the
        /// given schema. The int id widens to the long overload of GetFocusEntitySearchSelect.
        /// </summary>
        public DataTable Search(Visualization visualization, int schemaId)
        {
            if (visualization == null)
            {
                return null;
            }

            var fes = GetFocusEntitySearchSelect(visualization, schemaId);

            if (string.IsNullOrEmpty(fes))
            {
                return GetEmptyTable(visualization, visualization.EntityName);
            }
            
            var sql = GetFocusEntitySelectStatement(fes, GetFocusEntitySearchOrder(visualization, true));

            if (string.IsNullOrEmpty(sql))
            {
                return null;
            }

            using (var ds = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            {
                return ds.ExecuteQuery(sql);
            }
        }

        /// <summary>
        /// Paged search limited to one source schema. The union is passed on unordered, and the
        /// ordering goes inside row_number. With no sort columns the order is empty and PageSearch
        /// returns null. rowCount is the total across all pages.
        /// </summary>
        public DataTable Search(Visualization visualization, long schemaId, int itemsPerPage, int pageNumber, out int rowCount)
        {
            rowCount = 0;

            if (visualization == null)
            {
                return null;
            }

            var fes = GetFocusEntitySearchSelect(visualization, schemaId);
            if (string.IsNullOrEmpty(fes))
            {
                return GetEmptyTable(visualization, visualization.EntityName);
            }

            var sql = GetFocusEntitySelectStatement(fes, null);

            if (string.IsNullOrEmpty(sql))
            {
                return null;
            }

            var order = GetFocusEntitySearchOrder(visualization, true);

            return PageSearch(visualization, visualization.EntityName, sql, order, itemsPerPage, pageNumber, out rowCount);
        }

        /// <summary>
        /// Same paging as the overload above, without the schema restriction.
        /// </summary>
        public DataTable Search(Visualization visualization, int itemsPerPage, int pageNumber, out int rowCount)
        {
            rowCount = 0;

            if (visualization == null)
            {
                return null;
            }

            var fes = GetFocusEntitySearchSelect(visualization);
            if (string.IsNullOrEmpty(fes))
            {
                return GetEmptyTable(visualization, visualization.EntityName);
            }

            var sql = GetFocusEntitySelectStatement(fes, null);

            if (string.IsNullOrEmpty(sql))
            {
                return null;
            }

            var order = GetFocusEntitySearchOrder(visualization, true);

            return PageSearch(visualization, visualization.EntityName, sql, order, itemsPerPage, pageNumber, out rowCount);
        }        

        /// <summary>
        /// Fetches rows of a related child entity whose relationship attribute equals id. It
        /// returns null, not an empty table, when the SQL cannot be built.
        /// </summary>
        public DataTable Search(Visualization visualization, string relatedEntityName, string id)
        {
            if (visualization == null)
            {
                return null;
            }

            var res = GetRelatedEntitySearchSelect(visualization, relatedEntityName, id);

            if (string.IsNullOrEmpty(res))
            {
                return null;
            }

            using (var ds = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            {
                return ds.ExecuteQuery(res);
            }
        }

        /// <summary>
        /// Paged form of the related search, ordered by the related entity's first primary key
        /// attribute label.
        /// </summary>
        public DataTable Search(Visualization visualization, string relatedEntityName, string id, int itemsPerPage, int pageNumber, out int rowCount)
        {
            rowCount = 0;

            if (visualization == null)
            {
                return null;
            }

            var search = GetRelatedEntitySearchSelect(visualization, relatedEntityName, id);

            if (string.IsNullOrEmpty(search))
            {
                return null;
            }

            var order = GetRelatedEntitySearchOrder(visualization, relatedEntityName);

            return PageSearch(visualization, relatedEntityName, search, order, itemsPerPage, pageNumber, out rowCount);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Created on first read and cached for the life of this instance, so entity metadata is
        /// loaded once per manager.
        /// </summary>
        public DDLObjectManager ObjectManager
        {
            get
            {
                if (_objectManager == null)
                    _objectManager = new DDLObjectManager();

                return _objectManager;
            }
        }

        /// <summary>
        /// Entity and attribute names come from the value's column row, because the value row
        /// itself holds only the column id.
        /// </summary>
        private static VisualizationValue GetVisualizationValue(visualization_value vv)
        {
            return new VisualizationValue()
                       {
                           VisualizationValueId = vv.visualization_value_id,
                           VisualizationColumnId = vv.visualization_column_id,
                           RowId = vv.visualization_row_id,
                           EntityName = vv.visualization_column.entity_name,
                           AttributeName = vv.visualization_column.attribute_name,
                           Value = vv.value
                       };
        }

        /// <summary>
        /// A null column_sort maps to enum value 0, and a null column_search maps to false. The
        /// attribute label is read from focusEntity by attribute name, so that attribute must exist
        /// in the entity metadata.
        /// </summary>
        private static VisualizationColumn GetVisualizationColumn(visualization_column viscol, Entity focusEntity)
        {
            return new VisualizationColumn()
            {
                VisualizationColumnId = viscol.visualization_column_id,
                VisualizationId = viscol.visualization_id,
                AttributeName = viscol.attribute_name,
                AttributeLabel = (focusEntity.Attributes)[viscol.attribute_name].AttributeLabel,
                AttributeGroup = viscol.attribute_group,
                EntityName = viscol.entity_name,
                Order = viscol.column_order,
                ColumnSort = (ColumnSortOrder)(viscol.column_sort.HasValue ? viscol.column_sort.Value : 0),
                DataType = (ContractModel.Metadata.DataTypeEnum)viscol.column_data_type,
                DataFormat = viscol.column_data_format,
                Search = viscol.column_search.HasValue ? viscol.column_search.Value : false
            };
        }

        /// <summary>
        /// Brings stored columns in line with the model, where an id of -1 marks a column not yet
        /// stored. Stored columns of this visualization whose id is absent from the model are
        /// deleted. Stored columns still present are overwritten when any field differs. New
        /// columns are queued for insert with the model's visualization id. A null or empty column
        /// list returns early, so no column is deleted in that case. Nothing is submitted here.
        /// </summary>
        private static void SetVisualizationColumns(VisualizationModelDataContext dc, Visualization visualization)
        {
            if (visualization == null)
            {
                return; 
            }

            if (visualization.VisualizationColumns == null || visualization.VisualizationColumns.Count == 0)
            {
                return; 
            }

            // Deferred query over the in-memory list; it is evaluated inside the delete filter
            // below and supplies the ids to keep.
            var existingIds = from vc in visualization.VisualizationColumns
                              where vc.VisualizationColumnId != -1
                              select vc.VisualizationColumnId;

            dc.visualization_columns.DeleteAllOnSubmit(dc.visualization_columns.Where(vc => (existingIds.Contains(vc.visualization_column_id) == false) && 
                                                                                            (vc.visualization_id == visualization.VisualizationId)));

            foreach (var column in from vc in visualization.VisualizationColumns where vc.VisualizationColumnId != -1 select vc)
            {
                var col = (from vc in dc.visualization_columns
                           where vc.visualization_column_id == column.VisualizationColumnId
                           select vc).FirstOrDefault();

                if (col != null)
                {
                    // Fields are written only when at least one differs, so unchanged columns are
                    // left untouched.
                    if ((column.VisualizationId != col.visualization_id) ||

                        (column.EntityName != col.entity_name) ||

                        (column.AttributeName != col.attribute_name) ||

                        (column.AttributeGroup != col.attribute_group) ||

                        (column.Order != col.column_order) ||

                        (((int)column.ColumnSort) != col.column_sort) ||

                        ((int)column.DataType != col.column_data_type) ||

                        (column.DataFormat != col.column_data_format) ||

                        (column.Search != col.column_search))
                    {
                        col.visualization_id = column.VisualizationId;
                        col.entity_name = column.EntityName;
                        col.attribute_name = column.AttributeName;
                        col.attribute_group = column.AttributeGroup;
                        col.column_order = column.Order;
                        col.column_sort = (int)column.ColumnSort;
                        col.column_data_type = (int)column.DataType;
                        col.column_data_format = column.DataFormat;
                        col.column_search = column.Search;
                    }
                }
            }

            // Inserted columns keep -1 on the model; UpdateVisualizationColumnsIds fills in the
            // stored id after the submit.
            var newColumns = from vc in visualization.VisualizationColumns where vc.VisualizationColumnId == -1 select vc;

            foreach (var column in newColumns)
            {
                column.VisualizationId = visualization.VisualizationId;
                dc.visualization_columns.InsertOnSubmit(GetVisualizationColumn(column));
            }
        }

        /// <summary>
        /// Brings stored values in line with the model in the same way SetVisualizationColumns does
        /// for columns, finding a visualization's values through a join to their columns. A new
        /// value takes the id of the model column with the same attribute name, so column ids must
        /// already be resolved. New values whose attribute has no column are not inserted.
        /// </summary>
        private void SetVisualizationValues(VisualizationModelDataContext dc, Visualization visualization)
        {
            if (visualization == null)
            {
                return;
            }

            if (visualization.VisualizationValues == null || visualization.VisualizationValues.Count == 0)
            {
                return;
            }

            var existingIds = from vv in visualization.VisualizationValues
                              where vv.VisualizationValueId != -1
                              select vv.VisualizationValueId;

            // The join on column id, with the filter on the column's visualization_id, selects
            // this visualization's stored values whose ids the model no longer holds.
            var valsToDelete = dc.visualization_values
                                 .Join(dc.visualization_columns, vv => vv.visualization_column_id, vc => vc.visualization_column_id, (vv, vc) => new { vv, vc })
                                 .Where(h => (existingIds.Contains(h.vv.visualization_value_id) == false) &&
                                             (h.vc.visualization_id == visualization.VisualizationId)).Select(h => h.vv);


            dc.visualization_values.DeleteAllOnSubmit(valsToDelete);

            var existingValues = from vv in visualization.VisualizationValues
                                 where vv.VisualizationValueId != -1
                                 select vv;

            foreach (var value in existingValues)
            {
                var v = (from vc in dc.visualization_values
                         where vc.visualization_value_id == value.VisualizationValueId
                         select vc).FirstOrDefault();

                if (v != null)
                {
                    if ((value.VisualizationColumnId != v.visualization_column_id) ||

                        (value.RowId != v.visualization_row_id) ||

                        ((value.Value != v.value)))
                    {
                        v.visualization_column_id = value.VisualizationColumnId;
                        v.visualization_row_id = value.RowId;
                        v.value = value.Value;
                    }
                }
            }

            var newValues = from vv in visualization.VisualizationValues where vv.VisualizationValueId == -1 select vv;

            foreach (var vv in newValues)
            {
                var connectedColumn = (from c in visualization.VisualizationColumns
                                                 where c.AttributeName == vv.AttributeName
                                                 select c).FirstOrDefault();

                if (connectedColumn != null)
                {
                    vv.VisualizationColumnId = connectedColumn.VisualizationColumnId;

                    dc.visualization_values.InsertOnSubmit(GetVisualizationValue(vv));
                }
            }
        }

        /// <summary>
        /// Maps a model column to a new row object that the data context is not yet tracking; here
        /// it is used only for inserts.
        /// </summary>
        private static visualization_column GetVisualizationColumn(VisualizationColumn vc)
        {
            return new visualization_column()
                       {
                           visualization_column_id = vc.VisualizationColumnId,
                           visualization_id = vc.VisualizationId,
                           entity_name = vc.EntityName,
                           attribute_name = vc.AttributeName,
                           attribute_group = vc.AttributeGroup,
                           column_order = vc.Order,
                           column_sort = (int)vc.ColumnSort,
                           column_data_type = (int)vc.DataType,
                           column_data_format = vc.DataFormat,
                           column_search = vc.Search
                       };
        }

        /// <summary>
        /// Only the ids, row id and value are stored; entity and attribute names are not part of
        /// the value row.
        /// </summary>
        private static visualization_value GetVisualizationValue(VisualizationValue vv)
        {
            return new visualization_value()
                       {
                           visualization_value_id = vv.VisualizationValueId,
                           visualization_column_id = vv.VisualizationColumnId,
                           visualization_row_id = vv.RowId,
                           value = vv.Value
                       };
        }

        /// <summary>
        /// Returns null for a null model and creates a new row when vis is null. Every header
        /// field, including the id, is copied from the model.
        /// </summary>
        private static visualization SetVisualization(visualization vis, Visualization visualization)
        {
            if (visualization == null)
            {
                return null;
            }

            if (vis == null)
            {
                vis = new visualization();
            }

            vis.visualization_id = visualization.VisualizationId;
            vis.entity_name = visualization.EntityName;
            vis.entity_schema_name = visualization.SchemaName;
            vis.visualization_name = visualization.VisualizationName;
            vis.is_source = visualization.IsSource;
            vis.is_data_input = visualization.IsDataInput;
            return vis;
        }

        #region Search

        /// <summary>
        /// Source visualizations look up the entity in the named source schema. All others use the
        /// LDM entities, where the schema name plays no part.
        /// </summary>
        private Entity GetEntity(string entityName, string schemaName, bool isSource)
        {
            Entity entity = null;
            DDLObjectManager manager = ObjectManager;

            if (isSource)
            {
                entity = manager.SourceSchemas[schemaName].Entities[entityName];
            }
            else
            {
                entity = manager.LDM.Entities[entityName];
            }

            return entity;
        }

        /// <summary>
        /// Returns the entity's external reference attribute, followed by the visualization's
        /// columns of that entity in model order. The reference attribute is excluded from the
        /// column scan so that it appears only once. When the visualization has no other column for
        /// the entity, the list is empty, and callers treat that as nothing to query.
        /// </summary>
        private static List<Attribute> GetFields(Visualization visualization, Entity entity)
        {
            var fields = new List<Attribute>();
            var columns = from c in visualization.VisualizationColumns
                          where c.EntityName == entity.EntityName && c.AttributeName != entity.ExternalReferenceAttribute.AttributeName
                          select c;

            if (columns.Count() > 0)
            {
                fields.Add(entity.ExternalReferenceAttribute);

                foreach (var column in columns)
                {
                    var attribute = entity.Attributes[column.AttributeName];

                    fields.Add(attribute);
                }
            }

            return fields;
        }

        /// <summary>
        /// Builds one SELECT per distinct RowId in the values. Each SELECT gets one criterion for
        /// every value of that row that has both an attribute name and a value, and the SELECTs are
        /// joined with UNION. A value that starts or ends with % becomes a LIKE match; any other
        /// value becomes an equality match.
        /// </summary>
        public string GetFocusEntitySearchSelect(Visualization visualization)
        {
            var entity = GetEntity(visualization.EntityName, visualization.SchemaName, visualization.IsSource);

            if (entity == null)
            {
                return string.Empty;
            }

            var fields = GetFields(visualization, entity);

            if (fields == null || fields.Count == 0)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            // The distinct row ids decide how many SELECTs are built; values that share a RowId
            // form one SELECT.
            var existingRows = visualization.VisualizationValues.Select(vv => vv.RowId).Distinct();

            foreach (var rowId in existingRows)
            {
                var matchColumns = from vv in visualization.VisualizationValues
                                   where vv.RowId == rowId && !string.IsNullOrEmpty(vv.AttributeName) && !string.IsNullOrEmpty(vv.Value)
                                   select vv;

                if (matchColumns.Count() == 0)
                {
                    continue;
                }

                // A fresh expression per row keeps the criteria of different rows apart.
                var focusEntity = new SelectQueryExpression(fields, entity.EntityLabel);

                foreach (var column in matchColumns)
                {
                    if (IsLikeSearch(column.Value))
                    {
                        focusEntity.AddCriteria(new MatchCriteria(entity.Attributes[column.AttributeName].ToQueryAttribute(focusEntity.FocusEntity), ComparisonOperatorType.Like, EscapeLikeSearchValue(column.Value)));                        
                    }
                    else
                    {
                        focusEntity.AddCriteria(new MatchCriteria(entity.Attributes[column.AttributeName].ToQueryAttribute(focusEntity.FocusEntity), ComparisonOperatorType.EqualTo, column.Value));
                    }
                }

                // Each SELECT is followed by " UNION ", which is seven characters long.
                sb.AppendFormat("{0} UNION ", focusEntity);
            }

            // Cuts the trailing " UNION ": "A UNION B UNION " becomes "A UNION B". When every row
            // was skipped, the builder is empty and the result is the empty string.
            if (sb.Length > 7)
            {
                sb.Remove(sb.Length - 7, 7);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Same as the overload above, except that each SELECT is split at its first WHERE. Joins
        /// to adm.mapping_link, mdm._entity and mdm._schema go in before that WHERE, and a filter
        /// on s.schema_id is appended. The mapping link is joined on the entity's first primary key
        /// attribute, so only rows mapped from a source entity in that schema are returned.
        /// </summary>
        public string GetFocusEntitySearchSelect(Visualization visualization, long sourceId)
        {
            var entity = GetEntity(visualization.EntityName, visualization.SchemaName, visualization.IsSource);

            if (entity == null)
            {
                return string.Empty;
            }

            var fields = GetFields(visualization, entity);

            if (fields == null || fields.Count == 0)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            var existingRows = visualization.VisualizationValues.Select(vv => vv.RowId).Distinct();

            foreach (var rowId in existingRows)
            {
                var matchColumns = from vv in visualization.VisualizationValues
                                   where vv.RowId == rowId && !string.IsNullOrEmpty(vv.AttributeName) && !string.IsNullOrEmpty(vv.Value)
                                   select vv;

                if (matchColumns.Count() == 0)
                {
                    continue;
                }

                var focusEntity = new SelectQueryExpression(fields, entity.EntityLabel);

                foreach (var column in matchColumns)
                {
                    if (IsLikeSearch(column.Value))
                    {
                        focusEntity.AddCriteria(new MatchCriteria(entity.Attributes[column.AttributeName].ToQueryAttribute(focusEntity.FocusEntity), ComparisonOperatorType.Like, EscapeLikeSearchValue(column.Value)));
                    }
                    else
                    {
                        focusEntity.AddCriteria(new MatchCriteria(entity.Attributes[column.AttributeName].ToQueryAttribute(focusEntity.FocusEntity), ComparisonOperatorType.EqualTo, column.Value));
                    }
                }

                var sql = focusEntity.ToString();
                // Splits at the first occurrence of WHERE, because the joins must sit between the
                // FROM part and the criteria.
                var whereIndex = sql.IndexOf("WHERE");
                var selectPart = sql.Substring(0, whereIndex);
                var wherePart = sql.Substring(whereIndex, sql.Length - whereIndex);

                var joins = string.Format("INNER JOIN adm.mapping_link m " +
                                          "ON m.destination_row_id = [{0}].[{1}] " +
                                          "INNER JOIN mdm._entity e ON e.entity_id = m.source_entity_id " +
                                          "INNER JOIN mdm._schema s " +
                                          "ON s.schema_id = e.schema_id", entity.EntityLabel, entity.PrimaryKeyAttributes[0].AttributeName);

                // sourceId is written into the SQL text as a number.
                var criteria = string.Format("AND\ts.schema_id = {0}", sourceId);

                var finalSql = string.Format("{0} {1} {2} {3}", selectPart, joins, wherePart, criteria);

                sb.AppendFormat("{0} UNION ", finalSql);
            }

            if (sb.Length > 7)
            {
                sb.Remove(sb.Length - 7, 7);
            }

            return sb.ToString();
        }

        /// <summary>
        /// True for "%abc", "abc%" or "%abc%"; a % that appears only in the middle leads to an
        /// equality search.
        /// </summary>
        private bool IsLikeSearch(string value)
        {
            return (value.StartsWith("%") || value.EndsWith("%"));
        }

        /// <summary>
        /// Strips leading and trailing % signs, brackets any remaining % so that it matches
        /// literally, and wraps the result in %. For example, "%ab%c" becomes "%ab[%]c%". A
        /// one-sided pattern such as "abc%" also becomes "%abc%", which is a contains search.
        /// </summary>
        private string EscapeLikeSearchValue(string value)
        {
            var tmp = value.Trim(new[] { '%' });
            tmp = tmp.Replace("%", "[%]");

            return "%" + tmp + "%";
        }
        #endregion
        /// <summary>
        /// Keeps the table prefixes in the ORDER BY, for use where the focus entity's table is in
        /// scope.
        /// </summary>
        public string GetFocusEntitySearchOrder(Visualization visualization)
        {
            return GetFocusEntitySearchOrder(visualization, false);
        }

        /// <summary>
        /// Builds a SELECT over the entity's fields, adds a sort order for each column whose
        /// ColumnSort is not None, and returns the text from ORDER BY onward. With removeMultiPart,
        /// "[Label]." prefixes are removed so the clause can name columns of a wrapping subquery.
        /// Returns empty when the entity is null, has no fields, or has no sorted column.
        /// </summary>
        public string GetFocusEntitySearchOrder(Visualization visualization, bool removeMultiPart)
        {
            var entity = GetEntity(visualization.EntityName, visualization.SchemaName, visualization.IsSource);

            if (entity == null)
            {
                return string.Empty;
            }

            var fields = GetFields(visualization, entity);

            if (fields == null || fields.Count == 0)
            {
                return string.Empty;
            }

            var focusEntity = new SelectQueryExpression(fields, entity.EntityLabel);
            var sortColumns = visualization.VisualizationColumns.Where(vc => vc.ColumnSort != ColumnSortOrder.None);

            foreach (var sortColumn in sortColumns)
            {
                var sortOrder = (sortColumn.ColumnSort == ColumnSortOrder.Ascending) ? SortOrderType.Ascending :
                SortOrderType.Descending;

                focusEntity.AddSortOrder(entity.Attributes[sortColumn.AttributeName].ToQueryAttribute(focusEntity.FocusEntity), sortOrder);
            }

            var s = focusEntity.ToString();
            var order = s.IndexOf("ORDER BY");

            if (order == -1)
            {
                return string.Empty;
            }
            
            if (!removeMultiPart)
            {
                // A match at position 0 also gives an empty string in this branch.
                return order > 0 ? s.Substring(order) : string.Empty;
            }

            var t = s.Substring(order);
            t = t.Replace(string.Format("[{0}].", entity.EntityLabel), "");

            return t;
        }

        /// <summary>
        /// Looks up the related entity in the visualization's schema and finds its relationship
        /// whose parent is the focus entity. It returns null if the entity, its fields or that
        /// relationship is missing. The relationship's child attribute is then matched to id with
        /// equality.
        /// </summary>
        public string GetRelatedEntitySearchSelect(Visualization visualization, string relatedEntityName, string id)
        {
            var entity = GetEntity(relatedEntityName, visualization.SchemaName, visualization.IsSource);

            if (entity == null)
            {
                return null;
            }

            var fields = GetFields(visualization, entity);

            if (fields == null || fields.Count == 0)
            {
                return null;
            }

            // Only the first relationship to the focus entity is used.
            var relationship = entity.ChildRelationships.Where(r => r.ParentEntity.Name == visualization.EntityName).FirstOrDefault();

            if (relationship == null)
            {
                return null;
            }
            var focusEntity = new SelectQueryExpression(fields, entity.EntityLabel);

            focusEntity.AddCriteria(new MatchCriteria(relationship.ChildAttribute.ToQueryAttribute(focusEntity.FocusEntity), ComparisonOperatorType.EqualTo, id));

            return focusEntity.ToString();
        }

        /// <summary>
        /// Returns null for an unknown entity. Otherwise it orders by the label of the entity's
        /// first primary key attribute, which must exist.
        /// </summary>
        public string GetRelatedEntitySearchOrder(Visualization visualization, string relatedEntityName)
        {
            var entity = GetEntity(relatedEntityName, visualization.SchemaName, visualization.IsSource);

            if (entity == null)
            {
                return null;
            }

            var attrName = entity.PrimaryKeyAttributes[0].AttributeLabel;

            return string.Format("ORDER BY {0}", attrName);
        }

        /// <summary>
        /// Wraps the search in a derived table named search, so that the ORDER BY applies to all
        /// rows of the union. A null or empty order leaves the result unordered.
        /// </summary>
        private static string GetFocusEntitySelectStatement(string search, string order)
        {
            if (string.IsNullOrEmpty(search))
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(order))
            {
                order = string.Empty;
            }

            return string.Format("SELECT * FROM ({0}) AS search {1}", search, order);
        }

        /// <summary>
        /// Counts every row of the search; PageSearch uses it for the total rowCount.
        /// </summary>
        private static string GetCount(string search)
        {
            if (string.IsNullOrEmpty(search))
            {
                return string.Empty;
            }

            return string.Format("SELECT count(*) FROM ({0}) AS search", search);
        }

        /// <summary>
        /// Numbers the search rows by the given order and keeps those strictly between start and
        /// end. PageSearch passes end = start + itemsPerPage + 1, so page 2 at 10 per page gives
        /// start 10 and end 21, which selects rows 11 to 20. Returns empty when there is no order,
        /// because row_number needs one, or when start exceeds end.
        /// </summary>
        private static string GetPage(string search, string order, int start, int end)
        {
            if (string.IsNullOrEmpty(search) || string.IsNullOrEmpty(order) || start > end)
            {
                return string.Empty;
            }

            return string.Format(@"select * from 
                        (select *, row_number() over({1}) as rownum from ({0}) as numbered) as paged
                      where rownum > {2} and rownum < {3}", search, order, start, end);
        }

        /// <summary>
        /// Page numbers below 1 are treated as 1. The count query runs first and the page query
        /// second, both on the same data access object. rowCount holds the total of all matches,
        /// not the size of the page. Returns null when the select or the order is missing.
        /// </summary>
        private DataTable PageSearch(Visualization visualization, string entityName, string select, string order, int itemsPerPage, int pageNumber,out int rowCount)
        {
            rowCount = 0;

            if (string.IsNullOrEmpty(select))
            {
                return null;
            }

            if (pageNumber <= 0)
            {
                pageNumber = 1;
            }

            // Zero-based offset of the page's first row. row_number starts at 1, so the page
            // covers numbers start+1 to start+itemsPerPage.
            var start = (pageNumber - 1) * itemsPerPage;
            var end = start + itemsPerPage + 1;
            
            var countSql = GetCount(select);
            var pageSql = GetPage(select, order, start, end);
            if (string.IsNullOrEmpty(countSql) || string.IsNullOrEmpty(pageSql))
            {
                return null;
            }

            using (var ds = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            {
                using (var cmd = new SqlCommand(countSql, ds.Connection))
                {
                    // The cast relies on count(*) coming back as an int, which is what SQL
                    // Server's COUNT returns.
                    rowCount = (int) cmd.ExecuteScalar();
                }
                
                return ds.ExecuteQuery(pageSql);
            }
        }
        #endregion

        #region Creation
        /// <summary>
        /// Shapes an input table for one entity. A RowId column comes first, then that entity's
        /// columns marked for search, sorted by Order. The rows are filled from the visualization's
        /// values for that entity.
        /// </summary>
        public DataTable GetSearchTable(Visualization visualization, string entityName)
        {
            if (visualization == null)
            {
                return null;
            }

            var visualizationColumns = new List<VisualizationColumn>();
            var visualizationValues = new List<VisualizationValue>();

            // for ajax row id
            visualizationColumns.Add(new VisualizationColumn(entityName, "RowId", "RowId", "ForUI", 0, ColumnSortOrder.None, ContractModel.Metadata.DataTypeEnum.Number, true));
            visualizationColumns.AddRange(from vc in visualization.VisualizationColumns where vc.Search && vc.EntityName == entityName orderby vc.Order select vc);

            if (visualization.VisualizationValues.Any(a => a.EntityName == entityName))
            {
                visualizationValues = visualization.VisualizationValues.Where(vv => vv.EntityName == entityName).ToList();
            }
            
            return GenerateTable(visualizationColumns, visualizationValues);
        }

        /// <summary>
        /// Same shape as GetSearchTable, but it includes every column of entityName except the
        /// external reference attribute, which is looked up on the visualization's own entity.
        /// Returns null when that entity is not found.
        /// </summary>
        private DataTable GetEmptyTable(Visualization visualization, string entityName)
        {
            if (visualization == null)
            {
                return null;
            }

            var entity = GetEntity(visualization.EntityName, visualization.SchemaName, visualization.IsSource);

            if (entity == null)
            {
                return null;
            }

            var visualizationColumns = new List<VisualizationColumn>();
            var visualizationValues = new List<VisualizationValue>();

            // for ajax row id
            visualizationColumns.Add(new VisualizationColumn(entityName, "RowId", "RowId", "ForUI", 0, ColumnSortOrder.None, ContractModel.Metadata.DataTypeEnum.Number, false));
            visualizationColumns.AddRange(from vc in visualization.VisualizationColumns where vc.EntityName == entityName && vc.AttributeName != entity.ExternalReferenceAttribute.AttributeName orderby vc.Order select vc);

            if (visualization.VisualizationValues.Any(a => a.EntityName == entityName))
            {
                visualizationValues = visualization.VisualizationValues.Where(vv => vv.EntityName == entityName).ToList();
            }

            return GenerateTable(visualizationColumns, visualizationValues);
        }

        /// <summary>
        /// Creates one DataColumn per column, named by attribute name with the label as caption. It
        /// then adds one row per distinct RowId in the values, in RowId order. Example: values (1,
        /// Name, "A"), (1, Code, "") and (2, Name, "B") give two rows, and Code stays empty in row
        /// 1.
        /// </summary>
        private DataTable GenerateTable(List<VisualizationColumn> columns, List<VisualizationValue> values)
        {
            if (columns == null)
            {
                return null;
            }

            var dt = new DataTable();

            foreach (var column in columns)
            {
                var dType = GetColumnType(column);
                var dColumn = new DataColumn();

                dColumn.Caption = column.AttributeLabel;
                dColumn.ColumnName = column.AttributeName;
                dColumn.DataType = dType;

                dt.Columns.Add(dColumn);
            }

            DataRow row;
            var columnCount = columns.Count;

            if (values != null && values.Count > 0)
            {
                var rows = values.OrderBy(v => v.RowId).Select(v => v.RowId).Distinct();

                foreach (var rowId in rows)
                {
                    row = dt.NewRow();
                    // Relies on the first column being the RowId column that GetSearchTable and
                    // GetEmptyTable put first. The loop below can still overwrite it if a value is
                    // named like that column.
                    row[0] = rowId;
                    for (var i = 0; i < columnCount; i++)
                    {
                        var value = (from v in values
                                     where v.RowId == rowId && v.AttributeName == dt.Columns[i].ColumnName
                                     select v.Value).FirstOrDefault();

                        // Empty values leave the cell unset rather than writing an empty string
                        // into a typed column.
                        if (!string.IsNullOrEmpty(value))
                        {
                            row[i] = value;
                        }
                    }

                    dt.Rows.Add(row);
                }
            }
            else
            {
                dt.Rows.Clear();
            }

            return dt;
        }

        /// <summary>
        /// Maps each contract data type to a .NET type, for example Number to Int64 and Date to
        /// DateTime. Any other value, or a null column, gives null.
        /// </summary>
        private static Type GetColumnType(VisualizationColumn column)
        {
            if (column == null)
                return null;

            switch (column.DataType)
            {
                case ContractModel.Metadata.DataTypeEnum.Boolean:
                    return typeof(Boolean);
                case ContractModel.Metadata.DataTypeEnum.Date:
                    return typeof(DateTime);
                case ContractModel.Metadata.DataTypeEnum.Number:
                    return typeof(Int64);
                case ContractModel.Metadata.DataTypeEnum.Decimal:
                    return typeof(Decimal);
                case ContractModel.Metadata.DataTypeEnum.Text:
                    return typeof(String);
                default:
                    return null;
            }
        }
        #endregion
    }
}
