/*
 * Lists entities by schema sorted on label, creates an entity together with its history
 * counterpart, enables or disables it with all its attribute groups, renames it and deletes it.
 * Reads and label or state changes go through the session DDL manager from SessionCommon, while
 * creation and deletion go through the logical and historic data model managers. Each write
 * commits before returning 1.
 */
using System;
using System.Collections.Generic;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Manager;
using TALLENEX.TM.Framework.Metadata.Repository;

namespace TALLENEX.GalveVo.UI
{
    public class GuiEntity
    {
        #region Private Variables
        /// <summary>
        /// Fixed schema handed to the logical model manager in Delete.
        /// </summary>
        private static readonly string _ldmSchemaName = "ldm";
        private static readonly string _ldmHdmSchemaName = "ldm_hdm";
        #endregion

        #region Public Methods
        /// <summary>
        /// select
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        public static List<Entity> Select(Schema schema)
        {
            // Copying first means the sort below reorders only this list, never the schema's own
            // collection.
            List<Entity> entities = new List<Entity>(schema.Entities);
            // CompareTo is called on each left-hand label, so labels are expected to be non-null.
            entities.Sort((a, b) => a.EntityLabel.CompareTo(b.EntityLabel));
            return entities;
        }

        public static List<Entity> Select(long schemaId)
        {
            return Select(SessionCommon.DdlManagerInstance.Get<Schema>(schemaId));
        }

        public static List<Entity> Select(string schemaName)
        {
            // A null name returns null rather than an empty list.
            if (schemaName != null)
                return Select(SessionCommon.DdlManagerInstance.Schemas[schemaName]);
            return null;
        }

        public static List<Entity> SelectFromLdm()
        {
            return Select(SessionCommon.DdlManagerInstance.LDM);
        }

        /// <summary>
        /// insert
        /// </summary>
        /// <param name="label"></param>
        /// <param name="schemaName"></param>
        /// <returns></returns>
        public static int Insert(string label, string schemaName)
        {
            //first check for duplicated entity based on business label
            SessionCommon.DdlManagerInstance.LDM.ThrowIfDuplicateEntityLabel(0, label);
            
            //set entity object name
            string objectName = TALLENEX.TM.Utilities.DBUtils.ToDatabaseObjectName(label);

            // Built on the caller's schema, while the duplicate check above looks at the session
            // LDM schema.
            LogicalDataModelManager ldmManager = new LogicalDataModelManager(schemaName);

            //entity is with only one attribute group pre-default
            Entity entity = ldmManager.AddEntity(objectName);
            //set label and default ag label
            entity.EntityLabel = label;
            // Looping covers every group that AddEntity created, so each group starts with the
            // entity's label.
            foreach (AttributeGroup group in entity.AttributeGroups)
                group.AttributeGroupLabel = label;

            ldmManager.CreateEntity(entity);

            //historic model manager
            HistoricDataModelManager hdmManager = new HistoricDataModelManager(ldmManager.Schema.HistorySchema);
            // AddMasterEntity builds the history entity from the logical one in the history schema
            // of the logical manager's schema; it is created and committed before the logical
            // manager commits.
            hdmManager.CreateEntity(hdmManager.AddMasterEntity(entity));
            hdmManager.Commit();

            //save all
            ldmManager.Commit();

            return 1;
        }

        /// <summary>
        /// set state
        /// </summary>
        /// <param name="entityId"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public static int SetEntityState(long entityId, bool state)
        {
            // Each group goes through GuiAttributeGroup.SetEntityState, which sets the group's
            // attributes and its history group and commits per group; the entity's own commit at
            // the end follows all of those.
            Entity entity = SessionCommon.DdlManagerInstance.Get<Entity>(entityId);
            entity.Enabled = state;

            foreach (AttributeGroup attgrp in entity.AttributeGroups)
                GuiAttributeGroup.SetEntityState(attgrp.AttributeGroupID, state);

            // Only the history entity's own flag is set here; its groups are reached through the
            // per-group calls above.
            if (entity.HistoryEntity != null)
                entity.HistoryEntity.Enabled = state;

            entity.DDLObjectManager.Commit();
            return 1;
        }

        /// <summary>
        /// update
        /// </summary>
        /// <param name="entityId"></param>
        /// <param name="label"></param>
        /// <returns></returns>
        public static int Update(long entityId, string label)
        {
            Entity entity = SessionCommon.DdlManagerInstance.Get<Entity>(entityId);
            // Only labels change here, with the history entity given the same label; the database
            // object name set at creation is left as it was.
            entity.EntityLabel = label;
            if (entity.HistoryEntity != null)
                entity.HistoryEntity.EntityLabel = label;
            entity.DDLObjectManager.Commit();
            return 1;
        }

        /// <summary>
        /// delete
        /// </summary>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public static int Delete(long entityId)
        {
            //create logical model manager object with entire ldm schema name
            LogicalDataModelManager ldmManager = new LogicalDataModelManager(_ldmSchemaName);

            //get entity
            Entity entity = SessionCommon.DdlManagerInstance.Get<Entity>(entityId);
            
            //drop entity
            ldmManager.DropEntity(entity);

            //remove entity
            ldmManager.RemoveEntity(entity);

            //save
            ldmManager.Commit();

            // Reached after DropEntity, then RemoveEntity, then the ldm manager's commit have run
            // in that order.
            return 1;
        }

        #endregion
    }
}
