/*
 * Keeps an editable list of attribute rows for one metadata node in session state. A grid uses it
 * to select, add, update, hide and delete rows, and the changes are then written to a logical
 * schema and its history schema. LoadIntoSessionState fills the current list, either from the DDL
 * service or from a per-node cache held in session, and edits work on that current list.
 * SaveIntoSessionState puts the list back in the cache under the node id. CommitFromSessionState
 * walks every cached node, commits each list through CommitSessionState, then clears the cache and
 * reloads the node. Rows not yet stored have negative ids, and disabled rows carry a "  (hidden)"
 * label suffix that is stripped on commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Manager;

namespace TALLENEX.GalveVo.UI
{
	public class GuiAttribute
	{
		#region Properties

		public long Id { get; set; }

		public bool IsNew
		{
			// Rows created by Insert get negative ids until they are committed, and an id of 0
			// counts as neither new nor existing.
			get { return (this.Id < 0); }
		}

		public bool IsExisting
		{
			// Stored rows carry their positive DDL id, and CommitSessionState edits these rows
			// while adding all others.
			get { return (this.Id > 0); }
		}

		public bool Enabled { get; set; }

        /// <summary>
        /// Holds the ordinal of the row's attribute group, which Select sorts by; it is refreshed
        /// from the DDL manager whenever Update changes the group.
        /// </summary>
        public int GroupOrdinal { get; private set; }

		public int Ordinal { get; set; }

		public long AttributeGroupId { get; set; }

		public string Name { get; set; }

		public bool IsUserObject { get; set; }

		public string Label { get; set; }

		public long DataTypeId { get; set; }

		public long? Length { get; set; }

		public long? Scale { get; set; }

		public long? Precision { get; set; }

		public long? AttributeLookupId { get; set; }

		public long? RelatedEntityId { get; set; }

		internal static List<GuiAttribute> GuiAttributes
		{
			get 
            {
				// When nothing is stored yet, a fresh list is returned without being saved.
				// Callers that change the list must therefore assign it back through the setter,
				// as every mutating method here does.
				return (System.Web.HttpContext.Current.Session["GuiAttribute.List"] != null)
					? (List<GuiAttribute>)System.Web.HttpContext.Current.Session["GuiAttribute.List"]
					: new List<GuiAttribute>();
			}
			private set { System.Web.HttpContext.Current.Session["GuiAttribute.List"] = value; }
		}

        /// <summary>
        /// Holds the labels of parent-entity attributes outside the loaded node.
        /// ThrowIfDuplicateLabel reads them, so a label must also be unique across the rest of the
        /// entity.
        /// </summary>
        internal static List<string> RestOfEntityLabels
        {
            get
            {
                return (System.Web.HttpContext.Current.Session["GuiAttribute.RestOfEntityLabels"] != null)
                    ? (List<string>)System.Web.HttpContext.Current.Session["GuiAttribute.RestOfEntityLabels"]
                    : new List<string>();
            }
            private set { System.Web.HttpContext.Current.Session["GuiAttribute.RestOfEntityLabels"] = value; }
        }

		#endregion

		#region Construction and initialization

        private static void ThrowIfDuplicateLabel(long id, string label) 
        {
            // The comparison ignores the hidden marker, so "Code  (hidden)" and "Code" collide.
            // The row with the given id is skipped so that an update can keep its own label;
            // Insert passes 0, which matches neither a negative nor a positive id.
            string plainLabel = label.Replace("  (hidden)", "");
            if (GuiAttributes.Exists(a => a.Label.Replace("  (hidden)", "") == plainLabel && a.Id != id) || RestOfEntityLabels.Contains(plainLabel))
            {
                throw new ApplicationException("The field name specified already exists.");
            }
        }

        public GuiAttribute(long id, int ordinal, long attributeGroupId, string name, string label, 
            long dataTypeId, long? length, long? scale, long? precision, long? attributeLookupId, long? relatedEntityId, bool enabled)
		{
			this.Id = id;
            // Needs SessionCommon.DdlManagerInstance to be set and to know the group; the
            // DDL-based constructor below also runs this lookup before overwriting the result.
            this.GroupOrdinal = SessionCommon.DdlManagerInstance.Get<AttributeGroup>(attributeGroupId).Ordinal;
			this.Ordinal = ordinal;
			this.AttributeGroupId = attributeGroupId;
			this.Name = name;
            // A disabled row gets the marker appended once, so "Code" with enabled false becomes
            // "Code  (hidden)", while a label that already has the marker is kept as it is.
            this.Label = !enabled && !label.Contains("  (hidden)") ? label + "  (hidden)" : label;
			this.DataTypeId = dataTypeId;
			this.Length = length;
			this.Scale = scale;
			this.Precision = precision;
			this.AttributeLookupId = attributeLookupId;
			this.RelatedEntityId = relatedEntityId;
            this.Enabled = enabled;
			// Rows built from raw values are treated as user objects; the DDL-based constructor
			// replaces this flag with the stored one.
			this.IsUserObject = true;
		}

		public GuiAttribute(TALLENEX.TM.Framework.DDL.Attribute attribute)
            : this(attribute.ID, attribute.Ordinal, attribute.AttributeGroup.ID, attribute.Name, attribute.AttributeLabel,
            attribute.DataType.ID, attribute.Length, attribute.Scale, attribute.Precision, attribute.AttributeLookupID, attribute.RelatedEntityID, attribute.Enabled)
        {
            // Takes the ordinal straight from the attribute's own group object and copies the
            // stored user-object flag.
            this.GroupOrdinal = attribute.AttributeGroup.Ordinal;
            this.IsUserObject = attribute.IsUserObject;
            this.Enabled = attribute.Enabled;
		}

		#endregion

		public static List<GuiAttribute> Select()
		{
			// Get all session attributes 
			List<GuiAttribute> list = GuiAttribute.GuiAttributes;
			
			// Sort by group ordinal then attribute ordinal
			list.Sort(delegate(GuiAttribute a, GuiAttribute b)
			{
                // Sorts the stored session list in place. Group ordinal decides first, so (group
                // 1, ordinal 5) comes before (group 2, ordinal 0); the row ordinal only breaks
                // ties.
                int result = a.GroupOrdinal.CompareTo(b.GroupOrdinal);
                if (result != 0)
                {
                    return result;
                }
				return a.Ordinal.CompareTo(b.Ordinal);
			});

			return list;
		}

        public static int SetEntityState(long attId, bool state)
        {
            List<GuiAttribute> guiAttributes = GuiAttribute.GuiAttributes;

            // attId must be in the session list, because Find returns null otherwise and the next
            // line throws.
            GuiAttribute attribute = guiAttributes.Find(a => a.Id == attId);
            attribute.Enabled = state;
            // Disabling appends the marker once; when state is true the label is left unchanged.
            attribute.Label = !state && !attribute.Label.Contains("  (hidden)") ? attribute.Label + "  (hidden)" : attribute.Label;

            GuiAttribute.GuiAttributes = guiAttributes;

            // Always returns 1, as Insert, Update, ClearRelatedId and Delete also do.
            return 1;
        }

		public static int Insert(long attributeGroupId, string label, long dataTypeId, long? length, long? scale, long? precision, long? attributeLookupId, long? relatedEntityId, bool enabled)
		{
            ThrowIfDuplicateLabel(0, label);

			List<GuiAttribute> guiAttributes = GuiAttribute.GuiAttributes;
            // Finds the lowest id, starting from 0, so the new id sits below every existing one.
            // For example, ids 5, 7 and -1 give -2, and a list with only positive ids gives -1.
            long minId = 0;
            foreach (GuiAttribute a in guiAttributes) 
            {
                if (minId > a.Id)
                {
                    minId = a.Id;
                }
            }
            // The stored name is derived from the label only here; Update later changes the label
            // but never the name.
            string name = TALLENEX.TM.Utilities.DBUtils.ToDatabaseObjectName(label);
			// The ordinal is the current row count, so a list of four rows gives the new row
			// ordinal 4.
			guiAttributes.Add(new GuiAttribute(minId - 1, guiAttributes.Count, attributeGroupId, name, label,
				dataTypeId, length, scale, precision, attributeLookupId, relatedEntityId, enabled));

			GuiAttribute.GuiAttributes = guiAttributes;
			
			return 1;
		}

		public static int Update(long id, int ordinal, long attributeGroupId, string label, long dataTypeId, long? length, long? scale, long? precision, long? attributeLookupId, long? relatedEntityId, bool enabled)
		{
            ThrowIfDuplicateLabel(id, label);

			List<GuiAttribute> guiAttributes = GuiAttribute.GuiAttributes;

			// id must be in the session list, or the next line throws.
			GuiAttribute attribute = guiAttributes.Find(a => a.Id == id);
			attribute.AttributeGroupId = attributeGroupId;
			// The group ordinal is refreshed so that Select sorts the row under its new group.
			attribute.GroupOrdinal = SessionCommon.DdlManagerInstance.Get<AttributeGroup>(attributeGroupId).Ordinal;
            // The marker follows the row's current Enabled value, which Update itself never
            // changes.
            attribute.Label = !attribute.Enabled && !label.Contains("  (hidden)") ? label + "  (hidden)" : label;
			attribute.DataTypeId = dataTypeId;
			attribute.Length = length;
			attribute.Precision = precision;
			attribute.Scale = scale;
			attribute.AttributeLookupId = attributeLookupId;
			attribute.RelatedEntityId = relatedEntityId;

			GuiAttribute.GuiAttributes = guiAttributes;

			return 1;
		}

		public static int ClearRelatedId(long id)
		{
			List<GuiAttribute> guiAttributes = GuiAttribute.GuiAttributes;
			GuiAttribute attribute = guiAttributes.Find(a => a.Id == id);
			// Only the pending row changes; CommitSessionState removes the stored relationship
			// when it sees the difference.
			attribute.RelatedEntityId = null;
			GuiAttribute.GuiAttributes = guiAttributes;
			return 1;
		}

		public static int Delete(long id)
		{
			List<GuiAttribute> guiAttributes = GuiAttribute.GuiAttributes;
			GuiAttribute attribute = guiAttributes.Find(a => a.Id == id);
			// Removes the row from the pending list only; CommitSessionState commits the rows that
			// remain and deletes no stored attribute.
			guiAttributes.Remove(attribute);
			GuiAttribute.GuiAttributes = guiAttributes;

			return 1;
		}

		public static void ClearSessionDictionary()
		{
			// Drops the cached DDL manager and the per-node attribute cache, so the next
			// LoadIntoSessionState call for a node reads from the DDL service again.
			SessionCommon.DdlManagerInstance = null;
			System.Web.HttpContext.Current.Session["dicAttributes"] = null;
		}

        public static void ClearSessionDictionaryItem(long key)
        {
            // Throws if the cache was never created, while removing a key that is absent changes
            // nothing.
            Dictionary<long, List<GuiAttribute>> dicAttributes = System.Web.HttpContext.Current.Session["dicAttributes"] as Dictionary<long, List<GuiAttribute>>;
            dicAttributes.Remove(key);
        }

		public static void LoadIntoSessionState(TALLENEX.GalveVo.Framework.ContractModel.Metadata.Node node)
		{
            // Clear the attributes list
			if (node == null)
			{
				// A null node empties both current lists without touching the per-node cache.
				GuiAttribute.GuiAttributes = new List<GuiAttribute>();
				GuiAttribute.RestOfEntityLabels = new List<string>();
				return;
			}

            // Create a dictionary if it doesn't exist
			if (System.Web.HttpContext.Current.Session["dicAttributes"] == null)
			{
				System.Web.HttpContext.Current.Session["dicAttributes"] = new Dictionary<long, List<GuiAttribute>>();
			}

			Dictionary<long, List<GuiAttribute>> dicAttributes = System.Web.HttpContext.Current.Session["dicAttributes"] as
				Dictionary<long, List<GuiAttribute>>;

            // Load the attributes from the dictionary and return it
			if (dicAttributes.ContainsKey(node.Id))
			{
				// A cached node restores the RestOfEntityLabels stored for it.
				GuiAttribute.GuiAttributes = dicAttributes[node.Id];
				Dictionary<long, List<string>> dicCachedLabels = System.Web.HttpContext.Current.Session["dicRestOfEntityLabels"] as Dictionary<long, List<string>>;
				GuiAttribute.RestOfEntityLabels = (dicCachedLabels != null && dicCachedLabels.ContainsKey(node.Id)) ? dicCachedLabels[node.Id] : new List<string>();
				return;
			}

			// Load attributes for the node
			List<GuiAttribute> listAttributes = new List<GuiAttribute>();
			List<string> listRestOfEntityAttributeLabels = new List<string>();
			DDLService ddlService = new DDLService();

			// Entity nodes load the entity's attributes, and every other node type is loaded as an
			// attribute group with node.Id.
			AttributeCollection nodeAttributes =
				node.ContentType == Node.NodeType.Entity
				? ddlService.Get<Entity>(node.Id).Attributes
				: ddlService.Get<AttributeGroup>(node.Id).Attributes;

			foreach (TALLENEX.TM.Framework.DDL.Attribute attribute in nodeAttributes)
			{
				listAttributes.Add(new GuiAttribute(attribute));
			}

            // If field (i.e. attribute), get all attributes for parent entity
			if (node.ContentType == Node.NodeType.Attribute)
			{
				// For Attribute nodes, ParentId must hold the owning entity id. The labels of that
				// entity's other attributes feed the duplicate-label check.
				AttributeCollection parentEntityAttributes = ddlService.Get<Entity>(node.ParentId.Value).Attributes;
				foreach (TALLENEX.TM.Framework.DDL.Attribute a in parentEntityAttributes)
				{
					if (!nodeAttributes.Contains(a))
					{
						listRestOfEntityAttributeLabels.Add(a.AttributeLabel);
					}
				}
			}

			// Set the session state 
			GuiAttribute.GuiAttributes = listAttributes;

			// Add the list to the dictionary stored in session state
			dicAttributes.Add(node.Id, listAttributes);

			// Store the rest of entity attributes
			GuiAttribute.RestOfEntityLabels = listRestOfEntityAttributeLabels;
			// Labels are cached per node beside dicAttributes, so that the cached path above can
			// restore them.
			Dictionary<long, List<string>> dicRestOfEntityLabels = (System.Web.HttpContext.Current.Session["dicRestOfEntityLabels"] as Dictionary<long, List<string>>) ?? new Dictionary<long, List<string>>();
			dicRestOfEntityLabels[node.Id] = listRestOfEntityAttributeLabels;
			System.Web.HttpContext.Current.Session["dicRestOfEntityLabels"] = dicRestOfEntityLabels;
		}

		public static void SaveIntoSessionState(TALLENEX.GalveVo.Framework.ContractModel.Metadata.Node node)
		{
			// Requires the cache created by an earlier LoadIntoSessionState call with a non-null
			// node, and replaces any earlier list stored under node.Id.
			Dictionary<long, List<GuiAttribute>> dicAttributes = System.Web.HttpContext.Current.Session["dicAttributes"] as
				Dictionary<long, List<GuiAttribute>>;

			// Save the session state back into the dictionary
			dicAttributes[node.Id] = GuiAttribute.GuiAttributes;
		}

		public static void CommitFromSessionState(TALLENEX.GalveVo.Framework.ContractModel.Metadata.Node node, string schemaName)
		{
			// node.Id must be a key in the cache, because its list is read back by that key after
			// the commits.
			Dictionary<long, List<GuiAttribute>> dicAttributes = System.Web.HttpContext.Current.Session["dicAttributes"] as
				Dictionary<long, List<GuiAttribute>>;

			// Loop through the dictionary and commit changes made to each record.
			foreach (KeyValuePair<long, List<GuiAttribute>> kvp in dicAttributes)
			{
				// As a result of committing, the IDs might change.
				GuiAttribute.GuiAttributes = kvp.Value;
				// Each node is committed in turn through the current-list slot, since
				// CommitSessionState reads only that slot.
				GuiAttribute.CommitSessionState(schemaName);
			}

			// Restore the dictionary back so the grid works
			GuiAttribute.GuiAttributes = dicAttributes[node.Id];

			// Clearing and then reloading rebuilds the node from the DDL service, so committed
			// rows come back with stored ids and all other cached lists are dropped.
			GuiAttribute.ClearSessionDictionary();
			GuiAttribute.LoadIntoSessionState(node);
		}

		private static void CommitSessionState(string schemaName)
		{
			// Each call opens fresh managers for the named schema and for its history schema.
			LogicalDataModelManager dataModelManager = new LogicalDataModelManager(schemaName);
			HistoricDataModelManager historyDataModelManager = new HistoricDataModelManager(dataModelManager.Schema.HistorySchema);

			List<GuiAttribute> guiAttributes = GuiAttribute.GuiAttributes;

			foreach (GuiAttribute guiAttribute in guiAttributes)
			{
				TALLENEX.TM.Framework.DDL.Attribute attribute;
				// Get the target attribute group
				AttributeGroup targetAttributeGroup = dataModelManager.DDLObjectManager.Get<AttributeGroup>(guiAttribute.AttributeGroupId);
				TALLENEX.TM.Framework.DDL.Attribute historicAttribute = null;
				// The history group is matched by label; it stays null if there is no history
				// entity or no group with the same label.
				var targetHistoryEntity = targetAttributeGroup.Entity.HistoryEntity;
				// The history group is found only when the history entity has a group whose label
				// equals the target group's label.
				var targetHistoricGroupMatch = targetHistoryEntity == null ? null : targetHistoryEntity.AttributeGroups
					.Where(a => a.AttributeGroupLabel == targetAttributeGroup.AttributeGroupLabel).FirstOrDefault();
				AttributeGroup historicAttributeGroup = targetHistoricGroupMatch == null ? null : historyDataModelManager.DDLObjectManager.Get<AttributeGroup>(targetHistoricGroupMatch.ID);

				// Edit the attribute
				if (guiAttribute.IsExisting)
				{
					attribute = dataModelManager.DDLObjectManager.Get<TALLENEX.TM.Framework.DDL.Attribute>(guiAttribute.Id);
					// Get the corrsponding historic attribute
					if (attribute.AttributeGroup != null && attribute.AttributeGroup.Entity != null && attribute.AttributeGroup.Entity.HistoryEntity != null)
					{
						// The historic twin of an existing attribute is matched by attribute name,
						// not by id.
						var historicMatch = attribute.AttributeGroup.Entity.HistoryEntity.Attributes.Where(a => a.AttributeName == attribute.AttributeName).FirstOrDefault();
						if (historicMatch != null)
						{
							historicAttribute = historyDataModelManager.DDLObjectManager.Get<TALLENEX.TM.Framework.DDL.Attribute>(historicMatch.ID);
						}
					}
					// Moving?
					if (attribute.AttributeGroup.ID != guiAttribute.AttributeGroupId)
					{
						// A move happens only when the row's group id differs from the stored
						// group. The history side moves only when both the twin and the history
						// group were found.
						dataModelManager.MoveAttribute(attribute, targetAttributeGroup);
						if (historicAttribute != null && historicAttributeGroup != null)
						{
							historyDataModelManager.MoveAttribute(historicAttribute, historicAttributeGroup);
						}
					}
					// Amend
					attribute.AttributeLabel = guiAttribute.Label.Replace("  (hidden)", "").TrimEnd();
					attribute.Length = guiAttribute.Length;
					attribute.Scale = guiAttribute.Scale;
					attribute.Precision = guiAttribute.Precision;
                    attribute.Enabled = guiAttribute.Enabled;
					// Update historic attribute
					if (historicAttribute != null)
					{
						historicAttribute.AttributeLabel = guiAttribute.Label;
						historicAttribute.Length = guiAttribute.Length;
						historicAttribute.Scale = guiAttribute.Scale;
						historicAttribute.Precision = guiAttribute.Precision;
                        historicAttribute.Enabled = guiAttribute.Enabled;
					}
					// Relationship
					if (attribute.RelatedEntityID.HasValue && (!attribute.RelatedEntityID.Equals(guiAttribute.RelatedEntityId) || attribute.RelatedEntityID.HasValue != guiAttribute.RelatedEntityId.HasValue))
					{
						dataModelManager.RemoveRelationship(attribute.ParentRelationship);
						if (historicAttribute != null && historicAttribute.ParentRelationship != null)
						{
							historyDataModelManager.RemoveRelationship(historicAttribute.ParentRelationship);
						}
					}
				}
				// Add the attribute
				else
				{
					// DataTypeId is read as a DataTypeEnum value, and the new attribute is created
					// in storage before its history twin.
					attribute = dataModelManager.AddAttribute(targetAttributeGroup, guiAttribute.Name, false, false, (DataTypeEnum)guiAttribute.DataTypeId,
						guiAttribute.Length, guiAttribute.Precision, guiAttribute.Scale);
					attribute.AttributeLabel = guiAttribute.Label.Replace("  (hidden)", "").TrimEnd();
					attribute.Enabled = guiAttribute.Enabled;
					dataModelManager.CreateAttribute(attribute);
					if (historicAttributeGroup != null)
					{
						historicAttribute = historyDataModelManager.AddAttribute(historicAttributeGroup, guiAttribute.Name);
						historicAttribute.Mandatory = false;
						historicAttribute.IsUnique = false;
						// The history data type is looked up by the enum member name of
						// DataTypeId, so both schemas must use the same type names.
						historicAttribute.DataType = historyDataModelManager.DDLObjectManager.DataTypes[
							Enum.GetName(typeof(DataTypeEnum), guiAttribute.DataTypeId)];
						historicAttribute.Length = guiAttribute.Length;
						historicAttribute.Precision = guiAttribute.Precision;
						historicAttribute.Scale = guiAttribute.Scale;
						historicAttribute.AttributeLabel = attribute.AttributeLabel;
						historicAttribute.Enabled = guiAttribute.Enabled;
						historyDataModelManager.CreateAttribute(historicAttribute);
					}
					// The row takes the stored id so that IsExisting holds, and a later commit of
					// this list edits the attribute instead of adding it again.
					guiAttribute.Id = attribute.ID;
				}
				// All
				attribute.Ordinal = guiAttribute.Ordinal;
				attribute.AttributeLookupID = guiAttribute.AttributeLookupId;
				if (historicAttribute != null)
				{
					historicAttribute.Ordinal = guiAttribute.Ordinal;
					historicAttribute.AttributeLookupID = guiAttribute.AttributeLookupId;
				}
				// A relationship is added when the row names a related entity that differs from
				// the stored one. Stored null or 12 with row 15 adds one, while row null adds
				// none.
				if (guiAttribute.RelatedEntityId.HasValue && (!attribute.RelatedEntityID.Equals(guiAttribute.RelatedEntityId) || (attribute.RelatedEntityID.HasValue != guiAttribute.RelatedEntityId.HasValue)))
				{
					dataModelManager.AddRelationship(dataModelManager.DDLObjectManager.Get<Entity>(guiAttribute.RelatedEntityId.Value), attribute);
				}
				// Commit changes
				historyDataModelManager.Commit();
				dataModelManager.Commit();
			}
		}
	}
}
