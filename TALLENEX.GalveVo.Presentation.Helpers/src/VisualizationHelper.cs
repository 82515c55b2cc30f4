/*
 * Serves visualization screens with definitions, column choices, related entities and search
 * tables. Static members create a fresh VisualizationManager or VisualizationViewManager from the
 * default connection string on every call and share no state. Instance members share one lazily
 * created DDLObjectManager and resolve entity names through it, either in a named source schema or
 * in the LDM depending on the isSource flag. Attribute lists come from MetadataService. They are
 * then filtered against the visualization's VisualizationColumns, matching each column's
 * AttributeName with the attribute's ObjectName within one entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Linq;

using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Utilities;

using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.Visualization3D;

namespace TALLENEX.GalveVo.Presentation.Helpers
{
    public class VisualizationHelper
    {

        /// <summary>
        /// Backing field for ObjectManager; stays null until the property is first read.
        /// </summary>
        private DDLObjectManager _objectManager;
        public DDLObjectManager ObjectManager
        {
            // Builds the manager on first access and returns that same instance afterwards, so
            // every entity lookup made by one helper uses one metadata object graph.
            get
            {
                if (this._objectManager == null)
                    this._objectManager = new DDLObjectManager();
                return this._objectManager;
            }
        }
        
        public static void RemoveVisualization(Visualization v)
        {
            VisualizationManager vm = new VisualizationManager(DDLService.GetDefaultConnectionString());
            vm.DeleteVisualization(v);
        }

        public static int SaveVisualization(Visualization v)
        {
            VisualizationManager vm = new VisualizationManager(DDLService.GetDefaultConnectionString());
            return vm.SaveVisualization(v);
        }

        public static int SaveVisualization(string name, string schemaName, string entityName, bool isSource)
        {
            VisualizationManager vm = new VisualizationManager(DDLService.GetDefaultConnectionString());
            return vm.SaveVisualization(new Visualization(name,entityName,schemaName,isSource, false));
        }

        /// <summary>
        /// Passing true asks the view manager for source visualizations; GetAllLDMVisualizations
        /// passes false for the LDM ones.
        /// </summary>
        public static List<VisualizationView> GetAllSourceVisualizations()
        {
            VisualizationViewManager vm = new VisualizationViewManager(DDLService.GetDefaultConnectionString());
            return vm.GetAllVisualizations(true);
        }

        public static List<VisualizationView> GetAllLDMVisualizations()
        {
            VisualizationViewManager vm = new VisualizationViewManager(DDLService.GetDefaultConnectionString());
            return vm.GetAllVisualizations(false);
        }

        public static List<VisualizationView> GetDataInputVisualizations()
        {
            // Same source flag as GetAllSourceVisualizations, plus a second false argument handed
            // to the view manager's two-argument overload.
            VisualizationViewManager vm = new VisualizationViewManager(DDLService.GetDefaultConnectionString());
            return vm.GetAllVisualizations(true, false);
        }

        /// <summary>
        /// Returns null before touching metadata when entityName is empty, or when a source lookup
        /// has no schema name; an LDM lookup ignores schemaName entirely.
        /// </summary>
        private Entity GetEntity(string entityName, string schemaName, bool isSource)
        {
            if (string.IsNullOrEmpty(entityName))
                return null;
            if (isSource && string.IsNullOrEmpty(schemaName))
                return null;
            Entity entity = null;
            DDLObjectManager dom = this.ObjectManager;
            if (isSource)
            {
                entity = dom.SourceSchemas[schemaName].Entities[entityName];
            }
            else
            {
                entity = dom.LDM.Entities[entityName];
            }
            return entity;
        }

        public List<MetadataObjectView> GetEntityAttributesForSchemaAndEntity(string entityName, string schemaName, bool isSource)
        {
            // Null from GetEntity propagates as null here, not as an empty list, so callers must
            // check for it.
            Entity entity = GetEntity(entityName, schemaName, isSource);
            if (entity == null)
                return null;
            MetadataService ms = new MetadataService();
            // The request carries exactly one entity id and keeps primary key attributes; results
            // are sorted by ParentLabel, then ObjectLabel.
            GetListAttributesByIdRequest r = new GetListAttributesByIdRequest();
            r.EntityIds = new List<long>();
            r.EntityIds.Add(Convert.ToInt64(entity.EntityID));
            r.ExcludePrimary = false;
            return ms.GetListAttributesById(r).Attributes.OrderBy(a => a.ParentLabel).ThenBy(a => a.ObjectLabel).ToList();
        }

        public static bool VisualizationNameExist(Visualization visualization)
        {
            VisualizationManager vm = new VisualizationManager(DDLService.GetDefaultConnectionString());
            return vm.CheckIfVisualizationNameExist(visualization);
        }

        public static Visualization GetVisualization(int visualizationId)
        {
            VisualizationManager vm = new VisualizationManager(DDLService.GetDefaultConnectionString());
            return vm.GetVisualization( visualizationId);
        }

        public List<MetadataObjectView> GetNotSelectedEntityAttributes(Visualization visualization, string entityName)
        {
            // Returns null both when the entity can't be resolved and when it has no attributes.
            List<MetadataObjectView> allEntityAttributes = GetEntityAttributesForSchemaAndEntity(entityName, visualization.SchemaName, visualization.IsSource);
            if (allEntityAttributes == null || allEntityAttributes.Count == 0)
                return null;
            // Collects the attribute names already placed as columns for this entity. For example,
            // with attributes A, B and C and one column for B, the result is A and C.
            List<string> selectedAttr = (visualization.VisualizationColumns.Any(a => a.EntityName == entityName)) ? 
                visualization.VisualizationColumns.Where(w => w.EntityName == entityName).Select(vc => vc.AttributeName).ToList() : new List<string>();
            return allEntityAttributes.Where(a => !selectedAttr.Contains(a.ObjectName)).ToList();
        }

        public List<MetadataObjectView> GetAvailableAttributes(Visualization visualization, string entityName)
        {
            // Same lookup and filtering as GetNotSelectedEntityAttributes: null when nothing
            // resolves, otherwise the attributes not yet used as columns for entityName.
            List<MetadataObjectView> allEntityAttributes = GetEntityAttributesForSchemaAndEntity(entityName, visualization.SchemaName, visualization.IsSource);
            if (allEntityAttributes == null || allEntityAttributes.Count == 0)
                return null;
            List<string> selectedAttr = (visualization.VisualizationColumns.Any(a => a.EntityName == entityName)) ?
                visualization.VisualizationColumns.Where(w => w.EntityName == entityName).Select(vc => vc.AttributeName).ToList() : new List<string>();
            return allEntityAttributes.Where(a => !selectedAttr.Contains(a.ObjectName)).ToList();
        }


        public List<MetadataObjectView> GetNotSelectedEntityAttributesForAttributGroup(Visualization visualization)
        {
            // Applies the not-selected filter to the visualization's own entity.
            return GetNotSelectedEntityAttributes(visualization, visualization.EntityName);
        }

        public static List<VisualizationColumn> GetVisualizationColumns(int visualizationId)
        {
            VisualizationManager vm = new VisualizationManager(DDLService.GetDefaultConnectionString());
            // Loads the full visualization and hands back its column list.
            Visualization v = vm.GetVisualization(visualizationId);
            return v.VisualizationColumns;
        }

        public static List<VisualizationColumn> GetVisualizationColumns(Visualization visualization, string entityName)
        {
            // Null means no visualization or no columns at all; a visualization whose columns all
            // belong to other entities yields an empty list instead.
            if (visualization == null || visualization.VisualizationColumns.Count == 0)
                return null;
            IEnumerable<VisualizationColumn> vcn = visualization.VisualizationColumns.Where(vc => vc.EntityName == entityName);
            return vcn.ToList();
        }

        /// <summary>
        /// True when entityName is the visualization's own (focus) entity.
        /// </summary>
        public bool IsFocusEntity(Visualization visualization, string entityName)
        {
            return visualization.EntityName == entityName;
        }

        public static List<VisualizationColumn> GetFocusEntityVisualizationColumns(Visualization visualization)
        {
            // Filters the columns down to those of the focus entity, with the same null rules as
            // the two-argument overload.
            return GetVisualizationColumns(visualization, visualization.EntityName);
        }
        /// <summary>
        /// The three Search overloads forward to matching VisualizationManager.Search overloads,
        /// adding a schema id or a related entity name with an id.
        /// </summary>
        public static DataTable Search(Visualization vis)
        {
            VisualizationManager vm = new VisualizationManager(DDLService.GetDefaultConnectionString());
            return vm.Search(vis);
        }

        public static DataTable Search(Visualization vis, int schemaId)
        {
            VisualizationManager vm = new VisualizationManager(DDLService.GetDefaultConnectionString());
            return vm.Search(vis, schemaId);
        }
        public static DataTable Search(Visualization vis, string relatedEntityName, string id)
        {
            VisualizationManager vm = new VisualizationManager(DDLService.GetDefaultConnectionString());
            return vm.Search(vis, relatedEntityName, id);
        }


        /// <summary>
        ///  Related entity is loaded ONLY if attribute that belongs to it is defined.
        /// </summary>
        /// <param name="visualization"></param>
        /// <returns></returns>
        public List<IdNameLabel> GetDefinedRelatedEntities(Visualization visualization)
        {
            // Related names come from the in-memory columns when there are any. Otherwise, for a
            // visualization whose id isn't -1, they are read from the database.
            if (visualization == null)
                return null;

            List<String> relatedEntitiesNames = null;
            List<IdNameLabel> definedRelatedEntities = new List<IdNameLabel>();
            if (visualization.VisualizationColumns.Count > 0)
            {
                //Extract relation EntityName from all visualisationcolumns.
                //Excluding Entity itself.
                relatedEntitiesNames = visualization.VisualizationColumns.Where(vc => vc.EntityName != visualization.EntityName).Select(vc => vc.EntityName).Distinct().ToList();
            }
            else if (visualization.VisualizationId != -1)
            {
                VisualizationViewManager vvm = new VisualizationViewManager(DDLService.GetDefaultConnectionString());
                relatedEntitiesNames = vvm.GetRelatedEntitiesNamesForVisualization(visualization.VisualizationId, visualization.EntityName);               
            }

            // No columns and id -1, or no related names found, both give an empty list.
            if (relatedEntitiesNames == null || relatedEntitiesNames.Count == 0)
            {
                return new List<IdNameLabel>();
            }
            else
            {
                foreach (String entityName in relatedEntitiesNames)
                {
                    // Names that don't resolve to an entity are dropped silently; the entity name
                    // fills both the name and label slots of the result.
                    Entity entity = GetEntity(entityName, visualization.SchemaName, visualization.IsSource);
                    if (entity != null)
                        definedRelatedEntities.Add(new IdNameLabel(entity.EntityID, entity.EntityName, entity.EntityName));
                }
                return definedRelatedEntities;
            }
        }
        public List<MetadataObjectView> GetAllRelatedEntities(string entityName, string schemaName, bool isSource)
        {
            Entity entity = GetEntity(entityName, schemaName, isSource);
            if (entity == null)
                return new List<MetadataObjectView>();
            List<MetadataObjectView> allMetadataObjectList = new List<MetadataObjectView>();
            // Walks relationships where this entity is the parent and lists each child. Null
            // children and self-referencing relationships are skipped, so every entry is a
            // different entity.
            foreach (Relationship rel in entity.ParentRelationships)
            {
                Entity cld = rel.ChildEntity;
                if (cld != null && cld.EntityName != entityName)
                {
                    MetadataObjectView m = new MetadataObjectView();
                    m.ObjectId = cld.EntityID;
                    m.ObjectName = cld.EntityName;
                    m.ObjectLabel = cld.EntityLabel;
                    m.ObjectFullName = cld.FullName;
                    // The full label prefixes the schema label. For schema label Sales and entity
                    // label Order it becomes "Sales.SOURCE.Order" for a source schema and
                    // "SALES.Order" for the LDM.
                    m.ObjectFullLabel = string.Format("{0}.{1}", (isSource ? cld.Schema.SchemaLabel + ".SOURCE" : cld.Schema.SchemaLabel.ToUpper()), cld.EntityLabel); ;
                    m.ObjectType = ObjectViewType.Entity;
                    allMetadataObjectList.Add(m);
                }
            }
            // Empty when nothing was found; an unresolved entity also gives an empty list rather
            // than null.
            return allMetadataObjectList;
        }

        public DataTable GetSearchTable(Visualization visualization)
        {
            // Defaults the search table to the visualization's focus entity.
            return GetSearchTable(visualization, visualization.EntityName);
        }

        public DataTable GetSearchTable(Visualization visualization, string entityName)
        {
            VisualizationManager vm = new VisualizationManager(DDLService.GetDefaultConnectionString());
            return vm.GetSearchTable(visualization, entityName);
        }

        public List<IdNameLabel> GetSourceSchemas()
        {
            DDLObjectManager dom = this.ObjectManager;
            // Maps every source schema to id, name and label, with no filtering.
            IEnumerable<IdNameLabel> schemas = dom.SourceSchemas.Select(s => new IdNameLabel(s.SchemaID, s.SchemaName, s.SchemaLabel));
            return schemas.ToList();
        }

        public List<IdNameLabel> GetEntities(string schemaName, bool isSource, bool showDisabled)
        {
            DDLObjectManager dom = this.ObjectManager;
            EntityCollection entities;
            if (isSource)
            {
                // Source entities come from the named schema; for the LDM, schemaName is not used.
                entities = dom.SourceSchemas[schemaName].Entities;
            }
            else
            {
                entities = dom.LDM.Entities;
            }
            // Disabled entities are kept only when showDisabled is true; labels use EntityLabel,
            // unlike GetDefinedRelatedEntities.
            IEnumerable<IdNameLabel> ents = entities.Where(ent=>(ent.Enabled || showDisabled == true)).Select(e => new IdNameLabel(e.EntityID, e.EntityName, e.EntityLabel));
            return ents.ToList();
        }
    }
}
