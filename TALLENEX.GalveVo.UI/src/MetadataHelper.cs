/*
 * Wraps metadata lookups for the UI. Many methods build a request stamped with the current session
 * user name, send it to a new MetadataService and return one field of the response. Entity
 * treeviews, attribute label lists and the combined LDM and source entity lists are read from
 * Common's cache first. On a miss they are built and stored with MetaDataDependencyCacheKey as
 * their dependency. The remaining methods read the DDL manager from SessionCommon directly to list
 * data types, schemas, entities and attributes, or to insert or update an attribute and commit it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;

using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.TM.Utilities;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Holds no state. The two validation methods are instance methods; every other member is
    /// static and creates its own MetadataService or reads SessionCommon on each call.
    /// </summary>
    public class MetadataHelper
    {
        /// <summary>
        /// Every AddItemToCache call in this class passes this key as the dependency, so all the
        /// cached lists share one invalidation point.
        /// </summary>
        public const string MetaDataDependencyCacheKey = "MetaDataDependencyCacheKey";
        /// <summary>
        /// These are the base cache keys. The entity-only treeviews and the attribute list append
        /// their parameters to them, while the others are used as they are.
        /// </summary>
        public const string LdmEntityTreeviewKey = "LdmEntityTreeviewKey";
        public const string LdmEntityOnlyTreeviewKey = "LdmEntityOnlyTreeviewKey";
        public const string SourceEntityTreeviewKey = "SourceEntityTreeviewKey";
        public const string SourceEntityOnlyTreeviewKey = "SourceEntityOnlyTreeviewKey";
        public const string AttributesListKey = "AttributesListKey";
        public const string FocusEntitiesKey = "FocusEntitiesKey";
        public const string CustomEntitiesKey = "CustomEntitiesKey";

        /// <summary>
        /// Asks the service whether the name is acceptable as a source attribute label for the
        /// current session user and returns only the IsValid flag. Nothing is cached, so each call
        /// reaches the service.
        /// </summary>
        public bool ValidateSourceAttributeName(string attributeName)
        {
            ValidateAttributeLabelRequest request = new ValidateAttributeLabelRequest()
            {
                Label = attributeName,
                UserId = SessionCommon.UserName
            };

            MetadataService service = new MetadataService();

            return service.ValidateSourceAttributeLabel(request).IsValid;
        }

        /// <summary>
        /// Same as ValidateSourceAttributeName, but the name is checked against destination
        /// attribute labels.
        /// </summary>
        public bool ValidateDestinationAttributeName(string attributeName)
        {
            ValidateAttributeLabelRequest request = new ValidateAttributeLabelRequest()
            {
                Label = attributeName,
                UserId = SessionCommon.UserName
            };

            MetadataService service = new MetadataService();

            return service.ValidateDestinationAttributeLabel(request).IsValid;
        }

        /// <summary>
        /// Passes the search text, the caller's list and the primary-key flag straight into the
        /// request and returns the label list from the response, with no caching.
        /// </summary>
        public static List<string> GetDestinationAttributeList(string searchString, List<string> list, bool includePrimaryKeys)
        {
            GetDestinationAttributeListRequest request = new GetDestinationAttributeListRequest()
            {
                List = list,
                SearchString = searchString,
                IncludePrimaryKeys = includePrimaryKeys,
                UserId = SessionCommon.UserName
            };

            MetadataService service = new MetadataService();

            return service.GetDestinationAttributeList(request).AttributeLabelList;
        }

        /// <summary>
        /// An uncached lookup by entity and attribute IDs. The search text goes in as SearchText
        /// and the flag as ExcludePrimary, and the attributes come back in the order the service
        /// gives.
        /// </summary>
        public static List<MetadataObjectView> GetListAttributesById(string searchString, List<long> entityIds, List<long> attributeIds, bool excludePrimary)
        {
            GetListAttributesByIdRequest request = new GetListAttributesByIdRequest()
            {
                UserId = SessionCommon.UserName,
                EntityIds = entityIds,
                AttributesIds = attributeIds,
                SearchText = searchString,
                ExcludePrimary = excludePrimary
            };

            MetadataService service = new MetadataService();

            return service.GetListAttributesById(request).Attributes;
        }

        /// <summary>
        /// The source counterpart of GetDestinationAttributeList, with no primary-key option and no
        /// caching.
        /// </summary>
        public static List<string> GetSourceAttributeList(string searchString, List<string> list)
        {
            GetSourceAttributeListRequest request = new GetSourceAttributeListRequest()
            {
                List = list,
                SearchString = searchString,
                UserId = SessionCommon.UserName
            };

            MetadataService service = new MetadataService();

            return service.GetSourceAttributeList(request).AttributeLabelList;
        }

        /// <summary>
        /// Returns the full LDM tree with attributes and primary keys included, cached under one
        /// fixed key. It is fetched again when the entry is missing or is not a
        /// List&lt;EntityTreeView&gt;, since the as cast then yields null.
        /// </summary>
        public static List<EntityTreeView> GetLdmEntityTreeview()
        {
            List<EntityTreeView> entityTreeview = Common.GetItem(LdmEntityTreeviewKey) as List<EntityTreeView>;
            if (entityTreeview == null)
            {
                GetLDMEntityTreeviewRequest request = new GetLDMEntityTreeviewRequest()
                {
                    UserId = SessionCommon.UserName,
                    ExcludeAttributes = false,
                    ExcludePrimary = false
                };

                MetadataService service = new MetadataService();

                entityTreeview = service.GetLDMEntityTreeview(request).TreeView;

                // Like every entry stored by this class, the tree names MetaDataDependencyCacheKey
                // as its dependency.
                Common.AddItemToCache(LdmEntityTreeviewKey, entityTreeview, MetaDataDependencyCacheKey);
            }

            return entityTreeview;
        }

        /// <summary>
        /// The source-schema version of GetLdmEntityTreeview, with the same flags and caching but
        /// its own key.
        /// </summary>
        public static List<EntityTreeView> GetSourceEntityTreeview()
        {
            List<EntityTreeView> entityTreeview = Common.GetItem(SourceEntityTreeviewKey) as List<EntityTreeView>;
            if (entityTreeview == null)
            {
                GetSourceEntityTreeviewRequest request = new GetSourceEntityTreeviewRequest()
                {
                    UserId = SessionCommon.UserName,
                    ExcludeAttributes = false,
                    ExcludePrimary = false
                };

                MetadataService service = new MetadataService();

                entityTreeview = service.GetSourceEntityTreeview(request).TreeView;

                Common.AddItemToCache(SourceEntityTreeviewKey, entityTreeview, MetaDataDependencyCacheKey);
            }

            return entityTreeview;
        }

        /// <summary>
        /// Returns entities without their attributes. For example, excludePrimary true builds the
        /// key "LdmEntityOnlyTreeviewKey_True", because bool concatenates as "True" or "False".
        /// That entry is kept apart from the full tree cached by GetLdmEntityTreeview.
        /// </summary>
        public static List<EntityTreeView> GetLdmEntityOnlyTreeview(bool excludePrimary)
        {
            // The cached list is kept per excludePrimary value, so each setting has its own entry.
            string cacheKey = LdmEntityOnlyTreeviewKey + "_" + excludePrimary;
            List<EntityTreeView> entityTreeview = Common.GetItem(cacheKey) as List<EntityTreeView>;
            if (entityTreeview == null)
            {
                GetLDMEntityTreeviewRequest request = new GetLDMEntityTreeviewRequest()
                {
                    UserId = SessionCommon.UserName,
                    ExcludeAttributes = true,
                    ExcludePrimary = excludePrimary
                };

                MetadataService service = new MetadataService();

                entityTreeview = service.GetLDMEntityTreeview(request).TreeView;

                Common.AddItemToCache(cacheKey, entityTreeview, MetaDataDependencyCacheKey);
            }

            return entityTreeview;
        }

        /// <summary>
        /// The source-schema version of GetLdmEntityOnlyTreeview, with the key built from
        /// SourceEntityOnlyTreeviewKey in the same way.
        /// </summary>
        public static List<EntityTreeView> GetSourceEntityOnlyTreeview(bool excludePrimary)
        {
            // As with the LDM variant, excludePrimary is part of the cache key, so each setting
            // has its own entry until the dependency is cleared.
            string cacheKey = SourceEntityOnlyTreeviewKey + "_" + excludePrimary;
            List<EntityTreeView> entityTreeview = Common.GetItem(cacheKey) as List<EntityTreeView>;
            if (entityTreeview == null)
            {
                GetSourceEntityTreeviewRequest request = new GetSourceEntityTreeviewRequest()
                {
                    UserId = SessionCommon.UserName,
                    ExcludeAttributes = true,
                    ExcludePrimary = excludePrimary
                };

                MetadataService service = new MetadataService();

                entityTreeview = service.GetSourceEntityTreeview(request).TreeView;

                Common.AddItemToCache(cacheKey, entityTreeview, MetaDataDependencyCacheKey);
            }

            return entityTreeview;
        }

        /// <summary>
        /// Returns only the labels of the attributes the service finds. For example, entityId 42
        /// with searchText "acc" gives the key "AttributesListKey_42_acc". A null searchText
        /// concatenates as empty and gives "AttributesListKey_42_", the same key as an empty
        /// search.
        /// </summary>
        public static List<string> GetListAttributesRequest(long entityId, string searchText)
        {
            // The cache key includes entityId and searchText, so each entity and search has its
            // own entry until the metadata dependency entry is invalidated.
            string cacheKey = AttributesListKey + "_" + entityId + "_" + searchText;
            List<string> attributesList = Common.GetItem(cacheKey) as List<string>;
            if (attributesList == null)
            {
                // When the service returns no attributes, an empty list (not null) is stored, so
                // the null check above counts it as a hit on later calls.
                attributesList = new List<string>();

                GetListAttributesRequest request = new GetListAttributesRequest()
                {
                    UserId = SessionCommon.UserName,
                    EntityId = entityId,
                    SearchText = searchText
                };

                MetadataService service = new MetadataService();

                foreach (MetadataObjectView item in service.GetListAttributes(request).Attributes)
                {
                    attributesList.Add(item.ObjectLabel);
                }

                Common.AddItemToCache(cacheKey, attributesList, MetaDataDependencyCacheKey);
            }

            return attributesList;
        }

        /// <summary>
        /// Uncached. It sends only the entity ID and attribute name, with no user name, and returns
        /// FullAttributeName from the response.
        /// </summary>
        public static string GetFullAttributeName(long entityId, string attributeName)
        {
            GetFullAttributeNameRequest request = new GetFullAttributeNameRequest()
            {
                EntityId = entityId,
                AttributeName = attributeName
            };

            MetadataService service = new MetadataService();

            return service.GetFullAttributeName(request).FullAttributeName;

        }

        /// <summary>
        /// Works the other way round: it takes a full attribute name and returns the label the
        /// service gives for it, uncached and without a user name.
        /// </summary>
        public static string GetFullAttributeLabel(string fullAttributeName)
        {
            GetFullAttributeLabelRequest request = new GetFullAttributeLabelRequest()
            {
                AttributeName = fullAttributeName
            };

            MetadataService service = new MetadataService();

            return service.GetFullAttributeLabel(request).AttributeLabel;

        }

        /// <summary>
        /// Lists enabled LDM entities ordered by label, then the enabled entities of each source
        /// schema, with schemas ordered by schema label and entities by label within each. Both
        /// calls pass includeAttributeGroups false, so only entity rows are added. The result is
        /// cached under FocusEntitiesKey.
        /// </summary>
        public static List<MetadataObjectView> GetEntitiesLDMSourceListAllCustom()
        {
            List<MetadataObjectView> noPrimary = Common.GetItem(FocusEntitiesKey) as List<MetadataObjectView>;
            if (noPrimary == null)
            {
                noPrimary = new List<MetadataObjectView>();

                foreach (Entity entity in SessionCommon.DdlManagerInstance.LDM.Entities.Where(ent => ent.Enabled).OrderBy(e => e.EntityLabel))
                {
                    noPrimary.AddRange(GetEntitiesView(entity, false, false));
                }

                foreach (Schema schema in SessionCommon.DdlManagerInstance.SourceSchemas.OrderBy(s => s.SchemaLabel))
                {
                    foreach (Entity entity in schema.Entities.Where(ent => ent.Enabled).OrderBy(e => e.EntityLabel))
                    {
                        // Passing isSource true switches the full label to the
                        // "schema.SOURCE.entity" form built in GetEntitiesView.
                        noPrimary.AddRange(GetEntitiesView(entity, false, true));
                    }
                }

                Common.AddItemToCache(FocusEntitiesKey, noPrimary, MetaDataDependencyCacheKey);
            }

            return noPrimary;
        }

        /// <summary>
        /// Returns the entity's own view first. Only for an LDM entity with includeAttributeGroups
        /// set does it then add one view per enabled attribute group, in the entity's group order.
        /// </summary>
        private static List<MetadataObjectView> GetEntitiesView(Entity entity, bool includeAttributeGroups, bool isSource)
        {
            List<MetadataObjectView> entities = new List<MetadataObjectView>();

            MetadataObjectView entityView = new MetadataObjectView();
            entityView.ObjectId = entity.EntityID;
            entityView.ObjectName = entity.EntityName;
            entityView.ObjectLabel = entity.EntityLabel;
            entityView.ObjectFullName = entity.FullName;
            // For example, an LDM entity "Customer" in a schema labelled "Ldm" gives
            // "LDM.Customer", while the same entity in source schema "Crm" gives
            // "Crm.SOURCE.Customer", keeping the schema label's case.
            entityView.ObjectFullLabel = string.Format("{0}.{1}", isSource ? entity.Schema.SchemaLabel + ".SOURCE" : entity.Schema.SchemaLabel.ToUpper(), entity.EntityLabel);
            entityView.ObjectType = ObjectViewType.Entity;
            entities.Add(entityView);

            // Source entities never get attribute group rows, whatever includeAttributeGroups
            // says.
            if (!includeAttributeGroups || isSource)
            {
                return entities;
            }

            foreach (AttributeGroup attributeGroup in entity.AttributeGroups)
            {
                // Disabled groups are skipped, but the entity row added above stays in the list
                // either way.
                if (!attributeGroup.Enabled)
                {
                    continue;
                }
                MetadataObjectView attributeGroupView = new MetadataObjectView();
                attributeGroupView.ObjectId = attributeGroup.AttributeGroupID;
                attributeGroupView.ObjectName = attributeGroup.AttributeGroupName;
                attributeGroupView.ObjectLabel = attributeGroup.AttributeGroupLabel;
                attributeGroupView.ObjectFullName = attributeGroup.FullName;
                // Groups are labelled schema.entity.group with the schema label upper-cased,
                // matching the LDM entity form above.
                attributeGroupView.ObjectFullLabel = string.Format("{0}.{1}.{2}", attributeGroup.Entity.Schema.SchemaLabel.ToUpper(), attributeGroup.Entity.EntityLabel, attributeGroup.AttributeGroupLabel);
                attributeGroupView.ObjectType = ObjectViewType.AttributeGroup;
                entities.Add(attributeGroupView);
            }

            return entities;

        }

        /// <summary>
        /// Works like GetEntitiesLDMSourceListAllCustom but leaves the entities unsorted, in
        /// collection order. ObjectName holds the entity ID as text, and labels carry an "LDM." or
        /// "schema.SOURCE." prefix. The list is cached under CustomEntitiesKey with the same
        /// dependency.
        /// </summary>
        public static List<MetadataObjectView> GetEntitiesListAllCustom()
        {
            List<MetadataObjectView> noPrimary = Common.GetItem(CustomEntitiesKey) as List<MetadataObjectView>;
            if (noPrimary == null)
            {
                noPrimary = new List<MetadataObjectView>();

                foreach (Entity entity in SessionCommon.DdlManagerInstance.LDM.Entities.Where(ent => ent.Enabled))
                {
                    MetadataObjectView entityView = new MetadataObjectView();
                    entityView.ObjectId = entity.EntityID;
                    entityView.ObjectName = entity.EntityID.ToString();
                    // LDM labels are prefixed with the literal "LDM." rather than the schema
                    // label, while ObjectFullLabel takes entity.Label unchanged.
                    entityView.ObjectLabel = "LDM." + entity.EntityLabel;
                    entityView.ObjectFullName = entity.FullName;
                    entityView.ObjectFullLabel = entity.Label;
                    entityView.ObjectType = ObjectViewType.Entity;
                    noPrimary.Add(entityView);
                }

                foreach (Schema schema in SessionCommon.DdlManagerInstance.SourceSchemas)
                {
                    foreach (Entity entity in schema.Entities.Where(ent => ent.Enabled))
                    {
                        MetadataObjectView entityView = new MetadataObjectView();
                        entityView.ObjectId = entity.EntityID;
                        entityView.ObjectName = entity.EntityID.ToString();
                        // For source entities the label and full label are the same string, for
                        // example "Crm.SOURCE.Customer".
                        entityView.ObjectLabel = schema.SchemaLabel + ".SOURCE." + entity.EntityLabel.ToString();
                        entityView.ObjectFullName = entity.FullName;
                        entityView.ObjectFullLabel = schema.SchemaLabel + ".SOURCE." + entity.EntityLabel.ToString();
                        entityView.ObjectType = ObjectViewType.Entity;
                        noPrimary.Add(entityView);
                    }
                }

                Common.AddItemToCache(CustomEntitiesKey, noPrimary, MetaDataDependencyCacheKey);
            }

            return noPrimary;
        }

        /// <summary>
        /// Returns null rather than an empty list for a null or empty ID. Any other text must parse
        /// as a long, or Convert.ToInt64 throws. The request sets only the entity ID and
        /// ExcludePrimary, and the uncached result is sorted by parent label, then attribute label.
        /// </summary>
        public static List<MetadataObjectView> GetAttributesForColumnPicker(string selEntityId)
        {
            if (string.IsNullOrEmpty(selEntityId))
            {
                return null;
            }

            MetadataService service = new MetadataService();

            GetListAttributesByIdRequest request = new GetListAttributesByIdRequest();
            request.EntityIds = new List<long>();
            request.EntityIds.Add(Convert.ToInt64(selEntityId));

            request.ExcludePrimary = true;

            List<MetadataObjectView> listAttributes = service.GetListAttributesById(request).Attributes.OrderBy(a => a.ParentLabel).ThenBy(a => a.ObjectLabel).ToList();

            return listAttributes;
        }

        /// <summary>
        /// Returns null when either name is empty, and an empty list when the schema has no
        /// entities or none by that name. Otherwise it returns the column-picker attributes of the
        /// named entity. The entity ID text passed on is never empty, so the null branch of
        /// GetAttributesForColumnPicker is not reached from here.
        /// </summary>
        public static List<MetadataObjectView> GetAttributesBySchemaAndName(string schema, string entity)
        {
            if (string.IsNullOrEmpty(schema) || string.IsNullOrEmpty(entity))
            {
                return null;
            }

            List<MetadataObjectView> entityAttributes = new List<MetadataObjectView>();

            if (SessionCommon.DdlManagerInstance.Schemas[schema].Entities.Count > 0 && SessionCommon.DdlManagerInstance.Schemas[schema].Entities.Contains(entity))
            {
                Entity selEntity = SessionCommon.DdlManagerInstance.Schemas[schema].Entities[entity];

                entityAttributes = GetAttributesForColumnPicker(selEntity.EntityID.ToString()).OrderBy(a => a.ParentLabel).ThenBy(a => a.ObjectLabel).ToList();
            }

            return entityAttributes;

        }

        /// <summary>
        /// Turns the DDL data types into a list and converts it to a DataTable through
        /// CollectionHelper, with no caching.
        /// </summary>
        public static DataTable GetMetaDataTypes()
        {
            DataTypeCollection dataTypeCollection = SessionCommon.DdlManagerInstance.DataTypes;
            List<DataType> objectIdLabelList = dataTypeCollection.ToList();

            DataTable source = CollectionHelper.ConvertTo(objectIdLabelList);

            return source;
        }

        /// <summary>
        /// Same as GetMetaDataTypes, but for all schemas in the DDL manager.
        /// </summary>
        public static DataTable GetMetaDataSchemas()
        {
            SchemaCollection dataTypeCollection = SessionCommon.DdlManagerInstance.Schemas;
            List<Schema> objectIdLabelList = dataTypeCollection.ToList();

            DataTable source = CollectionHelper.ConvertTo(objectIdLabelList);

            return source;
        }

        /// <summary>
        /// Returns enabled LDM entities only, in collection order and uncached.
        /// </summary>
        public static List<Entity> GetMetaDataEntities()
        {
            List<Entity> objectIdLabelList = SessionCommon.DdlManagerInstance.LDM.Entities.Where(a => a.Enabled).ToList();

            return objectIdLabelList;
        }

        /// <summary>
        /// Unlike GetAttributesForColumnPicker, bad input gives an empty list rather than null or
        /// an exception: null, empty and non-numeric text all return early. Attributes are taken
        /// from every attribute group of the entity with no Enabled check, then sorted by Label.
        /// </summary>
        public static List<TALLENEX.GalveVo.Framework.ContractModel.Common.IdNameLabel> GetAttributesForEntity(string selEntityId)
        {
            long entityId = -1;
            
            if (string.IsNullOrEmpty(selEntityId) || !long.TryParse(selEntityId, out entityId))
            {
                return new List<TALLENEX.GalveVo.Framework.ContractModel.Common.IdNameLabel>();
            }

            List<TALLENEX.GalveVo.Framework.ContractModel.Common.IdNameLabel> listAttributes = new List<TALLENEX.GalveVo.Framework.ContractModel.Common.IdNameLabel>();
            
            TALLENEX.TM.Framework.DDL.Entity entity = SessionCommon.DdlManagerInstance.Get<TALLENEX.TM.Framework.DDL.Entity>(entityId);
            
            foreach (TALLENEX.TM.Framework.DDL.AttributeGroup grp in entity.AttributeGroups)
            {
                foreach (TALLENEX.TM.Framework.DDL.Attribute attr in grp.Attributes)
                {
                    listAttributes.Add(
                        new TALLENEX.GalveVo.Framework.ContractModel.Common.IdNameLabel() 
                        { 
                            Id = attr.AttributeID, 
                            Name = attr.AttributeName, 
                            Label = attr.AttributeLabel
                        }
                    );
                }
            }

            if (listAttributes.Count > 0)
            {
                listAttributes.Sort(
                    delegate(TALLENEX.GalveVo.Framework.ContractModel.Common.IdNameLabel a, TALLENEX.GalveVo.Framework.ContractModel.Common.IdNameLabel b)
                    {
                        // string.CompareTo compares using the current culture, so the order
                        // follows culture rules rather than ordinal character codes.
                        return a.Label.CompareTo(b.Label);
                    }
                );
            }

            return listAttributes;
        }

        /// <summary>
        /// The values dictionary must hold "AttributeName", "AttributeLabel" and "DataType". A
        /// missing key throws KeyNotFoundException before anything is committed. The attribute is
        /// created from the schema's SchemaTypes, placed in the given group and given its data
        /// type, and only then does the single Commit save it.
        /// </summary>
        public static void InsertAttribute(long SchemaId, long AttributeGroupId, Dictionary<string, object> values)
        {

            // One manager for the whole change: each read of DdlManagerInstance builds a new one.
            var ddl = SessionCommon.DdlManagerInstance;
            TALLENEX.TM.Framework.DDL.Schema schema = ddl.Schemas.GetByID(SchemaId);

            TALLENEX.TM.Framework.DDL.Attribute attr = ddl.Create<TALLENEX.TM.Framework.DDL.Attribute>(schema.SchemaTypes);

            attr.AttributeName = values["AttributeName"].ToString();
            attr.AttributeLabel = values["AttributeLabel"].ToString();

            attr.AttributeGroup = ddl.Get<TALLENEX.TM.Framework.DDL.AttributeGroup>(AttributeGroupId);
            
            // Data Type
            long dataTypeId = Convert.ToInt64(values["DataType"]);
            // DataType may arrive as a number or a numeric string, since Convert.ToInt64 accepts
            // both. The type is then resolved through the same manager's DataTypes collection.
            attr.DataType = ddl.DataTypes.GetByID(dataTypeId);
            
            // The cached lists above are not refreshed by this call, since
            // MetaDataDependencyCacheKey is not touched.
            ddl.Commit();
        }

        /// <summary>
        /// Changes the name, label and data type of an existing attribute and leaves its group as
        /// it is. The values dictionary must hold "AttributeId", "AttributeName", "AttributeLabel"
        /// and "DataType". The Get, the edits and the Commit all go through the single ddl
        /// reference, so the commit covers the attribute that was loaded.
        /// </summary>
        public static void UpdateAttribute(Dictionary<string, object> values)
        {

            // Attribute
            long attributeId = Convert.ToInt64(values["AttributeId"]);

            var ddl = SessionCommon.DdlManagerInstance;
            TALLENEX.TM.Framework.DDL.Attribute attr = ddl.Get<TALLENEX.TM.Framework.DDL.Attribute>(attributeId);

            attr.AttributeName = values["AttributeName"].ToString();
            attr.AttributeLabel = values["AttributeLabel"].ToString();

            // Data Type
            long dataTypeId = Convert.ToInt64(values["DataType"]);
            attr.DataType = ddl.DataTypes.GetByID(dataTypeId);

            ddl.Commit();
        }
    }
}
