/*
 * Provides static pass-throughs that the UI uses to read logical-model trees and to edit entities
 * and attribute groups in them. Reads go to LDM.GetBranch with flags that choose which tree levels
 * to include. Writes choose GuiEntity or GuiAttributeGroup by whether a parent id is given or by
 * the node type, and return the callee's int unchanged.
 */
#region namespaces

using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.Metadata.Service;

#endregion

namespace TALLENEX.GalveVo.UI
{
    public class MetadataBinder
    {
        public static List<Node> SelectLdmBranch(string schema, bool includeSchemaLevel, bool includeEntityLevel, bool includeAttributeGroupLevel, bool includeAttributeLevel)
        {
            return LDM.GetBranch(schema, includeSchemaLevel, includeEntityLevel, includeAttributeGroupLevel, includeAttributeLevel);
        }

        #region Metadata Tree

        public static List<Node> SelectLdmBranchWithoutSchemaAndAttributes(string schema)
        {
            // Always loads the "ldm" branch, keeping the entity and attribute-group levels and
            // dropping the schema and attribute levels.
            return SelectLdmBranch("ldm", /* include schema level */ false, /* include entity level */ true, /* include attribute group level */ true, /* include attribute level */ false);
        }

        public static List<Node> SelectBranchWithoutSchemaAndAttributes(string schema)
        {
            // A null schema returns null rather than an empty list, so callers must check for it.
            if (schema == null)
            {
                return null;
            }
             return SelectLdmBranch(schema, /* include schema level */ false, /* include entity level */ true, /* include attribute group level */ true, /* include attribute level */ false);
        }
        #endregion

        public static int InsertEntityOrAttributeGroupGroupIntoLdm(long? parentId, string text, string schemaName)
        {
            // When a parent id is given, a new attribute group is created under that parent and
            // schemaName is not used. With no parent id, a new entity is created in schemaName.
            if (parentId != null)
            {
                return GuiAttributeGroup.Insert(parentId.Value, text);
            }
            return GuiEntity.Insert(text, schemaName);
        }

        public static int UpdateEntityOrAttributeGroup(Node.NodeType nodeType, long id, string text)
        {
            // Only NodeType.Entity goes to GuiEntity. Every other node type is handled as an
            // attribute group, here and in DeleteEntityOrAttributeGroup.
            if (nodeType == Node.NodeType.Entity)
            {
                return GuiEntity.Update(id, text);
            }
            return GuiAttributeGroup.Update(id, text);
        }

        public static int DeleteEntityOrAttributeGroup(Node.NodeType nodeType, long id)
        {
            if (nodeType == Node.NodeType.Entity)
            {
                return GuiEntity.Delete(id);
            }
            return GuiAttributeGroup.Delete(id);
        }
    }
}
