/*
 * Answers metadata queries over the DDL object model. GetBranch walks one schema's entities,
 * attribute groups and attributes into a flat list of parent-linked nodes. The tree-view methods
 * hand the LDM or source schemas to EntityTreeviewHelper. The attribute list methods filter
 * attributes by search text and map them to MetadataObjectView records. The remaining methods
 * resolve entity and attribute names or pass straight through to SchemaHelper. The class holds no
 * fields, so calls share no instance state; methods that read the model create their own
 * DDLObjectManager or DDLService inside the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.ContractModel;

namespace TALLENEX.GalveVo.Framework.Metadata.Service
{
    public class MetadataService : IMetadata
    {
        /// <summary>
        /// This method gets the branch of metadata xml for a schema.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetBranchResponse GetBranch(GetBranchRequest request)
        {
            GetBranchResponse response = new GetBranchResponse();

            // The result is flat, not nested: each node carries its parent's id, and the caller
            // rebuilds the hierarchy from those ids.
            List<Node> nodes = new List<Node>();

            #region Create Schema Level

            // Initialize new schema manager 
            DDLObjectManager dDLObjectManager = new DDLObjectManager();
            // When this lookup yields null, every level block is skipped and the response carries
            // an empty node list.
            Schema schema = dDLObjectManager.Schemas[request.SchemaName];

            if (schema != null)
            {

                // Schema Level
                if (request.IncludeSchemaLevel)
                {
                    // The schema node gets a null parent id, which makes it the root of the
                    // branch.
                    nodes.Add(new Node(schema.ID, null, schema.SchemaLabel, Node.NodeType.Schema));
                }

                #endregion

                #region Create Entity Level

                // An excluded level passes its own parent id down, so children attach to the
                // nearest included ancestor. With the schema level off, entities get a null parent
                // and become roots themselves.
                long? schemaParentId = request.IncludeSchemaLevel ? (long?)schema.ID : null;

                // The entity loop runs whenever any deeper level is requested, even if entity
                // nodes are not added. It is the only route down to groups and attributes.
                if (request.IncludeEntityLevel || request.IncludeAttributeGroupLevel ||
                    request.IncludeAttributeLevel)
                {
                    foreach (Entity entity in schema.Entities)
                    {
                        if (request.IncludeEntityLevel)
                        {
                            // Disabled entities are still listed; their label gets two spaces and
                            // "(hidden)" appended, and that suffix takes part in the sort below.
                            nodes.Add(new Node(entity.ID, schemaParentId, entity.Enabled ? entity.EntityLabel : entity.EntityLabel + "  (hidden)", Node.NodeType.Entity));
                        }

                        #endregion

                        #region Create Attribute Group Level

                        // Example: schema level on and entity level off, so entityParentId is
                        // schema.ID. Attribute groups then hang directly under the schema node.
                        long? entityParentId = request.IncludeEntityLevel ? new long?(entity.ID) : schemaParentId;

                        if (request.IncludeAttributeGroupLevel || request.IncludeAttributeLevel)
                        {
                            foreach (AttributeGroup attributeGroup in entity.AttributeGroups)
                            {
                                if (request.IncludeAttributeGroupLevel)
                                {
                                    nodes.Add(new Node(attributeGroup.ID, entityParentId, attributeGroup.Enabled ? attributeGroup.AttributeGroupLabel : attributeGroup.AttributeGroupLabel + "  (hidden)", Node.NodeType.AttributeGroup));
                                }

                                #endregion

                                #region Create Attribute Level

                                // Same fallback again: with the group level off, attributes take
                                // the entity's id, or the schema's id if entities are also off.
                                long? attributeGroupParentId = request.IncludeAttributeGroupLevel
                                                                   ? new long?(attributeGroup.ID)
                                                                   : entityParentId;
                                if (request.IncludeAttributeLevel)
                                {


                                    foreach (TALLENEX.TM.Framework.DDL.Attribute attribute in attributeGroup.Attributes)
                                    {
                                        nodes.Add(NewAttributeNode(attribute, attributeGroupParentId));
                                    }
                                }

                                #endregion
                            }
                        }
                    }
                }
            }

            if (nodes.Count > 0)
            {
                // Sorts by Text across all levels together, so the list comes back alphabetical
                // rather than grouped by hierarchy. The parent ids are what keep the tree
                // structure intact.
                nodes.Sort(
                    delegate(Node a, Node b) { return a.Text.CompareTo(b.Text); });
            }
            // Nodes is set even when no schema was found, so callers get an empty list, not null.
            response.Nodes = nodes;

            return response;
        }

        /// <summary>
        /// Returns a Node object with an enum for its type and contains its parents Id and Attribute's lookup name.
        /// </summary>
        private static Node NewAttributeNode(TALLENEX.TM.Framework.DDL.Attribute attribute, long? parentId)
        {
            // An attribute with no lookup reports the literal "(none)" as its lookup name.
            string lookupName = (attribute.AttributeLookup == null) ? "(none)" : attribute.AttributeLookup.Name;
            return new Node(attribute.ID, parentId, attribute.Enabled ? attribute.AttributeLabel : attribute.AttributeLabel + "  (hidden)", Node.NodeType.Attribute, lookupName);
        }

        /// <summary>
        /// This method will return the LDM full tree ordered by the schema label.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetLDMEntityTreeviewResponse GetLDMEntityTreeview(GetLDMEntityTreeviewRequest request)
        {
            GetLDMEntityTreeviewResponse response = new GetLDMEntityTreeviewResponse();

            List<EntityTreeView> entityTreeViewList = new List<EntityTreeView>();
            // The single LDM schema is built into the tree. The exclude flags from the request are
            // passed through unchanged to control attribute and primary-key entries.
            Schema currentSchema = EntityTreeviewHelper.GetLdm();
            entityTreeViewList = EntityTreeviewHelper.AddSchemaToTreeView(entityTreeViewList, currentSchema, request.ExcludeAttributes, request.ExcludePrimary);
            response.TreeView = EntityTreeviewHelper.SortByLabel(entityTreeViewList);
            return response;
        }

        /// <summary>
        /// This method will return the source full tree ordered by the schema label.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetSourceEntityTreeviewResponse GetSourceEntityTreeview(GetSourceEntityTreeviewRequest request)
        {
            GetSourceEntityTreeviewResponse response = new GetSourceEntityTreeviewResponse();
            List<EntityTreeView> entityTreeViewList = new List<EntityTreeView>();

            SchemaCollection sourceSchemaList = EntityTreeviewHelper.GetSourceSchemas();
            foreach (TALLENEX.TM.Framework.DDL.Schema schema in sourceSchemaList)
            {
                // AddSchemaToTreeView returns the list it was given, which is reassigned here, so
                // entries accumulate across all source schemas.
                entityTreeViewList = EntityTreeviewHelper.AddSchemaToTreeView(entityTreeViewList, schema, request.ExcludeAttributes, request.ExcludePrimary);
            }

            // Sorting happens once after all schemas are added, so entries from different source
            // schemas interleave by label.
            response.TreeView = EntityTreeviewHelper.SortByLabel(entityTreeViewList);
            return response;
        }



        public GetListAttributesResponse GetListAttributes(GetListAttributesRequest request)
        {
            var response = new GetListAttributesResponse();

            var ddlService = new DDLService();

            Entity entity = ddlService.Get<Entity>(request.EntityId);

            // Each attribute is matched on its label, or on its name when the label is empty,
            // lowercased on both sides; its attribute group must also be enabled. Example: empty
            // label, name "CustomerId", search "cust" gives "customerid" containing "cust", so it
            // matches. An empty search string matches every attribute in an enabled group.
            List<TALLENEX.TM.Framework.DDL.Attribute> filteredAttributes = entity.Attributes.Where(a => (string.IsNullOrEmpty(a.AttributeLabel) ? a.AttributeName.ToLower().Contains(request.SearchText.ToLower()) && a.AttributeGroup.Enabled : a.AttributeLabel.ToLower().Contains(request.SearchText.ToLower()) && a.AttributeGroup.Enabled)).ToList<TALLENEX.TM.Framework.DDL.Attribute>();

            response.Attributes = new List<MetadataObjectView>();

            foreach (var attribute in filteredAttributes)
            {
                // Full name and full label are dotted three-part paths of schema, entity and
                // attribute, built from names and from labels respectively.
                response.Attributes.Add(new MetadataObjectView()
                {
                    ObjectId = attribute.AttributeID,
                    ObjectName = attribute.AttributeName,
                    ObjectLabel = attribute.AttributeLabel,

                    ObjectFullName = entity.Schema.SchemaName + "." + entity.EntityName + "." + attribute.AttributeName,
                    ObjectFullLabel = entity.Schema.SchemaLabel + "." + entity.EntityLabel + "." + attribute.AttributeLabel,

                    ParentId = attribute.AttributeGroup.AttributeGroupID,
                    ParentName = attribute.AttributeGroup.AttributeGroupName,
                    ParentLabel = attribute.AttributeGroup.AttributeGroupLabel,

                    ObjectType = ObjectViewType.Attribute,

                    ObjectDataType = attribute.DataType.DataTypeID
                });
            }

            return response;
        }

        public GetListAttributesByIdResponse GetListAttributesById(GetListAttributesByIdRequest request)
        {
            var response = new GetListAttributesByIdResponse();

            if (request == null)
            {
                // A null request returns a response whose Attributes list was never created, so it
                // is null.
                return response;
            }

            var ddlService = new DDLService();

            response.Attributes = new List<MetadataObjectView>();

            // SearchText is normalized once on the request object itself: null becomes "" and
            // anything else is lowercased. The filters below therefore compare against it without
            // lowercasing it again.
            request.SearchText = string.IsNullOrEmpty(request.SearchText) ? "" : request.SearchText.ToLower();

            if (request.EntityIds != null && request.EntityIds.Count > 0)
            {
                foreach (var entityId in request.EntityIds)
                {
                    var entity = ddlService.Get<Entity>(entityId);

                    // The primary-key clause reduces to !ExcludePrimary || !IsPrimary: primary
                    // attributes are dropped only when ExcludePrimary is set.
                    List<TALLENEX.TM.Framework.DDL.Attribute> filteredAttributes = entity.Attributes
                                        .Where(a => (string.IsNullOrEmpty(a.AttributeLabel)
                                        ? a.AttributeName.ToLower().Contains(request.SearchText) && a.AttributeGroup.Enabled && (!request.ExcludePrimary || (request.ExcludePrimary && !a.IsPrimary)) // making sure when ExcludePrimary is true, the IsPrimary flag is false
                                        : a.AttributeLabel.ToLower().Contains(request.SearchText) && a.AttributeGroup.Enabled && (!request.ExcludePrimary || (request.ExcludePrimary && !a.IsPrimary)))).ToList<TALLENEX.TM.Framework.DDL.Attribute>();
                    // Attributes from all requested entities are appended to one list in entity
                    // order, with no sorting.
                    foreach (var attribute in filteredAttributes)
                    {
                        response.Attributes.Add(new MetadataObjectView()
                        {
                            ObjectId = attribute.AttributeID,
                            ObjectName = attribute.AttributeName,
                            ObjectLabel = attribute.AttributeLabel,

                            ObjectFullName = entity.Schema.SchemaName + "." + entity.EntityName + "." + attribute.AttributeName,
                            ObjectFullLabel = entity.Schema.SchemaLabel + "." + entity.EntityLabel + "." + attribute.AttributeLabel,

                            ParentId = attribute.AttributeGroup.AttributeGroupID,
                            ParentName = attribute.AttributeGroup.AttributeGroupName,
                            ParentLabel = attribute.AttributeGroup.AttributeGroupLabel,

                            ObjectType = ObjectViewType.Attribute,

                            ObjectDataType = attribute.DataType.DataTypeID
                        });
                    }
                }
            }

            //only applies for source as LDM does not have tags
            if (request.AttributesIds != null && request.AttributesIds.Count > 0)
            {
                // This path appends to the same list as the entity path with no duplicate check.
                // An attribute named both directly and through its entity appears twice.
                // ExcludePrimary is not applied here.
                foreach (var attributeId in request.AttributesIds)
                {
                    var attribute = ddlService.Get<TALLENEX.TM.Framework.DDL.Attribute>(attributeId);

                    // Same label-or-name rule as the entity filter, so the two paths match the
                    // same text for a given attribute.
                    string label = string.IsNullOrEmpty(attribute.AttributeLabel) ? attribute.AttributeName
                        : attribute.AttributeLabel;

                    label = label.ToLower();

                    if (label.Contains(request.SearchText) && attribute.AttributeGroup.Enabled)
                    {
                        // The owning entity is reached through the attribute's group, because this
                        // path starts from an attribute id rather than an entity id.
                        var entity = attribute.AttributeGroup.Entity;
                        response.Attributes.Add(new MetadataObjectView()
                        {
                            ObjectId = attribute.AttributeID,
                            ObjectName = attribute.AttributeName,
                            ObjectLabel = attribute.AttributeLabel,

                            ObjectFullName = entity.Schema.SchemaName + "." + entity.EntityName + "." + attribute.AttributeName,
                            ObjectFullLabel = entity.Schema.SchemaLabel + "." + entity.EntityLabel + "." + attribute.AttributeLabel,

                            ParentId = attribute.AttributeGroup.AttributeGroupID,
                            ParentName = attribute.AttributeGroup.AttributeGroupName,
                            ParentLabel = attribute.AttributeGroup.AttributeGroupLabel,

                            ObjectType = ObjectViewType.Attribute,

                            ObjectDataType = attribute.DataType.DataTypeID,
                        });
                    }
                }
            }

            return response;
        }

        public GetEntitiesByTagRuleTypeResponse GetEntitiesByTagRuleType(GetEntitiesByTagRuleTypeRequest request)
        {
            // A zero TagRuleTypeId is rejected the same way as a null request, with an
            // ArgumentNullException naming "request".
            if (request == null || request.TagRuleTypeId == 0)
            {
                throw new ArgumentNullException("request");
            }

            GetEntitiesByTagRuleTypeResponse response = new GetEntitiesByTagRuleTypeResponse();

            DDLService dDLService = new DDLService();

            // Only type id 32 selects the full source schema collection; every other id leaves
            // schemas null and falls into the single-schema branch below.
            SchemaCollection schemas =
                request.TagRuleTypeId == 32L ? dDLService.SourceSchemas : null;

            response.EntityNames = new List<string>();

            if (schemas == null)
            {
                // In this branch, id 37 reads the schema keyed "adm" and any other nonzero id
                // reads the LDM. The list created above is replaced by the helper's result.
                response.EntityNames =
                    MetadataManager.GetEntityFullNamesForSchema(request.TagRuleTypeId == 37L
                                                                    ? dDLService.Schemas["adm"]
                                                                    : dDLService.LDM);
            }
            else
            {
                foreach (Schema schema in schemas)
                {
                    // Names from each source schema are appended in collection order and are not
                    // sorted.
                    response.EntityNames.AddRange(MetadataManager.GetEntityFullNamesForSchema(schema));
                }
            }

            return response;
        }


        public GetFullAttributeNameResponse GetFullAttributeName(GetFullAttributeNameRequest request)
        {
            var response = new GetFullAttributeNameResponse();

            DDLService dDLService = new DDLService();

            Entity entity = dDLService.Get<Entity>(request.EntityId);

            // The requested name is matched against each attribute's label, or its name when the
            // label is empty, ignoring case.
            string attributeLabel = request.AttributeName;

            if (entity != null)
            {
                TALLENEX.TM.Framework.DDL.Attribute attribute = entity.Attributes.Where(a => (string.IsNullOrEmpty(a.AttributeLabel) ? a.AttributeName.ToLower() == attributeLabel.ToLower() : a.AttributeLabel.ToLower() == attributeLabel.ToLower())).FirstOrDefault<TALLENEX.TM.Framework.DDL.Attribute>();

                if (attribute != null)
                {
                    // The result mixes schema name, entity label and the request's text in its
                    // original casing. Example: schema "src", entity label "Orders", request
                    // "amount" gives "src.Orders.amount". FullAttributeName stays unset when the
                    // entity or attribute is not found.
                    response.FullAttributeName = string.Format("{0}.{1}.{2}", entity.Schema.SchemaName, entity.EntityLabel, attributeLabel);
                }
            }

            return response;
        }

        public GetFullAttributeLabelResponse GetFullAttributeLabel(GetFullAttributeLabelRequest request)
        {
            var response = new GetFullAttributeLabelResponse();

            // Resolution is delegated entirely to SchemaHelper, with its flag argument fixed to
            // true.
            response.AttributeLabel = SchemaHelper.GetAttributeFullLabelFromFourPartsName(request.AttributeName, true);

            return response;
        }

        [Obsolete("Causes name/label problems")]
        public ValidateAttributeLabelResponse ValidateSourceAttributeLabel(ValidateAttributeLabelRequest request)
        {
            var response = new ValidateAttributeLabelResponse();
            // Validity is decided by SchemaHelper's source check on the raw label.
            response.IsValid = SchemaHelper.IsValidSourceAttributeThreePartsLabel(request.Label);
            return response;
        }

        [Obsolete("Causes name/label problems")]
        public ValidateAttributeLabelResponse ValidateDestinationAttributeLabel(ValidateAttributeLabelRequest request)
        {
            var response = new ValidateAttributeLabelResponse();
            // Same as the source variant, but the label is checked against the LDM.
            response.IsValid = SchemaHelper.IsValidLDMAttributeThreePartsLabel(request.Label);
            return response;
        }

        [Obsolete("Causes name/label problems. Should use GetListAttributesById method.")]
        public GetSourceAttributeListResponse GetSourceAttributeList(GetSourceAttributeListRequest request)
        {
            var response = new GetSourceAttributeListResponse();
            // The search runs over the request's list with the helper's flag argument fixed to
            // false.
            response.AttributeLabelList = SchemaHelper.SearchLabelsInSources(request.List, request.SearchString, false);
            return response;
        }

        [Obsolete("Causes name/label problems. Should use GetListAttributesById method.")]
        public GetDestinationAttributeListResponse GetDestinationAttributeList(GetDestinationAttributeListRequest request)
        {
            var response = new GetDestinationAttributeListResponse();
            // Like the source search, but against the LDM, and the request's IncludePrimaryKeys
            // decides whether primary keys can appear in the results.
            response.AttributeLabelList = SchemaHelper.SearchLabelsInLDM(request.List, request.SearchString, false,request.IncludePrimaryKeys);
            return response;
        }
    }
}
