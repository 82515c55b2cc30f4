/*
 * Maintains a history copy of a data model. For each master entity it adds a logical copy in a
 * history schema and a physical table of version rows that point to a shared history_log table. It
 * then generates SQL Server functions, views and stored procedures that read and save those
 * versions. Most metadata and DDL calls are forwarded to a wrapped DataModelManager, whose
 * PDMManager builds the physical history and log tables. The order of calls is: add to metadata
 * (AddSchema, AddMasterEntity), create in the database (CreateSchema, CreateEntity), then commit.
 * Column changes drop the generated objects and, when AutoCreateDatabaseObjects is on, rebuild
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Repository;
using Microsoft.SqlServer.Management.Smo;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using Type = System.Type;
using Table = Microsoft.SqlServer.Management.Smo.Table;
using Schema = TALLENEX.TM.Framework.DDL.Schema;
using View = Microsoft.SqlServer.Management.Smo.View;
using DataType = Microsoft.SqlServer.Management.Smo.DataType;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

namespace TALLENEX.TM.Framework.Metadata.Manager
{
    /// <summary>
    /// Implements IDataModelManager over a wrapped DataModelManager, adding history tables and
    /// their generated SQL objects on top of the plain entity, attribute and schema operations it
    /// forwards.
    /// </summary>
    public class HistoricDataModelManager : TALLENEX.TM.Framework.Metadata.Manager.IDataModelManager
    {
        /// <summary>
        /// Column name of the flag that marks a master row as changed. The versioned delta view
        /// selects rows where it equals '1', and the versioned save procedure resets it to '0' for
        /// the rows it copied.
        /// </summary>
        static readonly string rowVersioningFlagName = "row_versioning_flag";
        /// <summary>
        /// Wrapped manager that receives the forwarded calls. Its Schema is the schema the
        /// generated SQL takes the history log from, and its PDMManager adds and creates the
        /// physical history and log tables.
        /// </summary>
        protected DataModelManager _mdmManager;
        /// <summary>
        /// Starts true. While true, CreateEntity and each attribute or attribute-group change build
        /// the functions, views and save procedures. While false, CreateEntity does not build them
        /// and attribute changes leave them dropped.
        /// </summary>
        protected bool _autoCreateDatabaseObjects = true;


        #region Constructors
        /// <summary>
        /// Each constructor gets its wrapped manager from DataModelManager.GetDataModelManager:
        /// here by schema object, and below by repository and schema type or by schema name.
        /// </summary>
        public HistoricDataModelManager(Schema schema)
        {
            _mdmManager = DataModelManager.GetDataModelManager(schema);
        }

        public HistoricDataModelManager(TALLENEX.TM.Framework.DDL.Repository repository, SchemaTypeEnum schemaTypeID)
        {
            _mdmManager = DataModelManager.GetDataModelManager(repository, schemaTypeID);
        }

        public HistoricDataModelManager(string schemaName)
        {
            _mdmManager = DataModelManager.GetDataModelManager(schemaName);
        }
        #endregion

        public bool AutoCreateDatabaseObjects
        {
            get
            {
                return _autoCreateDatabaseObjects;
            }

            set
            {
                _autoCreateDatabaseObjects = value;
            }
        }

        #region CommonMethods
        /// <summary>
        /// The wrapped manager's DDLObjectManager, used below to look up schemas by name and to
        /// reload entities by ID before their history objects are rebuilt.
        /// </summary>
        public DDLObjectManager DDLObjectManager
        {
            get { return _mdmManager.DDLObjectManager; }
        }
        #endregion

        #region HistoryEntities

        /// <summary>
        /// Adds the history entity of the master entity in the current schema
        /// </summary>
        /// <param name="masterEntity">The master entity.</param>
        /// <returns></returns>
        public Entity AddMasterEntity(Entity masterEntity)
        {
            using (LoggingManager.LogGalveVoPerformance())
            {
                // Builds a two-level chain. The master links to a copy placed in this manager's
                // schema, and AddHistoryMappingEntity then links that copy to a physical table
                // that holds one row per saved version of each master row.
                Entity historyEntity = CopyEntity(masterEntity);
                masterEntity.HistoryEntity = historyEntity;
                historyEntity.MasterEntity = masterEntity;
                historyEntity.Schema = this.Schema;
                AddHistoryMappingEntity(historyEntity);
                // Returns the logical copy, not the physical version table that
                // AddHistoryMappingEntity returns and stores on the copy.
                return historyEntity;
            }
        }

        public Entity AddHistoryMappingEntity(Entity historyEntity)
        {
            // Example: a copy whose EntityName is orders gets a physical history entity named
            // orders_history.
            String entityName = String.Format("{0}_history", historyEntity.EntityName);
            historyEntity.HistoryEntity = AddHistoryEntity(historyEntity, entityName);
            return historyEntity.HistoryEntity;
        }

        /// <summary>
        /// One-shot path that builds a manager over the history schema and adds the copy and its
        /// version table to metadata. It then creates both in the database, along with their
        /// functions, views and procedures since auto creation starts on, and commits the wrapped
        /// manager.
        /// </summary>
        public static void CreateHistoryEntity(Entity entity, Schema historySchema)
        {
            HistoricDataModelManager historicManager = new HistoricDataModelManager(historySchema);
            Entity historicEntity = historicManager.AddMasterEntity(entity);
            entity.HistoryEntity = historicEntity;
            historicManager.CreateEntity(historicEntity);
            historicManager.Commit();
        }

        /// <summary>
        /// Copies the master relationship into the current schema
        /// </summary>
        /// <param name="masterRelationship"></param>
        /// <returns></returns>
        public Relationship AddMasterRelationship(Relationship masterRelationship)
        {
            // The relationship is copied into the wrapped manager's current schema, so it lands
            // next to the history copies added by this manager.
            return CopyRelationship(masterRelationship, _mdmManager.Schema);
        }

        /// <summary>
        /// The physical version table is removed from metadata before the entity itself. The result
        /// is true whatever the two removals return.
        /// </summary>
        public Boolean RemoveEntity(Entity entity)
        {
            if (entity.HistoryEntity != null)
                RemoveHistoryEntity(entity.HistoryEntity);
            _mdmManager.RemoveEntity(entity);
            return true;
        }

        /// <summary>
        /// Creates the entity using the DataModelManager
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public Entity CreateEntity(Entity entity)
        {
            using (LoggingManager.LogGalveVoPerformance())
            {
                // The wrapped manager creates the entity first, and the version table is then
                // created from the returned entity's HistoryEntity. This means the entity must
                // already have gone through AddMasterEntity or AddHistoryMappingEntity.
                entity = _mdmManager.CreateEntity(entity);
                _mdmManager.PDMManager.CreateEntity(entity.HistoryEntity);

                // The generated SQL names both tables, so it is built only after both exist in the
                // database.
                if (_autoCreateDatabaseObjects)
                    CreateDatabaseObjects(entity);

                return entity;
            }
        }

        public Boolean DropEntity(Entity entity)
        {
            // The link from the master entity is cleared so it no longer points at a history
            // entity that is about to be dropped.
            if (entity.MasterEntity != null)
                entity.MasterEntity.HistoryEntity = null;

            // The version table is dropped before the entity. DropHistoryEntity returns false
            // without any action when no version table is linked.
            DropHistoryEntity(entity);
            _mdmManager.DropEntity(entity);

            // Each generated object is dropped by the name that CreateFunctions, CreateViews or
            // CreateCommands stored on the entity. A null name is skipped, so an entity built with
            // auto creation off drops only its tables.
            if (entity.HistoryByRangeFunctionName != null) _mdmManager.DropFunction(entity.HistoryByRangeFunctionName);
            if (entity.HistoryByDateFunctionName != null) _mdmManager.DropFunction(entity.HistoryByDateFunctionName);
            if (entity.HistoryToDateFunctionName != null) _mdmManager.DropFunction(entity.HistoryToDateFunctionName);
            if (entity.HistoryFromDateFunctionName != null) _mdmManager.DropFunction(entity.HistoryFromDateFunctionName);
            DropViews(entity);
            DropCommands(entity);
            return true;
        }

        private Boolean DropHistoryEntity(Entity entity)
        {
            if (entity.HistoryEntity == null) return false;
            return _mdmManager.PDMManager.DropEntity(entity.HistoryEntity);
        }

        /// <summary>
        /// The history table has an identity ac_id key, master_ac_id and hash_key facts, a foreign
        /// key to the schema's history log, and a version_ac_id key to the logical entity.
        /// Schema.HistoryLogEntity must already be set, or building the relationship name fails.
        /// </summary>
        private Entity AddHistoryEntity(Entity logicalEntity, String entityName)
        {
            AttributeGroup ag;
            //Create entity
            Entity entity = _mdmManager.PDMManager.AddEntity(entityName);

            //Create table AttributeGroup
            ag = _mdmManager.PDMManager.AddAttributeGroup(entity, String.Format("pk_{0}", entity.EntityName), false, true, false);
            // ac_id is a mandatory, non-unique number flagged as identity and primary key, so SQL
            // Server numbers the rows. The save procedure's first insert, which has no column
            // list, therefore gives no value for this column.
            Attribute idAttribute = ((DataModelManager)_mdmManager.PDMManager).AddAttribute(ag, "ac_id", true, false, DataTypeEnum.Number, null, null, null);
            idAttribute.IsIdentity = true;
            idAttribute.IsPrimary = true;
            //Create fact AttributeGroup
            ag = _mdmManager.PDMManager.AddAttributeGroup(entity, String.Format("{0}_fact", entity.EntityName), true, false, false);
            ((DataModelManager)_mdmManager.PDMManager).AddAttribute(ag, "master_ac_id", true, false, DataTypeEnum.Number, null, null, null);
            ((DataModelManager)_mdmManager.PDMManager).AddAttribute(ag, "hash_key", true, false, DataTypeEnum.Number, null, null, null);

            Entity historyLogEntity = Schema.HistoryLogEntity;
            string relationshipDatabaseObjectName;
            // Example: DatabaseObjectName values orders_history and history_log give
            // fk_orders_history_history_log. The column added to the version table for this link
            // is history_log_id.
            relationshipDatabaseObjectName = String.Format("fk_{0}_{1}", entity.DatabaseObjectName, historyLogEntity.DatabaseObjectName);
            _mdmManager.PDMManager.AddRelationship(historyLogEntity, entity, relationshipDatabaseObjectName, "history_log_id", true, DataTypeEnum.Number, null, null, null);

            relationshipDatabaseObjectName = String.Format("fk_{0}_{1}", logicalEntity.DatabaseObjectName, historyLogEntity.DatabaseObjectName);
            // The second relationship adds version_ac_id to the version table. The generated
            // functions join this column to the logical entity's first primary key column.
            _mdmManager.PDMManager.AddRelationship(logicalEntity, entity, relationshipDatabaseObjectName, "version_ac_id", true, DataTypeEnum.Number, null, null, null);

            return entity;
        }

        private Boolean RemoveHistoryEntity(Entity entity)
        {
            return _mdmManager.PDMManager.RemoveEntity(entity);
        }

        #endregion
        #region HistoryLog

        public Schema AddSchema(String schemaName)
        {
            // Only the History schema type is kept from the DDL object manager's schema types, and
            // the new schema is added with that collection.
            SchemaTypeCollection historyScemaTypes = new SchemaTypeCollection(
                        _mdmManager.DDLObjectManager.SchemaTypes.Where(st => st.SchemaTypeID == SchemaTypeEnum.History),
                        _mdmManager.DDLObjectManager,
                        false);

            Schema ddlSchema = _mdmManager.AddSchema(schemaName, historyScemaTypes);

            // The new schema is opened before its history_log entity is added to metadata. The log
            // table itself is created in the database later, by CreateSchema.
            _mdmManager.OpenSchema(schemaName);

            this.AddHistoryLogEntity(ddlSchema);
            return ddlSchema;
        }

        public Microsoft.SqlServer.Management.Smo.Schema CreateSchema(Schema schema, String owner)
        {
            Microsoft.SqlServer.Management.Smo.Schema smoSchema;
            // The SMO schema is created before the log table, because the table needs its schema
            // to exist. The metadata schema must already carry HistoryLogEntity from AddSchema or
            // AddHistoryLogEntity.
            smoSchema = _mdmManager.CreateSchema(schema, owner);

            this.OpenSchema(schema.Name);
            this.CreateHistoryLogEntity(schema);
            return smoSchema;
        }

        /// <summary>
        /// Defines the shared log table in metadata only. log_id is a mandatory primary key without
        /// the identity flag that ac_id gets, log_date is a mandatory date, user_id is mandatory
        /// text, and mapping_process_id is an optional number.
        /// </summary>
        public Entity AddHistoryLogEntity(Schema schema)
        {
            AttributeGroup ag;
            //Create entity
            Entity entity = _mdmManager.PDMManager.AddEntity("history_log");

            //Create table AttributeGroup
            ag = _mdmManager.PDMManager.AddAttributeGroup(entity, String.Format("pk_{0}", entity.EntityName), false, true, false);
            ((DataModelManager)_mdmManager.PDMManager).AddAttribute(ag, "log_id", true, false, DataTypeEnum.Number, null, null, null).IsPrimary = true;
            //Create fact AttributeGroup
            ag = _mdmManager.PDMManager.AddAttributeGroup(entity, String.Format("{0}_fact", entity.EntityName), true, false, false);
            ((DataModelManager)_mdmManager.PDMManager).AddAttribute(ag, "log_date", true, false, DataTypeEnum.Date, null, null, null);
            ((DataModelManager)_mdmManager.PDMManager).AddAttribute(ag, "user_id", true, false, DataTypeEnum.Text, null, null, null);
            ((DataModelManager)_mdmManager.PDMManager).AddAttribute(ag, "mapping_process_id", false, false, DataTypeEnum.Number, null, null, null);

            // Every version table added afterwards in this schema takes its foreign key from this
            // property, and the generated functions and views join to it.
            schema.HistoryLogEntity = entity;
            return entity;
        }

        public Entity CreateHistoryLogEntity(Schema schema)
        {
            // schema.HistoryLogEntity is passed as it is, so AddHistoryLogEntity must have run for
            // this schema first.
            _mdmManager.PDMManager.CreateEntity(schema.HistoryLogEntity);
            return schema.HistoryLogEntity;
        }

        public Boolean RemoveHistoryLogEntity(Schema schema)
        {
            // This method and DropHistoryLogEntity both return false without any action when the
            // schema has no log entity.
            if (schema.HistoryLogEntity == null) return false;
            return _mdmManager.PDMManager.RemoveEntity(schema.HistoryLogEntity);
        }

        public Boolean DropHistoryLogEntity(Schema schema)
        {
            if (schema.HistoryLogEntity == null) return false;
            return _mdmManager.PDMManager.DropEntity(schema.HistoryLogEntity);
        }

        #endregion

        #region DatabaseObjects
        /// <summary>
        /// Gets the SQL for the function that returns values from an entity within a date range
        /// </summary>
        /// <returns></returns>
        protected string GetByRangeFunctionSQL(Entity entity)
        {
            // entity is the logical copy, and its HistoryEntity is the version table. The joins
            // run from a log row, to version rows on history_log_id, to copy rows where
            // version_ac_id equals the copy's key.
            Entity hEntity = entity.HistoryEntity;
            var hlEntity = _mdmManager.Schema.HistoryLogEntity;
            // The copy's first primary key column is the one that version_ac_id is joined to, in
            // slot 6 of the template.
            var idColumnName = entity.PrimaryKeyAttributes[0].Name;
            List<string> uniqueColumnsList = new List<string>();

            // One uniqueness list is shared across all three tables, so the log's columns keep
            // their bare names first. Example: if the copy also has user_id, the log gives
            // l.[user_id] and the copy gives e.[user_id] aliased to its FullName.
            List<string> logColumns = new List<string>();
            foreach (Attribute att in hlEntity.Attributes)
                AddColumnAsUnique(att.Name, att.FullName, "l", logColumns, uniqueColumnsList);

            List<string> entityColumns = new List<string>();
            foreach (Attribute att in entity.Attributes)
                AddColumnAsUnique(att.Name, att.FullName, "e", entityColumns, uniqueColumnsList);

            List<string> historyEntityColumns = new List<string>();
            foreach (Attribute att in hEntity.Attributes)
                AddColumnAsUnique(att.Name, att.FullName, "eh", historyEntityColumns, uniqueColumnsList);

            // Each list becomes a select list separated by commas and line breaks. The select
            // shows the copy's columns, then the version table's, then the log's, even though
            // names were made unique in log, copy, version order.
            String columnListLogSchema = String.Join(",\r\n", logColumns.ToArray());
            String columnsEntitySchema = String.Join(",\r\n", entityColumns.ToArray());
            String columnsHistoryEntitySchema = String.Join(",\r\n", historyEntityColumns.ToArray());

            return String.Format(
            @"return
                        select {3},
                        {4},
                        {5}
                        from {0} l
                        inner join {1} eh
	                        on l.log_id = eh.history_log_id
                        inner join {2} e
	                        on eh.version_ac_id = e.[{6}]
                        where l.log_date between @toDate and @fromDate",
            hlEntity.FullyQualifiedDatabaseObjectName.ToDatabaseSafeObjectName(),
            hEntity.FullyQualifiedDatabaseObjectName.ToDatabaseSafeObjectName(),
            entity.FullyQualifiedDatabaseObjectName.ToDatabaseSafeObjectName(),
            columnsEntitySchema,
            columnsHistoryEntitySchema, columnListLogSchema, idColumnName);
        }

        /// <summary>
        /// Gets the SQL for the function that returns values from an entity from a given date on
        /// </summary>
        /// <param name="entity"></param>
        protected string GetFromDateFunctionSQL(Entity entity)
        {
            // Same select and joins as the range function. Only the filter differs: it keeps every
            // version logged on or after @fromDate, boundary included.
            Entity hEntity = entity.HistoryEntity;
            var hlEntity = _mdmManager.Schema.HistoryLogEntity;
            var idColumnName = entity.PrimaryKeyAttributes[0].Name;
            List<string> uniqueColumnsList = new List<string>();

            List<string> logColumns = new List<string>();
            foreach (Attribute att in hlEntity.Attributes)
                AddColumnAsUnique(att.Name, att.FullName, "l", logColumns, uniqueColumnsList);

            List<string> entityColumns = new List<string>();
            foreach (Attribute att in entity.Attributes)
                AddColumnAsUnique(att.Name, att.FullName, "e", entityColumns, uniqueColumnsList);

            List<string> historyEntityColumns = new List<string>();
            foreach (Attribute att in hEntity.Attributes)
                AddColumnAsUnique(att.Name, att.FullName, "eh", historyEntityColumns, uniqueColumnsList);

            String columnListLogSchema = String.Join(",\r\n", logColumns.ToArray());
            String columnsEntitySchema = String.Join(",\r\n", entityColumns.ToArray());
            String columnsHistoryEntitySchema = String.Join(",\r\n", historyEntityColumns.ToArray());

            return String.Format(
            @"return
                        select {3},
                        {4},
                        {5}
                        from {0} l
                        inner join {1} eh
	                        on l.log_id = eh.history_log_id
                        inner join {2} e
	                        on eh.version_ac_id = e.[{6}]
                        where l.log_date >= @fromDate",
            hlEntity.FullyQualifiedDatabaseObjectName.ToDatabaseSafeObjectName(),
            hEntity.FullyQualifiedDatabaseObjectName.ToDatabaseSafeObjectName(),
            entity.FullyQualifiedDatabaseObjectName.ToDatabaseSafeObjectName(),
            columnsEntitySchema,
            columnsHistoryEntitySchema, columnListLogSchema, idColumnName);
        }

        protected string GetToDateFunctionSQL(Entity entity)
        {
            Entity hEntity = entity.HistoryEntity;
            var hlEntity = _mdmManager.Schema.HistoryLogEntity;
            var idColumnName = entity.PrimaryKeyAttributes[0].Name;
            List<string> uniqueColumnsList = new List<string>();

            List<string> logColumns = new List<string>();
            foreach (Attribute att in hlEntity.Attributes)
                AddColumnAsUnique(att.Name, att.FullName, "l", logColumns, uniqueColumnsList);
            List<string> entityColumns = new List<string>();
            foreach (Attribute att in entity.Attributes)
                AddColumnAsUnique(att.Name, att.FullName, "e", entityColumns, uniqueColumnsList);
            List<string> historyEntityColumns = new List<string>();
            foreach (Attribute att in hEntity.Attributes)
                AddColumnAsUnique(att.Name, att.FullName, "eh", historyEntityColumns, uniqueColumnsList);

            String columnListLogSchema = String.Join(",\r\n", logColumns.ToArray());
            String columnsEntitySchema = String.Join(",\r\n", entityColumns.ToArray());
            String columnsHistoryEntitySchema = String.Join(",\r\n", historyEntityColumns.ToArray());

            return String.Format(
            @"return
                        select {3},
                        {4},
                        {5}
                        from {0} l
                        inner join {1} eh
	                        on l.log_id = eh.history_log_id
                        inner join {2} e
	                        on eh.version_ac_id = e.[{6}]
                        where l.log_date <= @toDate",
            hlEntity.FullyQualifiedDatabaseObjectName.ToDatabaseSafeObjectName(),
            hEntity.FullyQualifiedDatabaseObjectName.ToDatabaseSafeObjectName(),
            entity.FullyQualifiedDatabaseObjectName.ToDatabaseSafeObjectName(),
            columnsEntitySchema,
            columnsHistoryEntitySchema, columnListLogSchema, idColumnName);
        }
        /// <summary>
        /// schema is the table alias (l, e or eh), not a database schema. columns receives the
        /// select item, and uniqueColumns is shared by every call for one function.
        /// </summary>
        private static void AddColumnAsUnique(string columnName, string fullColumnName, string schema, List<string> columns, List<string> uniqueColumns)
        {
            // A name already taken by an earlier table gets a second select item aliased to its
            // FullName, so the inline function never returns two columns with the same name. The
            // order log, then entity, then history entity decides which table keeps the bare name.
            if (uniqueColumns.Contains(columnName))
            {
                // Example: alias e, name id and full name F give e.[id] as [F].
                columns.Add(String.Format("{0}.[{1}] as [{2}]", schema, columnName, fullColumnName));
            }
            else
            {
                columns.Add(String.Format("{0}.[{1}]", schema, columnName));
                // Only the first occurrence of a name is recorded. List.Contains compares with
                // ordinal, case-sensitive string equality.
                uniqueColumns.Add(columnName);
            }
        }
        /// <summary>
        /// Gets the SQL for the function that returns values from an entity at a given time point
        /// </summary>
        /// <returns></returns>
        protected string GetByDateFunctionSQL(Entity entity)
        {
            Entity hEntity = entity.HistoryEntity;
            var hlEntity = _mdmManager.Schema.HistoryLogEntity;
            var idColumnName = entity.PrimaryKeyAttributes[0].Name;
            List<string> uniqueColumnsList = new List<string>();

            List<string> logColumns = new List<string>();
            foreach (Attribute att in hlEntity.Attributes)
                AddColumnAsUnique(att.Name, att.FullName, "l", logColumns, uniqueColumnsList);
            List<string> entityColumns = new List<string>();
            foreach (Attribute att in entity.Attributes)
                AddColumnAsUnique(att.Name, att.FullName, "e", entityColumns, uniqueColumnsList);
            List<string> historyEntityColumns = new List<string>();
            foreach (Attribute att in hEntity.Attributes)
                AddColumnAsUnique(att.Name, att.FullName, "eh", historyEntityColumns, uniqueColumnsList);

            String columnListLogSchema = String.Join(",\r\n", logColumns.ToArray());
            String columnsEntitySchema = String.Join(",\r\n", entityColumns.ToArray());
            String columnsHistoryEntitySchema = String.Join(",\r\n", historyEntityColumns.ToArray());

            // For the row's master_ac_id, the subquery finds the latest log date not after
            // @atDate, and the outer filter keeps versions logged from that date up to @atDate.
            // Example: versions logged on days 1, 5 and 9 with @atDate on day 6 give day 5, so
            // only that version returns. A master with no earlier version yields NULL and drops
            // out.
            return String.Format(
            @"return
                        select {3},
                        {4},
                        {5}
                        from {0} l
                        inner join {1} eh
	                        on l.log_id = eh.history_log_id
                        inner join {2} e
	                        on eh.version_ac_id = e.[{6}]
                        where l.log_date >= (select max(l2.log_date)
	                        from {1} eh2
	                        inner join {0} l2
		                        on eh2.history_log_id = l2.log_id and eh2.master_ac_id = eh.master_ac_id
	                        where l2.log_date <= @atDate
	                        group by eh2.master_ac_id)
                        and l.log_date <= @atDate",
            hlEntity.FullyQualifiedDatabaseObjectName.ToDatabaseSafeObjectName(),
            hEntity.FullyQualifiedDatabaseObjectName.ToDatabaseSafeObjectName(),
            entity.FullyQualifiedDatabaseObjectName.ToDatabaseSafeObjectName(),
            columnsEntitySchema,
            columnsHistoryEntitySchema, columnListLogSchema, idColumnName);
        }

        /// <summary>
        /// Each function is dropped only when its stored name is set. The four functions read only
        /// tables, not each other, so they can be dropped in any order.
        /// </summary>
        public void DropFunctions(Entity entity)
        {
            if (entity.HistoryByDateFunctionName != null) _mdmManager.DropFunction(entity.HistoryByDateFunctionName);
            if (entity.HistoryToDateFunctionName != null) _mdmManager.DropFunction(entity.HistoryToDateFunctionName);
            if (entity.HistoryFromDateFunctionName != null) _mdmManager.DropFunction(entity.HistoryFromDateFunctionName);
            if (entity.HistoryByRangeFunctionName != null) _mdmManager.DropFunction(entity.HistoryByRangeFunctionName);
        }

        public void DropViews(Entity entity)
        {
            // Each view is dropped only when its stored name is set, in the same order CreateViews
            // builds them.
            if (entity.HistoryLogLatestViewName != null) _mdmManager.DropView(entity.HistoryLogLatestViewName);
            if (entity.HistoryLatestViewName != null) _mdmManager.DropView(entity.HistoryLatestViewName);
            if (entity.HistoryDeltaViewName != null) _mdmManager.DropView(entity.HistoryDeltaViewName);
            if (entity.HistoryDeltaVersionViewName != null) _mdmManager.DropView(entity.HistoryDeltaVersionViewName);
        }

        public void CreateViews(Entity entity)
        {
            // The schema's FullyQualifiedDatabaseObjectName is put in brackets and the view name
            // appended. Example: schema hist and view orders_#history_log_latest give
            // [hist].orders_#history_log_latest.
            string schemaName = entity.Schema.FullyQualifiedDatabaseObjectName;

            // Order matters: each view reads the one created before it, so the latest-log view
            // must exist before the latest view, and that one before the delta views.
            entity.HistoryLogLatestViewName = CreateHistoryLogLatestView(entity).Name;
            entity.HistoryLatestViewName = CreateHistoryLatestView(entity, String.Format("[{0}].{1}", schemaName, entity.HistoryLogLatestViewName)).Name;
            entity.HistoryDeltaViewName = CreateHistoryDeltaView(entity, String.Format("[{0}].{1}", schemaName, entity.HistoryLatestViewName), false).Name;
            entity.HistoryDeltaVersionViewName = CreateHistoryDeltaView(entity, String.Format("[{0}].{1}", schemaName, entity.HistoryLatestViewName), true).Name;
        }

        protected View CreateHistoryLogLatestView(Entity entity)
        {
            Entity hEntity = entity.HistoryEntity;
            Entity hlEntity = _mdmManager.Schema.HistoryLogEntity;

            // Gives one row per master_ac_id with the latest log date of any of its versions.
            // Example: master 7 with versions logged on days 2 and 8 gives (7, day 8).
            String sql =
            @"SELECT h.master_ac_id, max(hl.log_date) log_date
                        FROM {0} h
                        inner join {1} hl
                        ON h.history_log_id = hl.log_id
                        GROUP BY h.master_ac_id";
            sql = String.Format(sql, hEntity.FullyQualifiedDatabaseObjectName, hlEntity.FullyQualifiedDatabaseObjectName);

            // Example: DatabaseObjectName orders gives orders_#history_log_latest. CreateViews
            // stores the Name of the created view on the entity.
            string viewName = String.Format("{0}_#history_log_latest", entity.DatabaseObjectName);

            return _mdmManager.CreateView(viewName, sql);
        }

        protected View CreateHistoryDeltaView(Entity entity, string historyLatestViewName, Boolean useVersioningRowFlag)
        {
            // Example: orders gives orders_#history_delta_version when the flag is used, and
            // orders_#history_delta when it is not.
            string viewName = String.Format("{0}_#{1}", entity.DatabaseObjectName,
                useVersioningRowFlag ? "history_delta_version" : "history_delta");

            string sql = String.Empty;
            // The flag-based variant ignores historyLatestViewName and reads only the flag column
            // of the master or its fact entity.
            if (useVersioningRowFlag)
            {
                sql = CreateDeltaViewSqlUsingRowVersioning(entity);
            }
            else
            {
                sql = CreateDeltaViewSql(entity, historyLatestViewName);
            }
            return _mdmManager.CreateView(viewName, sql);
        }

        private string CreateDeltaViewSqlUsingRowVersioning(Entity entity)
        {
            // The flag lives on the fact entity when one exists, so the versioned delta reads that
            // table.
            Entity pEntity = entity.MasterEntity.FactEntity ?? entity.MasterEntity;

            // Example: key column id and table T give SELECT e.[id] [TALLENEX ID] FROM T e WHERE
            // e.row_versioning_flag='1'.
            String sql = "SELECT e.[{0}] [TALLENEX ID]\r\n" +
                         "FROM {1} e\r\n" +
                         "WHERE e.{2}='1'";

            sql = String.Format(sql, pEntity.PrimaryKeyAttributes[0].DatabaseObjectName, pEntity.FullyQualifiedDatabaseObjectName, rowVersioningFlagName);
            return sql;
        }

        private string CreateDeltaViewSql(Entity entity, string historyLatestViewName)
        {
            // Here the master entity itself is the source, even when it has a fact entity, unlike
            // the flag-based variant.
            Entity pEntity = entity.MasterEntity;

            // A row is changed when its current non-excluded columns, serialised with FOR XML RAW,
            // differ from those of the latest history version. The UNION adds ids that have never
            // been saved to history. {0} id column, {1} compared columns, {2} master table, {3}
            // history entity, {4} latest-history view.
            const String sqlTemplate = @"SELECT m.[{0}]
FROM
(SELECT e1.[{0}], (
	SELECT     e.[{0}] _delta_id, {1}
	FROM         {2} e
	WHERE e1.[{0}] = e.[{0}]
	FOR XML RAW
) data
FROM {2} e1) m
INNER JOIN 
(SELECT h1.master_ac_id [{0}], (
SELECT     h1.master_ac_id _delta_id, {1}
		FROM         {3} e --INNER JOIN
		WHERE e.[{0}] = e1.[{0}] --h1.version_ac_id
	FOR XML RAW
) data
FROM {4} h1
INNER JOIN {3} e1 ON e1.[{0}] = h1.version_ac_id
) h
ON m.[{0}] = h.[{0}] AND h.data != m.data
UNION
SELECT [{0}]
FROM 
(
SELECT [{0}]
FROM {2}
EXCEPT
SELECT h.master_ac_id
FROM         {3} e INNER JOIN
                      {4} h ON e.[{0}] = h.version_ac_id
) new";
            // If more than one attribute is primary, the last one supplies the id column. Every
            // other attribute not excluded from difference checks is compared. Example: id, name
            // and price, with price excluded, give id and the list e.[name]. Both halves start
            // from master rows, so ids missing from the master are never returned.
            List<string> uaList = new List<string>();
            string idAttribute = string.Empty;
            foreach (Attribute att in pEntity.Attributes)
            {
                if (att.IsPrimary)
                {
                    idAttribute = att.Name;
                }
                else if(!att.IsExcludedFromDifferenceChecks)
                {
                uaList.Add(String.Format("e.[{0}]", att.Name));
                }
            }

            // Slot 3 is the logical copy, which holds past versions keyed by version id. Slot 4 is
            // the latest-history view, used to find each master's newest version.
            return String.Format(sqlTemplate, idAttribute, String.Join(", ", uaList.ToArray()),
                pEntity.FullyQualifiedDatabaseObjectName, entity.FullyQualifiedDatabaseObjectName, historyLatestViewName);
        }

        protected View CreateHistoryLatestView(Entity entity, String historyLogLatestViewName)
        {
            Entity hEntity = entity.HistoryEntity;
            Entity hlEntity = _mdmManager.Schema.HistoryLogEntity;

            // Joins each version row to its log entry and keeps only those whose log date equals
            // the master's latest date from the latest-log view. Two versions of one master logged
            // on that same date both appear.
            string sqlTemplate = @"SELECT h.master_ac_id,
                        h.hash_key,
                        h.history_log_id,
                        h.version_ac_id,
                        ll.log_date
                        FROM {0} h
                        inner join {1} hl ON h.history_log_id = hl.log_id
                        inner join {2} ll
	                    ON h.master_ac_id = ll.master_ac_id and hl.log_date = ll.log_date";

            string sql;
            sql = String.Format(sqlTemplate, 
                hEntity.FullyQualifiedDatabaseObjectName,
                hlEntity.FullyQualifiedDatabaseObjectName,
                historyLogLatestViewName);

            // Example: orders gives orders_#history_latest, and its bracketed name is then passed
            // to both delta views.
            string viewName = String.Format("{0}_#history_latest", entity.DatabaseObjectName);

            return _mdmManager.CreateView(viewName, sql);
        }
        #endregion

        #region HistoryCommands
        /// <summary>
        /// Builds the plain procedure and the flag-based one. Each body selects from a delta view
        /// name stored on the entity, so CreateViews must run first.
        /// </summary>
        public void CreateCommands(Entity entity)
        {
            entity.SaveHistoryCommand = CreateSaveHistoryCommand(entity, false).Name;
            entity.SaveHistoryVersionCommand = CreateSaveHistoryCommand(entity, true).Name;
        }

        public void DropCommands(Entity entity)
        {
            if (entity.SaveHistoryCommand != null) _mdmManager.DropCommand(entity.SaveHistoryCommand);
            if (entity.SaveHistoryVersionCommand != null) _mdmManager.DropCommand(entity.SaveHistoryVersionCommand);
        }

        protected StoredProcedure CreateSaveHistoryCommand(Entity entity, Boolean useVersioningFlag)
        {
            // Example: DatabaseObjectName orders gives orders_save_history and
            // orders_save_history_version.
            string commandName = String.Format("{0}_save_history{1}", entity.DatabaseObjectName, useVersioningFlag ? "_version" : string.Empty);
            // Format slots: {0} id column of the delta view, {1} delta view name, {2} history
            // entity table, {3} per-table insert statements, {4} schema name, {5} flag reset.
            // Literal braces must not be added to this template or String.Format will throw.
            string bodyText =
            @"

            BEGIN TRY 

                BEGIN TRANSACTION
                DECLARE @next_id BIGINT, @count BIGINT

                DECLARE @delta_IDs TABLE (master_ac_id BIGINT NOT NULL, version_ac_id BIGINT NOT NULL IDENTITY PRIMARY KEY (master_ac_id))

                INSERT @delta_IDs
                SELECT [{0}]
                FROM [{4}].[{1}] -- HistoryDeltaViewName

                SELECT @count = COUNT(*)
                FROM @delta_IDs

                EXEC mdm.get_next_identifier NULL, @next_id OUTPUT, @count

                INSERT {2} -- historyentity
                SELECT [master_ac_id], -1, @history_log_id, version_ac_id + @next_id
                FROM @delta_IDs

                {3}
                
                {5}
                COMMIT TRANSACTION
            END TRY
            BEGIN CATCH
                  IF @@TRANCOUNT > 0
                    ROLLBACK TRANSACTION
            
                 -- Raise an error with the details of the exception
                DECLARE @ErrMsg nvarchar(4000), @ErrSeverity int
                SELECT @ErrMsg = ERROR_MESSAGE(),
                @ErrSeverity = ERROR_SEVERITY()

                RAISERROR(@ErrMsg, @ErrSeverity, 1)

            END CATCH
            ";

            // When run, the procedure copies the delta view's ids into @delta_IDs, whose identity
            // numbers them 1, 2, 3 and so on. It asks mdm.get_next_identifier for @next_id with
            // that count, and writes each version with id version_ac_id + @next_id. Example: three
            // ids and @next_id 100 give 101, 102 and 103. The version row gets hash_key -1 and the
            // @history_log_id parameter.
            List<string> insertList = new List<string>();

            // pEntity is the master the data is copied from. The logical copy, entity, is the
            // target the versions are written to.
            Entity pEntity = entity.MasterEntity;
            // Flag updates go to the fact entity when there is one, because that is where the
            // row-versioning flag column is read by the versioned delta view.
            Entity pHEntity = entity.MasterEntity.FactEntity ?? entity.MasterEntity;

            // When there is no separate physical manager, the whole master entity is copied in one
            // insert. Otherwise each attribute group is copied from its own physical table into
            // the matching history table.
            if( _mdmManager.PDMManager == null || _mdmManager.PDMManager == _mdmManager)
            {
                // Here the master entity and the logical copy themselves act as source and target
                // table of the single insert.
                insertList.Add(GetSaveHistoryInsertStatement(pEntity, entity));
            }
            else
            {
                foreach ( AttributeGroup ag in pEntity.AttributeGroups )
                {
                    // The history-side group is looked up by the source group's Name, so both
                    // entities must have attribute groups of the same names.
                    Entity pPhysicalEntity = ag.PhysicalEntity;
                    Entity pPhysicalHistoryEntity = entity.AttributeGroups[ag.Name].PhysicalEntity;
                    // The history table's attributes are refreshed before the insert text is
                    // built, so its column list matches what the table currently holds.
                    pPhysicalHistoryEntity.RefreshAttributes();
                    insertList.Add(GetSaveHistoryInsertStatement(pPhysicalEntity, pPhysicalHistoryEntity));
                }   
            }

            // Once history is saved, the flag is cleared only for the rows copied in this run.
            // Rows flagged after the delta was read keep the value '1'.
            string updateCalculatedHistroyFlag = string.Empty;
            if (useVersioningFlag)
            {
                // Example: schema s, table orders and key id give UPDATE [s].[orders] set
                // [row_versioning_flag]='0' WHERE [s].[orders].[id] IN (the saved master ids) AND
                // [row_versioning_flag]='1'.
                updateCalculatedHistroyFlag = String.Format(@"UPDATE [{0}].[{1}] set [{2}]='0'
            WHERE [{0}].[{1}].[{3}] IN(SELECT [master_ac_id] FROM @delta_IDs)
            AND [{2}]='1'", pHEntity.Schema.Name, pHEntity.DatabaseObjectName, rowVersioningFlagName, pHEntity.PrimaryKeyAttributes[0].DatabaseObjectName);
            }
            // Views that use the row-versioning flag project the id as [TALLENEX ID], so the
            // versioned command selects that column name and the plain one selects the entity's
            // first primary key column.
            bodyText = String.Format(bodyText, useVersioningFlag ? "TALLENEX ID" : entity.PrimaryKeyAttributes[0].Name,
                useVersioningFlag ? entity.HistoryDeltaVersionViewName : entity.HistoryDeltaViewName,
                entity.HistoryEntity.FullyQualifiedDatabaseObjectName,
                String.Join(new string('x', 3).Replace("x", Environment.NewLine), insertList.ToArray()),
                entity.Schema.DatabaseObjectName,
                updateCalculatedHistroyFlag);

            // The insert statements are joined with three line breaks between them. The procedure
            // is looked up by name in the wrapped manager's database schema, the same schema it is
            // created in below.
            StoredProcedure command = _mdmManager.Database.StoredProcedures[commandName,
                    _mdmManager.DatabaseSchema.Name];

            // An existing procedure is dropped first, because SMO Create fails when the object
            // already exists.
            if (command != null) command.Drop();

            command = new StoredProcedure(_mdmManager.Database,
                    commandName,
                    _mdmManager.DatabaseSchema.Name);

            // These settings are stored with the procedure, and the body's compare with '1' and
            // the bracketed names depend on them; changing them changes how the procedure parses
            // and runs.
            command.AnsiNullsStatus = false;
            command.QuotedIdentifierStatus = false;
            command.TextMode = false;

            // @history_log_id is the only parameter. Every version row written in one run gets
            // this log id.
            StoredProcedureParameter param = new StoredProcedureParameter(command,
                    "@history_log_id", DataType.BigInt);

            command.Parameters.Add(param);

            command.TextBody = bodyText;
            // Create sends the whole definition to the server at this point, so an error in the
            // generated text surfaces here as an exception.
            command.Create();

            return command;
        }

        private string GetSaveHistoryInsertStatement(Entity physicalEntity, Entity physicalHistoryEntity)
        {
            // Slots: {0} is the target table, {1} the copied source columns, {2} the source table,
            // {3} the source key column, {4} a comma or nothing, and {5} the target column list.
            // The target list names every history column in attribute order, while the select puts
            // the version id first. Positions therefore line up when the key is the history
            // table's first attribute.
            string insertTemplate =
            @"
            INSERT {0}
            ({5})-- physical underlying history
            SELECT [version_ac_id] + @next_id{4} -- columns prefix e except pk
            {1} 
            FROM @delta_IDs d 
            INNER JOIN {2} e -- physical underlying
            ON e.[{3}] = d.[master_ac_id] -- PK join ";
            // This is formatted and put in front of the insert only when the history table has an
            // identity column.
            string setIdentityInsert = "SET IDENTITY_INSERT {0} ON";

            List<string> physicalEntityAttributeList = new List<string>();
            String masterID = string.Empty;
            List<string> physicalHistoryEntityAttributeList = new List<string>();
            // Puts every history column name in brackets for the INSERT column list, the key
            // column included.
            foreach (Attribute p_e_att in physicalHistoryEntity.Attributes)
            {
                physicalHistoryEntityAttributeList.Add(string.Format("[{0}]", p_e_att.Name));
            }

            // Columns are looked up in the source table by the history table's attribute names, so
            // each history column needs a source attribute of the same name. The source primary
            // key becomes the join key rather than a copied value.
            for (int i = 0; i < physicalHistoryEntity.Attributes.Count; i++)
            {
                Attribute att = physicalEntity.Attributes[physicalHistoryEntity.Attributes[i].AttributeName];

                if (att.IsPrimary)
                {
                    masterID = att.Name;
                }
                else
                {
                    physicalEntityAttributeList.Add(String.Format("e.[{0}]", att.Name));
                }
            }

            Attribute identityAtt = physicalHistoryEntity.Attributes.FirstOrDefault(a => a.IsIdentity);
            // When the history table has an identity column, IDENTITY_INSERT is switched on before
            // the insert, because the insert writes explicit version ids into that column.
            if (identityAtt != null)
            {
                setIdentityInsert = String.Format(setIdentityInsert, physicalHistoryEntity.FullyQualifiedDatabaseObjectName);
                insertTemplate = String.Format("{0}{1}{2}", setIdentityInsert, Environment.NewLine, insertTemplate);
            }

            // Example: history columns [id] and [name] with source key id give INSERT T ([id],
            // [name]) SELECT [version_ac_id] + @next_id, e.[name] FROM @delta_IDs d INNER JOIN S e
            // ON e.[id] = d.[master_ac_id]. With only [id], slot 4 is empty, so no comma follows
            // the version id.
            return
                String.Format(
                    insertTemplate,
                    physicalHistoryEntity.FullyQualifiedDatabaseObjectName,
                    String.Join(String.Format(",{0}", Environment.NewLine), physicalEntityAttributeList.ToArray()),
                    physicalEntity.FullyQualifiedDatabaseObjectName,
                    masterID,
                    (physicalEntityAttributeList.Count == 0) ? String.Empty : ",",
                    String.Join(String.Format(",{0}", Environment.NewLine), physicalHistoryEntityAttributeList.ToArray()));
        }
        #endregion

        #region Database Objects
        /// <summary>
        /// Creation follows dependencies: the save procedures select from the delta views, whose
        /// names CreateViews stores on the entity, while the functions read only tables.
        /// </summary>
        public void CreateDatabaseObjects(Entity entity)
        {
            CreateFunctions(entity);
            CreateViews(entity);
            CreateCommands(entity);
        }

        /// <summary>
        /// Drops in the same order as creation, and each step skips names that are null.
        /// </summary>
        public void DropDatabaseObjects(Entity entity)
        {
            DropFunctions(entity);
            DropViews(entity);
            DropCommands(entity);
        }
        #endregion

        public void CreateFunctions(Entity entity)
        {
            // The names SMO reports are stored on the entity, so later drops can find them.
            // Example: orders gives get_orders_by_date, get_orders_to_date, get_orders_from_date
            // and get_orders_by_range.
            entity.HistoryByDateFunctionName = CreateByDateFunction(entity).Name;
            entity.HistoryToDateFunctionName = CreateToDateFunction(entity).Name;
            entity.HistoryFromDateFunctionName = CreateFromDateFunction(entity).Name;
            entity.HistoryByRangeFunctionName = CreateByRangeFunction(entity).Name;
        }

        #region HistoricFunctions

        protected UserDefinedFunction CreateByDateFunction(Entity entity)
        {
            string functionName = String.Format("get_{0}_by_date", entity.DatabaseObjectName);

            // An existing function of the same name in the wrapped manager's database schema is
            // dropped first, since Create fails on an object that already exists. Each of the four
            // create methods replaces its function this way rather than altering it.
            if (_mdmManager.Database.UserDefinedFunctions[functionName, _mdmManager.DatabaseSchema.Name] != null)
            {
                _mdmManager.Database.UserDefinedFunctions[functionName, _mdmManager.DatabaseSchema.Name].Drop();
            }
            UserDefinedFunction function = new UserDefinedFunction(_mdmManager.Database, functionName, _mdmManager.DatabaseSchema.Name);
            // With TextMode false, SMO builds the header from the properties set here, so TextBody
            // holds only the body. For an inline function, that body is the return select built by
            // the matching Get…SQL method.
            function.TextMode = false;
            function.TextBody = GetByDateFunctionSQL(entity);
            function.FunctionType = UserDefinedFunctionType.Inline;
            // @atDate is the only parameter, and the body uses it twice: in the subquery and in
            // the outer filter.
            function.Parameters.Add(new UserDefinedFunctionParameter(function, "@atDate", DataType.DateTime));
            function.Create();
            return function;
        }

        protected UserDefinedFunction CreateToDateFunction(Entity entity)
        {
            string functionName = String.Format("get_{0}_to_date", entity.DatabaseObjectName);

            if (_mdmManager.Database.UserDefinedFunctions[functionName, _mdmManager.DatabaseSchema.Name] != null)
            {
                _mdmManager.Database.UserDefinedFunctions[functionName, _mdmManager.DatabaseSchema.Name].Drop();
            }
            UserDefinedFunction function = new UserDefinedFunction(_mdmManager.Database, functionName, _mdmManager.DatabaseSchema.Name);
            function.TextMode = false;
            function.TextBody = GetToDateFunctionSQL(entity);
            function.FunctionType = UserDefinedFunctionType.Inline;
            // @toDate is the only parameter, matching the single filter in GetToDateFunctionSQL.
            function.Parameters.Add(new UserDefinedFunctionParameter(function, "@toDate", DataType.DateTime));
            function.Create();
            return function;
        }
        protected UserDefinedFunction CreateFromDateFunction(Entity entity)
        {
            string functionName = String.Format("get_{0}_from_date", entity.DatabaseObjectName);

            if (_mdmManager.Database.UserDefinedFunctions[functionName, _mdmManager.DatabaseSchema.Name] != null)
            {
                _mdmManager.Database.UserDefinedFunctions[functionName, _mdmManager.DatabaseSchema.Name].Drop();
            }
            UserDefinedFunction function = new UserDefinedFunction(_mdmManager.Database, functionName, _mdmManager.DatabaseSchema.Name);
            function.TextMode = false;
            function.TextBody = GetFromDateFunctionSQL(entity);
            function.FunctionType = UserDefinedFunctionType.Inline;
            // @fromDate is the only parameter, matching the single filter in
            // GetFromDateFunctionSQL.
            function.Parameters.Add(new UserDefinedFunctionParameter(function, "@fromDate", DataType.DateTime));
            function.Create();
            return function;
        }

        public UserDefinedFunction CreateByRangeFunction(Entity entity)
        {
            string functionName = String.Format("get_{0}_by_range", entity.DatabaseObjectName);

            if (_mdmManager.Database.UserDefinedFunctions[functionName, _mdmManager.DatabaseSchema.Name] != null)
            {
                _mdmManager.Database.UserDefinedFunctions[functionName, _mdmManager.DatabaseSchema.Name].Drop();
            }
            UserDefinedFunction function = new UserDefinedFunction(_mdmManager.Database, functionName, _mdmManager.DatabaseSchema.Name);
            function.TextMode = false;
            function.TextBody = GetByRangeFunctionSQL(entity);
            function.FunctionType = UserDefinedFunctionType.Inline;
            // Parameters are declared @toDate then @fromDate, which is the order callers pass them
            // in positionally.
            function.Parameters.Add(new UserDefinedFunctionParameter(function, "@toDate", DataType.DateTime));
            function.Parameters.Add(new UserDefinedFunctionParameter(function, "@fromDate", DataType.DateTime));
            function.Create();
            return function;
        }
        #endregion
        #region DDLManager.Proxy

        public Entity AddEntity(String entityName)
        {
            // The methods in this region forward unchanged to the wrapped manager, except those
            // that also keep the history log or rebuild the generated SQL objects.
            return _mdmManager.AddEntity(entityName);
        }

        public Entity CopyEntity(Entity entity)
        {
            return _mdmManager.CopyEntity(entity);
        }

        public Attribute CopyAttribute(Attribute a, AttributeGroup to)
        {
            return _mdmManager.CopyAttribute(a, to);
        }

        public Attribute CopyAttribute(Attribute a, Entity to)
        {
            return _mdmManager.CopyAttribute(a, to);
        }

        public AttributeGroup CopyAttributeGroup(AttributeGroup ag, Entity to)
        {
            return _mdmManager.CopyAttributeGroup(ag, to);
        }

        public Relationship CopyRelationship(Relationship relationship, Schema toSchema)
        {
            return _mdmManager.CopyRelationship(relationship, toSchema);
        }


        public Boolean DropRelationship(Relationship relationship)
        {
            return _mdmManager.DropRelationship(relationship);
        }

        public Boolean RemoveRelationship(Relationship relationship)
        {
            return _mdmManager.RemoveRelationship(relationship);
        }

        public Relationship CreateRelationship(Relationship relationship)
        {
            return _mdmManager.CreateRelationship(relationship);
        }

        public Relationship AddRelationship(Entity parent, Attribute child)
        {
            return _mdmManager.AddRelationship(parent, child);
        }

        public Schema OpenSchema(String schemaName)
        {
            return _mdmManager.OpenSchema(schemaName);
        }
        public Boolean RemoveSchema()
        {
            return _mdmManager.RemoveSchema();
        }

        public Boolean RemoveSchema(String schemaName)
        {
            // The named schema is looked up in DDLObjectManager.Schemas, and its log entity is
            // removed before the schema itself.
            RemoveHistoryLogEntity(DDLObjectManager.Schemas[schemaName]);
            return _mdmManager.RemoveSchema(schemaName);
        }
        public Boolean DropSchema(Schema schema)
        {
            // Relationships are dropped before entities. Each entity goes through DropEntity, so
            // its version table, functions, views and procedures are dropped with it.
            foreach (Relationship r in schema.Relationships)
                DropRelationship(r);
            foreach (Entity e in schema.Entities)
                DropEntity(e);
                // The history log is dropped after every entity, because the history tables hold
                // foreign keys to it.
                DropHistoryLogEntity(schema);
                return _mdmManager.DropSchema(schema);
        }
        public Schema CreateSchema(Schema schema)
        {
            // Same steps as CreateSchema with an owner, except that the SMO schema is discarded
            // and the metadata schema is returned.
            _mdmManager.CreateSchema(schema);

            OpenSchema(schema.Name);
            CreateHistoryLogEntity(schema);
            return schema;
        }

        
        public Boolean RemoveAttributeGroup(AttributeGroup attributeGroup)
        {
            return _mdmManager.RemoveAttributeGroup(attributeGroup);
        }

        public AttributeGroup AddAttributeGroup(Entity entity, String attributeGroupName)
        {
            return _mdmManager.AddAttributeGroup(entity, attributeGroupName);
        }

        public Boolean DropAttributeGroup(AttributeGroup attributeGroup)
        {
            // The entity is reloaded by ID, and its history objects are dropped before the column
            // changes, because the functions and views list its columns and would block the drop
            // or go stale. They are rebuilt afterwards only when auto creation is on.
            Entity i_entity = _mdmManager.DDLObjectManager.Get<Entity>(attributeGroup.Entity.ID);
            DropDatabaseObjects(i_entity);
            var result = _mdmManager.DropAttributeGroup(attributeGroup);
            if (_autoCreateDatabaseObjects) CreateDatabaseObjects(i_entity);
            return result;
        }

        public AttributeGroup CreateAttributeGroup(AttributeGroup attributeGroup)
        {
            attributeGroup = _mdmManager.CreateAttributeGroup(attributeGroup);
            // The history objects are rebuilt so the new attribute group's columns appear in the
            // functions, views and procedures.
            DropDatabaseObjects(attributeGroup.Entity);
            if (_autoCreateDatabaseObjects) CreateDatabaseObjects(attributeGroup.Entity);
            return attributeGroup;
        }


        public Boolean RemoveAttribute(Attribute attribute)
        {
            return _mdmManager.RemoveAttribute(attribute);
        }

        public Attribute AddAttribute(AttributeGroup attributeGroup, String attributeName)
        {
            return _mdmManager.AddAttribute(attributeGroup, attributeName);
        }

        public Attribute AddAttribute(AttributeGroup attributeGroup, String attributeName, bool mandatory, bool isUnique, DataTypeEnum dataTypeID, long? length, long? precision, long? scale)
        {
            return _mdmManager.AddAttribute(attributeGroup, attributeName, mandatory, isUnique, dataTypeID, length, precision, scale);
        }

        public Boolean DropAttribute(Attribute attribute)
        {
            // Same flow as DropAttributeGroup: the objects that list this column are dropped
            // before it, then rebuilt from the reloaded entity.
            Entity i_entity = _mdmManager.DDLObjectManager.Get<Entity>(attribute.AttributeGroup.Entity.ID);
            DropDatabaseObjects(i_entity);
            var result = _mdmManager.DropAttribute(attribute);
            if (_autoCreateDatabaseObjects) CreateDatabaseObjects(i_entity);
            return result;
        }

        public Attribute CreateAttribute(Attribute attribute)
        {
            attribute = _mdmManager.CreateAttribute(attribute);
            // Drop and rebuild, so that the generated SQL picks up the new column.
            DropDatabaseObjects(attribute.AttributeGroup.Entity);
            if (_autoCreateDatabaseObjects) 
                CreateDatabaseObjects(attribute.AttributeGroup.Entity);
            return attribute;
        }

        public void CreateAttributes(List<Attribute> attributes)
        {
            // A null or empty list returns before anything is created, dropped or rebuilt.
            if (attributes == null || attributes.Count == 0)
                return;
            _mdmManager.CreateAttributes(attributes);

            // All attributes are taken to belong to the first attribute's entity; only that
            // entity's history objects are rebuilt.
            var entity = attributes[0].AttributeGroup.Entity;

            DropDatabaseObjects(entity);
            if (_autoCreateDatabaseObjects) CreateDatabaseObjects(entity);
        }

        public void CreateAttributeList(List<Attribute> attributes)
        {
            if (attributes == null || attributes.Count == 0)
                return;
            _mdmManager.CreateAttributeList(attributes);

            // Same flow as CreateAttributes, with creation done by the wrapped manager's
            // CreateAttributeList. Only the first attribute's entity is rebuilt.
            var entity = attributes[0].AttributeGroup.Entity;

            DropDatabaseObjects(entity);
            if (_autoCreateDatabaseObjects) CreateDatabaseObjects(entity);
        }
        #endregion

        #region IDataModelManager Members


        public Schema Schema
        {
            // The wrapped manager's current schema. The generated functions and views take the
            // history log entity from it.
            get { return _mdmManager.Schema; }
        }

        public Boolean RemoveSchema(Schema s)
        {
            // The log entity is removed before the entities that refer to it, and the schema is
            // removed last.
            RemoveHistoryLogEntity(s);
            foreach (Entity e in s.Entities)
                RemoveEntity(e);
            return _mdmManager.RemoveSchema(s);
        }

        public Boolean DropSchema()
        {
            // Drops the wrapped manager's current schema together with its relationships,
            // entities, generated objects and log table.
            return DropSchema(_mdmManager.Schema);
        }

        public void Commit()
        {
            // Commit, Rollback and Begin forward to the wrapped manager, so this wrapper keeps no
            // transaction state of its own.
            _mdmManager.Commit();
        }

        public void Rollback()
        {
            _mdmManager.Rollback();
        }

        public void Begin()
        {
            _mdmManager.Begin();
        }

        #endregion

        public bool MoveAttribute(Attribute a, AttributeGroup toAttributeGroup)
        {
            AttributeGroup fromAttributeGroup = a.AttributeGroup;
            // The attribute is moved to the target group before it is created, while
            // fromAttributeGroup keeps the old group for the copy and the column drop.
            a.AttributeGroup = toAttributeGroup;
            // The attribute is created in the target group first so that the column exists before
            // the data is copied into it and the old column is dropped.
            this.CreateAttribute(a);
            // Copies the values across, matching the two physical tables on their first primary
            // key columns. Example: target T, source S, column price and keys K1 and K2 give
            // UPDATE T SET [price] = S.[price] FROM S WHERE K1 = K2.
            string sql =
@"UPDATE {0}
                        SET [{2}] = {1}.[{2}]
                        FROM {1}
                        WHERE {3} = {4}";
            sql = string.Format(sql, toAttributeGroup.PhysicalEntity.FullyQualifiedDatabaseObjectName, 
                fromAttributeGroup.PhysicalEntity.FullyQualifiedDatabaseObjectName,
                a.PhysicalAttribute.DatabaseObjectName,
                toAttributeGroup.PhysicalEntity.PrimaryKeyAttributes[0].FullyQualifiedDatabaseObjectName,
                fromAttributeGroup.PhysicalEntity.PrimaryKeyAttributes[0].FullyQualifiedDatabaseObjectName
                );
            toAttributeGroup.Entity.Schema.Repository.ExecuteStatement(sql,0);
            // The old column is dropped by the source table's name and the attribute's
            // DatabaseObjectName, after the copy. The method returns true when no step throws.
            _mdmManager.DropColumn(fromAttributeGroup.PhysicalEntity.DatabaseObjectName,a.DatabaseObjectName);
            return true;
        }
    }
}
