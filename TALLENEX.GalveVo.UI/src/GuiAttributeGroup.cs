/*
 * Lists, enables or disables, creates, renames and deletes the attribute groups of an entity. Most
 * calls work on objects from the shared session DDL manager in SessionCommon. When the owning
 * entity has a history entity, the matching history group is kept in step, found by its label.
 * Insert drives the logical and historic data model managers, each committing on its own, and then
 * clears the session manager so the next access reloads it. Every write method returns 1 once its
 * commit has run.
 */
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Manager;
using TALLENEX.TM.Framework.Metadata.Repository;

namespace TALLENEX.GalveVo.UI
{
    public class GuiAttributeGroup
    {
        #region Private Variable
        /// <summary>
        /// Fixed schema handed to the logical model manager in Delete, whatever schema the group's
        /// entity belongs to.
        /// </summary>
        private static readonly string _ldmSchemaName = "ldm";
        #endregion

        #region Public Methods
        /// <summary>
        /// A null manager yields an empty list instead of an exception; otherwise the entity's
        /// groups are copied into a new list, so adding to or removing from the result leaves the
        /// entity's collection as it was.
        /// </summary>
        public static List<AttributeGroup> Select(DDLObjectManager ddlObjectManager, long entityId)
        {
            if (ddlObjectManager == null) return new List<AttributeGroup>();

            return new List<AttributeGroup>(ddlObjectManager.Get<Entity>(entityId).AttributeGroups);
        }

        /// <summary>
        /// Sets Enabled on the group and on each of its attributes, mirrors the flag onto the
        /// history group, then commits through the group's own DDL manager;
        /// GuiEntity.SetEntityState calls this once per group.
        /// </summary>
        public static int SetEntityState(long attgrpId, bool state)
        {
            AttributeGroup attgrp = SessionCommon.DdlManagerInstance.Get<AttributeGroup>(attgrpId);
            attgrp.Enabled = state;

            for (int i = 0; i < attgrp.Attributes.Count; i++)
                attgrp.Attributes[i].Enabled = state;

            if (attgrp.Entity.HistoryEntity != null)
            {
                // The history group is matched by the same label as the logical one; if none
                // matches, only the logical side changes.
                AttributeGroup hattgrp = attgrp.Entity.HistoryEntity.AttributeGroups.Where(g => g.AttributeGroupLabel == attgrp.AttributeGroupLabel).FirstOrDefault();
                if (hattgrp != null)
                    hattgrp.Enabled = state;
            }
            
            attgrp.DDLObjectManager.Commit();
            return 1;
        }

        public static int Insert(long entityId, string label)
        {
            //get parent entity
            Entity entity = SessionCommon.DdlManagerInstance.Get<Entity>(entityId);

            // The check runs before any manager is created, so if it throws, nothing has been
            // added to either model.
            entity.ThrowIfDuplicateAttributeGroupLabel(0, label);

            //set attribute group object name
            string objectName = TALLENEX.TM.Utilities.DBUtils.ToDatabaseObjectName(label);

            //logical model manager
            LogicalDataModelManager ldmManager = new LogicalDataModelManager(entity.Schema);
            //attribute group
            AttributeGroup attributeGroup = ldmManager.AddAttributeGroup(entity, objectName);
            //set label
            attributeGroup.AttributeGroupLabel = label;
            //create
            ldmManager.CreateAttributeGroup(attributeGroup);

            if (entity.HistoryEntity != null)
            {
                // The history entity is fetched by ID from the session manager for the historic
                // manager, and its new group gets the same object name and label as the logical
                // one; that shared label is what SetEntityState and Update later match on.
                Entity hentity = SessionCommon.DdlManagerInstance.Get<Entity>(entity.HistoryEntity.ID);
                //historic model manager
                HistoricDataModelManager hdmManager = new HistoricDataModelManager(hentity.Schema);
                AttributeGroup hattributeGroup = hdmManager.AddAttributeGroup(hentity, objectName);
                hattributeGroup.AttributeGroupLabel = label;
                hdmManager.CreateAttributeGroup(hattributeGroup);
                // The historic side commits here, before the logical manager commits below.
                hdmManager.Commit();
            }

            ldmManager.Commit();
            //dispose LDM ddl manager, will force load with new SP with data
            SessionCommon.DdlManagerInstance = null;

            return 1;
        }

        /// <summary>
        /// Renames the group and then the history group holding the same old label.
        /// </summary>
        public static int Update(long attributeGroupId, string label)
        {
            AttributeGroup attributeGroup = SessionCommon.DdlManagerInstance.Get<AttributeGroup>(attributeGroupId);
            // The old label must be kept before it is overwritten, because the history lookup
            // below matches on it; searching by the new label would miss the history group.
            string oldLabel = attributeGroup.AttributeGroupLabel;
            attributeGroup.AttributeGroupLabel = label;

            if (attributeGroup.Entity.HistoryEntity != null)
            {
                AttributeGroup hattributeGroup = attributeGroup.Entity.HistoryEntity.AttributeGroups.Where(g => g.AttributeGroupLabel == oldLabel).FirstOrDefault();
                if (hattributeGroup != null)
                    hattributeGroup.AttributeGroupLabel = label;
            }

            attributeGroup.DDLObjectManager.Commit();
            return 1;
        }

        /// <summary>
        /// Drops the group and then removes it through a manager built on the fixed ldm schema, but
        /// saves through the group's own DDL manager rather than that new manager.
        /// </summary>
        public static int Delete(long attributeGroupId)
        {
            //create logical model manager
            LogicalDataModelManager ldmManager = new LogicalDataModelManager(_ldmSchemaName);

            //get AG
            AttributeGroup attributeGroup = SessionCommon.DdlManagerInstance.Get<AttributeGroup>(attributeGroupId);

            //drop AG
            ldmManager.DropAttributeGroup(attributeGroup);

            //remove AG
            ldmManager.RemoveAttributeGroup(attributeGroup);

            //save
            attributeGroup.DDLObjectManager.Commit();

            return 1;
        }
        #endregion
    }
}
