/*
 * Base class for the managers that keep a data model's schema in the metadata repository and
 * mirror it into a SQL Server database through SMO. It holds the repository schema (_schema) and
 * the matching SMO schema (_databaseSchema); most instance methods act on whichever schema was set
 * last, by a constructor, OpenSchema, AddSchema or ImportSchema. GetSchemaAsDataSet flattens a
 * schema into linked DataTables keyed by FullName, and ExportSchemaAsXML writes them to a file.
 * ImportSchema reads such a file and merges it into the repository, creating only the new items
 * and copying them into any history schema through a HistoricDataModelManager. The SMO helpers
 * create or drop schemas, views, functions, tables, columns and stored procedures, and the static
 * GetDataModelManager overloads choose a subclass from the schema type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.TM.Framework.DDL;
using smo = Microsoft.SqlServer.Management.Smo;
using mr = TALLENEX.TM.Framework.Metadata.Repository;
using smoc = Microsoft.SqlServer.Management.Common;
using System.Data.SqlClient;
using System.Data;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;
using SchemaType = TALLENEX.TM.Framework.DDL.SchemaType;


namespace TALLENEX.TM.Framework.Metadata.Manager
{
    /// <summary>
    /// Provides logical or physical data modeling operations.  
    /// Use the LogicalDataModelManager and PhysicalDataModelManager, derived from this interface, to perform
    /// data manipulation in a logical or physical layer.
    /// </summary>
    public abstract class DataModelManager : RepositoryManager, IDataModelManager
    {

        #region "Fields"
        /// <summary>
        /// Name given to the bit column that CreateVersioningColumn builds; it is public and static
        /// so other code can find that column by name.
        /// </summary>
        public static readonly string RowVersioningFlagName = "row_versioning_flag";
        /// <summary>
        /// SMO schema in the target database that matches _schema; the Schema constructor and
        /// OpenSchema set it, the repository-only constructor leaves it unset, so the drop helpers
        /// below test it for null first.
        /// </summary>
        protected smo.Schema _databaseSchema;      
        /// <summary>
        /// Repository schema this manager works on; the Schema constructor, OpenSchema, the
        /// protected AddSchema and ImportSchema all overwrite it.
        /// </summary>
        protected Schema _schema;
        #endregion

        
        #region "Methods"
        /// <summary>
        /// Adds a relationship between an attribute and parent entity
        /// </summary>
        public abstract Relationship AddRelationship(Entity parentEntity, Attribute childAttribute);
        /// <summary>
        /// Copies a relationship to a different schema
        /// </summary>
        public abstract Relationship CopyRelationship(Relationship relationship, Schema toSchema);
        /// <summary>
        /// Physical manager paired with this one; OpenSchema builds a new one whenever the opened
        /// schema has a PhysicalSchema.
        /// </summary>
        internal abstract PhysicalDataModelManager PDMManager { get; set; }

        public abstract Entity CreateEntity(Entity entity);
        public abstract Schema AddSchema(string schemaName);
        public abstract Schema AddSchema(string schemaName, SchemaTypeCollection additionalSchemaTypes);
        public abstract bool RemoveEntity(Entity entity);
        /// <summary>
        /// Writes the DataSet from GetSchemaAsDataSet with its XSD inline
        /// (XmlWriteMode.WriteSchema), so a later read gets back the column types, unique
        /// constraints and relations; it returns true unless an exception is thrown.
        /// </summary>
        public virtual bool ExportSchemaAsXML(Schema s, string path)
        {
            DataSet filesDS = GetSchemaAsDataSet(s);
            filesDS.WriteXml(path, XmlWriteMode.WriteSchema);
            return true;

        }

        /// <summary>
        /// ReadXml uses an inline schema when the file has one, so a file from ExportSchemaAsXML
        /// comes back with the table names ImportSchema(DataSet) looks up.
        /// </summary>
        public virtual DataSet LoadSchemaAsDataSet(string path)
        {
            DataSet filesDS = new DataSet();
            filesDS.ReadXml(path);
            return filesDS;
        }

        /// <summary>
        /// Exports the schema held in _schema.
        /// </summary>
        public virtual bool ExportSchemaAsXML(string path)
        {
            return ExportSchemaAsXML(_schema, path);
        }

        /// <summary>
        /// Builds six tables (Schema, Relationship, Repository, Entity, AttributeGroup, Attribute)
        /// from the same property list, adds text columns that name each parent by FullName, and
        /// ties them with DataRelations at the end.
        /// </summary>
        public virtual DataSet GetSchemaAsDataSet(Schema s)
        {
            // A schema that serves as the HistorySchema of any schema known to the DDL object
            // manager is refused, so only master schemas can be exported.
            if (_ddlObjectManager.Schemas.FirstOrDefault(hs => hs.HistorySchema == s) != null)
            {
                throw new Exception("Unable to export schema information for historical data models.");
            }

            DataSet filesDS = new DataSet();
            filesDS.DataSetName = s.FullName;
            // Property list shared by every table; Ordinal is appended further down, for attribute
            // groups and attributes only.
            string[] columnsToConvert = { "ID", "Name", "Label", "FullName", "Enabled" };
            DataTable dt = Utilities.ConvertObjHelper.ConvertToDataTable(s, columnsToConvert);
            // FullName is made unique so it can be the parent key of the DataRelations added at
            // the end; a duplicate FullName throws here.
            dt.Columns["FullName"].Unique = true;
            dt.TableName = "Schema";
            dt.Columns.Add("Repository");
            // The schema is converted as one object, giving the single row that Rows[0] addresses.
            dt.Rows[0]["Repository"] = s.Repository.FullName;
            dt.Columns.Add("HistorySchema");
            if (s.HistorySchema != null)
            {
                // The history schema is stored by Name, not FullName, and ImportSchema looks it up
                // by that name.
                dt.Rows[0]["HistorySchema"] = s.HistorySchema.Name;
            }
           
            filesDS.Tables.Add(dt);

            // One row per relationship in the schema.
            dt = Utilities.ConvertObjHelper.ConvertToDataTable(s.Relationships.ToArray(), columnsToConvert);
            dt.Columns["FullName"].Unique = true;
            dt.TableName = "Relationship";
            dt.Columns.Add("ChildAttribute");
            dt.Columns.Add("ParentEntity");
            dt.Columns.Add("AssociateRelationship");

            foreach (System.Data.DataRow dr in dt.Rows)
            {
                // Rows are matched back to their relationship by ID, so the Relationship table
                // keeps the ID column from columnsToConvert.
                Relationship relationship = s.Relationships.GetByID((long)dr["ID"]);
                // Parent entity and child attribute are stored by FullName so ImportSchema can
                // resolve them with _ddlObjectManager.Get.
                dr["ChildAttribute"] = relationship.ChildAttribute.FullName;
                dr["ParentEntity"] = relationship.ParentEntity.FullName;
                if (relationship.AssociateRelationship != null)
                {
                    dr["AssociateRelationship"] = relationship.AssociateRelationship.FullName;
                }
            }
            filesDS.Tables.Add(dt);

            // Repository table supplies the parent key of the SchemaRepository relation.
            dt = Utilities.ConvertObjHelper.ConvertToDataTable(s.Repository, columnsToConvert);
            dt.Columns["FullName"].Unique = true;
            dt.TableName = "Repository";
            filesDS.Tables.Add(dt);
            // One row per entity; the Schema column, filled with the schema's FullName, is what
            // ImportSchema filters entities on.
            dt = Utilities.ConvertObjHelper.ConvertToDataTable(s.Entities.ToArray(), columnsToConvert);
            dt.TableName = "Entity";
            dt.Columns["FullName"].Unique = true;
            dt.Columns.Add("Schema");
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                dr["Schema"] = s.FullName;
            }
            filesDS.Tables.Add(dt);
            // Both tables start with only their link columns; each per-entity table merged in
            // below brings the rest, since DataTable.Merge adds missing columns by default.
            dt = filesDS.Tables.Add();
            dt.TableName = "AttributeGroup";
            dt.Columns.Add("FullName");
            dt.Columns.Add("Entity");
            dt = filesDS.Tables.Add();
            dt.TableName = "Attribute";
            dt.Columns.Add("FullName");
            dt.Columns.Add("AttributeGroup");

            string[] attributeColumnsToConvert = new string[] { "Ordinal" };
            // Adds Ordinal for attribute groups and attributes only.
            columnsToConvert = columnsToConvert.Concat(attributeColumnsToConvert).ToArray();
            foreach (Entity e in s.Entities)
            {
                dt = Utilities.ConvertObjHelper.ConvertToDataTable(e.AttributeGroups.ToArray(), columnsToConvert);
                dt.Columns.Add("Entity");
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    dr["Entity"] = e.FullName;
                }
                // Merge appends this entity's groups; FullName is made unique again after each
                // merge, so a FullName repeated across entities throws at that point.
                filesDS.Tables["AttributeGroup"].Merge(dt);
                filesDS.Tables["AttributeGroup"].Columns["FullName"].Unique = true;
                foreach (AttributeGroup ag in e.AttributeGroups)
                {
                    // One row per attribute of the group, tagged below with the group's FullName.
                    dt = Utilities.ConvertObjHelper.ConvertToDataTable(ag.Attributes.ToArray(), columnsToConvert);
                    dt.Columns.Add("AttributeGroup");
                    foreach (System.Data.DataRow dr in dt.Rows)
                    {
                        dr["AttributeGroup"] = ag.FullName;
                    }
                    // Typed columns keep Int64 and Boolean types in the written XSD; Scale, Length
                    // and Precision stay DBNull when the attribute has no value.
                    dt.Columns.Add("DataType");
                    dt.Columns.Add("Scale", Type.GetType("System.Int64"));
                    dt.Columns.Add("Length", Type.GetType("System.Int64"));
                    dt.Columns.Add("Precision", Type.GetType("System.Int64"));
                    dt.Columns.Add("IsUnique", Type.GetType("System.Boolean"));
                    dt.Columns.Add("IsPrimary", Type.GetType("System.Boolean"));
                    dt.Columns.Add("IsIdentity", Type.GetType("System.Boolean"));
                    dt.Columns.Add("IsExternalReference", Type.GetType("System.Boolean"));
                    dt.Columns.Add("Mandatory", Type.GetType("System.Boolean"));
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        // Each row is matched back to its attribute by Name within the group.
                        Attribute a = ag.Attributes.First(ra => ra.Name == (string)r["Name"]);
                        r["DataType"] = a.DataType.FullName;
                        // Scale and Length are nullable longs; the row is written only when a
                        // value is present, otherwise the cell stays DBNull.
                        long? dbValue = a.Scale;
                        if (dbValue.HasValue)
                        {
                            r["Scale"] = a.Scale;
                        }
                        dbValue = a.Length;
                        if (dbValue.HasValue)
                        {
                            r["Length"] = a.Length;
                        }
                        if (a.Precision != null)
                        {
                            r["Precision"] = a.Precision;
                        }
                        r["Mandatory"] = a.Mandatory;
                        r["IsUnique"] = a.IsUnique;
                        r["IsPrimary"] = a.IsPrimary;
                        r["IsIdentity"] = a.IsIdentity;
                        r["IsExternalReference"] = a.IsExternalReference;
                    }
                    filesDS.Tables["Attribute"].Merge(dt);                        
                    filesDS.Tables["Attribute"].Columns["FullName"].Unique = true;
                }                
            }
            // Each DataRelation here is built with the default foreign-key constraint, so every
            // non-null child value must match a parent FullName already in this DataSet, or Add
            // throws.
            filesDS.Relations.Add(new DataRelation("SchemaRepository", filesDS.Tables["Repository"].Columns["FullName"], filesDS.Tables["Schema"].Columns["Repository"]));
            filesDS.Relations.Add(new DataRelation("EntitySchema", filesDS.Tables["Schema"].Columns["FullName"], filesDS.Tables["Entity"].Columns["Schema"]));
            filesDS.Relations.Add(new DataRelation("AttributeGroupEntity", filesDS.Tables["Entity"].Columns["FullName"], filesDS.Tables["AttributeGroup"].Columns["Entity"]));       
            filesDS.Relations.Add(new DataRelation("AttributeAttributeGroup", filesDS.Tables["AttributeGroup"].Columns["FullName"], filesDS.Tables["Attribute"].Columns["AttributeGroup"]));
            // A relationship whose child attribute or parent entity lies outside this schema has
            // no parent row here, which this constraint does not allow.
            filesDS.Relations.Add(new DataRelation("RelationshipChildAttribute", filesDS.Tables["Attribute"].Columns["FullName"], filesDS.Tables["Relationship"].Columns["ChildAttribute"]));
            filesDS.Relations.Add(new DataRelation("RelationshipParentEntity", filesDS.Tables["Entity"].Columns["FullName"], filesDS.Tables["Relationship"].Columns["ParentEntity"]));
            return filesDS;

        }

        /// <summary>
        /// Loads the file with LoadSchemaAsDataSet and merges it through ImportSchema(DataSet).
        /// </summary>
        public virtual Schema ImportSchema(string path)
        {
            DataSet ds = LoadSchemaAsDataSet(path);
            return ImportSchema(ds);
        }
        /// <summary>
        /// Merges a DataSet in the export layout into the repository: items found by Name are
        /// updated in place, missing ones are added and created in the database, and a history
        /// schema gets the same changes through a HistoricDataModelManager; both managers commit at
        /// the end.
        /// </summary>
        internal Schema ImportSchema(DataSet ds)
        {
            Schema s;
            DataTable schemaTable = ds.Tables["Schema"];
            DataTable entityTable = ds.Tables["Entity"];
            DataTable attributeGroupTable = ds.Tables["AttributeGroup"];
            DataTable attributeTable = ds.Tables["Attribute"];
            DataTable relationshipTable = ds.Tables["Relationship"];
            
            // Only the first Schema row is read; a file holds one schema.
            DataRow schemaRow = schemaTable.Rows[0];
            string schemaName = (string)schemaRow["Name"];

            // The schema is matched by Name, not FullName.
            bool hasSchema = this._ddlObjectManager.Schemas.Contains(schemaName);

            if (hasSchema)
            {
                s = this._ddlObjectManager.Schemas[schemaName];
            }
            else
            {
                // A new schema is added to the repository and then created in the database under
                // the dbo owner by CreateSchema(Schema).
                s = this.AddSchema((string)schemaRow["Name"]);
                CreateSchema(s);
            }
            // The label from the file replaces the current one in both cases.
            s.SchemaLabel = (string)schemaRow["Label"];

            Schema historyModelSchema;
            string histSchemaName = string.Empty;
            HistoricDataModelManager hdm = null;
            // For an existing schema the history schema comes from the model, and the file's
            // HistorySchema column is ignored.
            if (hasSchema)
            {
                historyModelSchema = s.HistorySchema;
                if (historyModelSchema != null)
                {
                    histSchemaName = historyModelSchema.Name;
                    hdm = new HistoricDataModelManager(historyModelSchema);
                }
            }
            else
            {
                // For a new schema the file names the history schema: an existing schema of that
                // name is reused, otherwise a HistoricLogical one is added, created and linked as
                // the new schema's HistorySchema.
                if (schemaRow["HistorySchema"] != DBNull.Value)
                {
                    histSchemaName = (string)schemaRow["HistorySchema"];
                }
                if (!string.IsNullOrEmpty(histSchemaName))
                {
                    if (this._ddlObjectManager.Schemas.Contains(histSchemaName))
                    {
                        historyModelSchema = this._ddlObjectManager.Schemas[histSchemaName];
                        hdm = new HistoricDataModelManager(historyModelSchema);
                    }
                    else
                    {
                        hdm = new HistoricDataModelManager(s.Repository, SchemaTypeEnum.HistoricLogical);
                        historyModelSchema = hdm.AddSchema(histSchemaName);
                        hdm.CreateSchema(historyModelSchema); 
                        s.HistorySchema = historyModelSchema;
                    }
                }
            }

            if (hdm != null)
            {
                // Automatic object creation is turned off; history database objects are built
                // instead by the CreateDatabaseObjects call at the end of each entity.
                hdm.AutoCreateDatabaseObjects = false;
            }
            // _schema is set before the loop because the entity, group and relationship lookups
            // below read it.
            this._schema = s;
            // Only entities whose Schema column equals the file schema's FullName are read.
            foreach (DataRow entityRow in entityTable.Select(string.Format("Schema = '{0}'", (string)schemaRow["FullName"])))
            {
                Entity e;
                string entityName = (string)entityRow["Name"];
                Entity historyEntity = null;
                // An existing entity is matched by Name and keeps its history entity; a new one,
                // when a history manager exists, gets a history entity of the same name linked in
                // both directions.
                bool hasEntity = this._schema.Entities.Contains(entityName);
                if (hasEntity)
                {
                    e = this._schema.Entities[entityName];
                    historyEntity = e.HistoryEntity;
                }
                else
                {
                    e = this.AddEntity((string)entityRow["Name"]);
                    if (hdm != null)
                    {
                        historyEntity = hdm.AddEntity(e.Name);
                        e.HistoryEntity = historyEntity;
                        historyEntity.MasterEntity = e;
                    }
                }
                // Label and Enabled come from the file; the history entity receives the label
                // only.
                e.EntityLabel = (string)entityRow["Label"];
                e.Enabled = (bool)entityRow["Enabled"];
                if (historyEntity != null)
                {
                    historyEntity.EntityLabel = e.EntityLabel;
                }

                // Groups are picked by the entity's FullName in their Entity column.
                DataRow[] attGroupRows = attributeGroupTable.Select(string.Format("Entity = '{0}'", (string)entityRow["FullName"]));
                foreach (DataRow attGroupRow in attGroupRows)
                {
                    AttributeGroup attG = null;
                    AttributeGroup histAttG = null;
                    string attributeGroupKey = (string)attGroupRow["Name"];
                    // An existing group keeps its Ordinal; only a new group takes Ordinal from the
                    // file, and its history copy then follows the master's label and ordinal.
                    bool hasAttributeGroup = e.AttributeGroups.Contains(attributeGroupKey);
                    if (hasAttributeGroup)
                    {
                        attG = e.AttributeGroups[attributeGroupKey];
                        if (historyEntity != null)
                        {
                            // The history group is matched by name and may be null, in which case
                            // nothing is mirrored for this group.
                            histAttG = historyEntity.AttributeGroups.FirstOrDefault(hag => hag.Name == attributeGroupKey);
                        }
                    }
                    else
                    {
                        attG = this.AddAttributeGroup(e, (string)attGroupRow["Name"]);
                        attG.Ordinal = (int)attGroupRow["Ordinal"];
                        if (historyEntity != null)
                        {
                            histAttG = hdm.AddAttributeGroup(historyEntity, (string)attGroupRow["Name"]);
                        }
                    }
                    attG.AttributeGroupLabel = (string)attGroupRow["Label"];
                    if (histAttG != null)
                    {
                        histAttG.AttributeGroupLabel = attG.Label;
                        histAttG.Ordinal = attG.Ordinal;
                    }

                    // Attributes are picked by the group's FullName in their AttributeGroup
                    // column.
                    DataRow[] attRows = attributeTable.Select(string.Format("AttributeGroup = '{0}'", (string)attGroupRow["FullName"]));

                    foreach (System.Data.DataRow attRow in attRows)
                    {
                        Attribute a;
                        Attribute histA = null;
                        string attributeKey = (string)attRow["Name"];
                        bool hasAttribute = attG.Attributes.Contains(attributeKey);
                        // Finding the name in another group of the same entity is only logged; the
                        // existing attribute stays in its current group.
                        if ((!hasAttribute) && (e.Attributes.Contains(attributeKey)))
                        {
                            TALLENEX.GalveVo.Utilities.Logging.Manager.LoggingManager.Info(String.Format("Unable to move attribute '{0}' from '{1}' to '{2}'.  Moving of attributes is not permitted as part of Import.", e.Attributes[attributeKey].FullName, e.Attributes[attributeKey].AttributeGroup.FullName, attG.FullName));
                        }
                        if (hasAttribute)
                        {
                            a = attG.Attributes[attributeKey];
                            // A different data type is only logged; DataType itself is left
                            // unchanged, while the remaining fields below are still overwritten
                            // from the row.
                            if (a.DataType.Name != (string)attRow["DataType"])
                            {
                                TALLENEX.GalveVo.Utilities.Logging.Manager.LoggingManager.Info(String.Format("Unable to merge attribute '{0}'.  Data types are different.  Changing Data Type is not permitted as part of Import.", a.FullName));
                            }
                            a.Mandatory = (bool)attRow["Mandatory"];
                            a.IsUnique = (bool)attRow["IsUnique"];
                            // Length, Precision and Scale go through GetDBNullableValue because
                            // export leaves them DBNull when the attribute had none.
                            a.Length = (long?)Utilities.DBUtils.GetDBNullableValue(attRow["Length"]);
                            a.Precision = (long?)Utilities.DBUtils.GetDBNullableValue(attRow["Precision"]);
                            a.Scale = (long?)Utilities.DBUtils.GetDBNullableValue(attRow["Scale"]);
                            a.IsPrimary = (bool)attRow["IsPrimary"];
                            a.IsIdentity = (bool)attRow["IsIdentity"];
                            a.IsExternalReference = (bool)attRow["IsExternalReference"];
                            // Ordinal and Enabled are updated on the master attribute; the history
                            // attribute below gets Ordinal but not Enabled.
                            a.Ordinal = (int)attRow["Ordinal"];
                            a.Enabled = (bool)attRow["Enabled"];
                            if (histAttG != null)
                            {
                                // The history attribute is looked up by name, and FirstOrDefault
                                // gives null when it is absent; it is then left as it is.
                                histA = histAttG.Attributes.FirstOrDefault(ha => ha.Name == attributeKey);
                                if (histA != null)
                                {
                                    histA.Mandatory = (bool)attRow["Mandatory"];
                                    histA.IsUnique = (bool)attRow["IsUnique"];
                                    histA.Length = (long?)Utilities.DBUtils.GetDBNullableValue(attRow["Length"]);
                                    histA.Precision = (long?)Utilities.DBUtils.GetDBNullableValue(attRow["Precision"]);
                                    histA.Scale = (long?)Utilities.DBUtils.GetDBNullableValue(attRow["Scale"]);
                                    histA.IsPrimary = (bool)attRow["IsPrimary"];
                                    histA.IsIdentity = (bool)attRow["IsIdentity"];
                                    histA.IsExternalReference = (bool)attRow["IsExternalReference"];
                                    histA.Ordinal = (int)attRow["Ordinal"];
                                }
                            }
                        }
                        else
                        {
                            // A new attribute takes its data type from the row's DataType text,
                            // parsed by StringToEnum into a DataTypeEnum value.
                            a = this.AddAttribute(attG, (string)attRow["Name"],
                                (bool)attRow["Mandatory"],
                                (bool)attRow["IsUnique"],
                                Utilities.EnumUtils.StringToEnum<TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum>((string)attRow["DataType"]),
                                (long?)Utilities.DBUtils.GetDBNullableValue( attRow["Length"]),
                                (long?)Utilities.DBUtils.GetDBNullableValue( attRow["Precision"]),
                                (long?)Utilities.DBUtils.GetDBNullableValue( attRow["Scale"])
                                );
                                a.IsPrimary = (bool)attRow["IsPrimary"];
                                a.IsIdentity = (bool)attRow["IsIdentity"];
                                a.IsExternalReference = (bool)attRow["IsExternalReference"];
                                a.Enabled = (bool)attRow["Enabled"];

                            if (histAttG != null)
                            {
                                // The history attribute is added by name and shares the master's
                                // DataType object.
                                histA = hdm.AddAttribute(histAttG, (string)attRow["Name"]);

                                histA.DataType = a.DataType;
                                histA.Mandatory = (bool)attRow["Mandatory"];
                                histA.IsUnique = (bool)attRow["IsUnique"];
                                histA.Length = (long?)Utilities.DBUtils.GetDBNullableValue(attRow["Length"]);
                                histA.Precision = (long?)Utilities.DBUtils.GetDBNullableValue(attRow["Precision"]);
                                histA.Scale = (long?)Utilities.DBUtils.GetDBNullableValue(attRow["Scale"]);
                                histA.IsPrimary = (bool)attRow["IsPrimary"];
                                histA.IsIdentity = (bool)attRow["IsIdentity"];
                                histA.IsExternalReference = (bool)attRow["IsExternalReference"];
                                histA.Ordinal = (int)attRow["Ordinal"];
                            }
                        }
                        // The label is set on both paths, and on the history attribute when one
                        // was found or added.
                        a.AttributeLabel = (string)attRow["Label"];
                        if (histA != null)
                        {
                            histA.AttributeLabel = (string)attRow["Label"];
                        }
                        // Database creation happens at the highest new level: a new attribute in
                        // an existing group of an existing entity is created here one by one, a
                        // new group in an existing entity below, and a whole new entity after its
                        // groups.
                        if (hasEntity)
                        {
                            if (hasAttributeGroup && (!hasAttribute))
                            {
                                this.CreateAttribute(a);
                                if (histA != null)
                                {
                                    hdm.CreateAttribute(histA);
                                }
                            }
                        }
                    } // end loop on attribute rows
                    // The group is created after the attribute loop, so all its new attributes
                    // have already been added to it.
                    if (hasEntity && (!hasAttributeGroup))
                    {
                        this.CreateAttributeGroup(attG);
                        if (histAttG != null)
                        {
                            hdm.CreateAttributeGroup(histAttG);
                        }
                    }
                   
                } // end loop on attribute group rows
                // A new entity is created once all its groups and attributes are in place; its
                // history entity is first registered with AddHistoryMappingEntity, then created.
                if (!hasEntity)
                {
                    this.CreateEntity(e);
                    if (historyEntity != null)
                    {
                        hdm.AddHistoryMappingEntity(historyEntity);
                        hdm.CreateEntity(historyEntity);
                    }
                }
                // History objects are built for every entity when a history manager exists,
                // existing entities included.
                if (hdm != null)
                {
                    hdm.CreateDatabaseObjects(historyEntity);
                }
            } // end loop on entity rows

            // Maps each relationship row to the relationship found or added for it, for the second
            // pass below.
            Dictionary<DataRow, Relationship> importedRelationships = new Dictionary<DataRow, Relationship>();
            foreach (DataRow relRow in relationshipTable.Rows)
            {
                string relationshipKey = (string)relRow["Name"];
                // An existing relationship is matched by Name; a differing parent entity or child
                // attribute is only logged, and only the label is updated.
                bool hasRelationship = this._schema.Relationships.Contains(relationshipKey);
                
                if (hasRelationship)
                {
                    Relationship rel = this._schema.Relationships[relationshipKey];
                    if (rel.ParentEntity.FullName != (string)relRow["ParentEntity"])
                    {
                        TALLENEX.GalveVo.Utilities.Logging.Manager.LoggingManager.Info(String.Format("Relationship '{0}', Parent Entity '{1}' cannot be updated to '{2}' as part of Import.", rel.FullName, rel.ParentEntity.FullName, (string)relRow["ParentEntity"]));
                        
                    }
                    if (rel.ChildAttribute.FullName != (string)relRow["ChildAttribute"])
                    {
                        TALLENEX.GalveVo.Utilities.Logging.Manager.LoggingManager.Info(String.Format("Relationship '{0}', Child Attribute '{1}' cannot be updated to '{2}' as part of Import.", rel.FullName, rel.ChildAttribute.FullName, (string)relRow["ChildAttribute"]));

                    }
                    rel.RelationshipLabel = (string)relRow["Label"];
                    importedRelationships[relRow] = rel;
                }
                else
                {
                    // For a new relationship the parent entity and child attribute are resolved by
                    // FullName through _ddlObjectManager.Get, so they must already exist, which
                    // the entity loop above provides for this schema.
                    Entity parentEntity = (Entity)_ddlObjectManager.Get((string)relRow["ParentEntity"]);
                    Attribute childAttribute = (Attribute)_ddlObjectManager.Get((string)relRow["ChildAttribute"]);
                    Relationship rel = this.AddRelationship(parentEntity, childAttribute);
                    importedRelationships[relRow] = rel;
                }
            }

            // This is a second pass, because an associate relationship may be defined later in the
            // table. Each row uses the relationship found or added for it in the first pass.
            foreach (DataRow relRow in relationshipTable.Rows)
            {
                Relationship rel = importedRelationships[relRow];
                if (relRow["AssociateRelationship"] != DBNull.Value)
                {
                    // The associate relationship is resolved by FullName, so it may be one added
                    // earlier in the first pass.
                    rel.AssociateRelationship = (Relationship)_ddlObjectManager.Get((string)relRow["AssociateRelationship"]);
                }               
            }
            // The master model is committed before the history model.
            this.Commit();
            if (hdm != null)
            {
                hdm.Commit();
            }
            return s;
        }

        /// <summary>
        /// Public wrapper method to create a schema in this data model.
        /// </summary>
        /// <param name="schema"></param>
        public Schema CreateSchema(Schema schema)
        {
            // Creates the SMO schema with dbo as owner and returns the repository schema
            // unchanged.
            this.CreateSchema(schema, "dbo");
            return schema;
        }
        /// <summary>
        /// Deletes the relationship through the DDL object manager and reports true whenever no
        /// exception is thrown.
        /// </summary>
        public virtual bool RemoveRelationship(Relationship relationship)
        {
            _ddlObjectManager.Delete(relationship);
            return true;
        }

        public bool DropRelationship(Relationship relationship)
        {
            return true;
        }


        public Relationship CreateRelationship(Relationship relationship)
        {
            return relationship;
        }

        public abstract bool DropEntity(Entity entity);
        public abstract bool RemoveAttribute(Attribute attribute);
        public abstract bool RemoveAttributeGroup(AttributeGroup attributeGroup);
        public abstract AttributeGroup AddAttributeGroup(Entity entity, string attributeGroupName);
        public abstract bool DropAttributeGroup(AttributeGroup attributeGroup);
        public abstract AttributeGroup CreateAttributeGroup(AttributeGroup attributeGroup);
        public abstract Attribute AddAttribute(AttributeGroup attributeGroup, string attributeName);
        public abstract Attribute AddAttribute(AttributeGroup attributeGroup, string attributeName,
            bool mandatory, bool isUnique,
            TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum dataTypeID, 
            long? length, 
            long? precision, 
            long? scale);
        public abstract bool DropAttribute(Attribute attribute);
        public abstract Entity AddEntity(string entityName);
        public abstract Entity CopyEntity(Entity entity);
        public abstract Attribute CreateAttribute(Attribute attribute);
        public abstract void CreateAttributes(List<Attribute> attributes);
        public abstract void CreateAttributeList(List<Attribute> attributes);
        public abstract Attribute CopyAttribute(Attribute attribute, AttributeGroup to);
        public abstract Attribute CopyAttribute(Attribute attribute, Entity to);
        public abstract AttributeGroup CopyAttributeGroup(AttributeGroup attributeGroup, Entity to);
        /// <summary>
        /// Schema types of the schema held in _schema.
        /// </summary>
        public SchemaTypeCollection SchemaTypes
        {
            get 
            {
                return this._schema.SchemaTypes;
            }
        }

        #endregion "Methods"

        /// <summary>
        /// SMO schema matching _schema, as set by the Schema constructor or OpenSchema.
        /// </summary>
        public Microsoft.SqlServer.Management.Smo.Schema DatabaseSchema
        {
            get
            {
                return _databaseSchema;
            }
        }

        /// <summary>
        /// The schema which this DataModelManager is managing.
        /// </summary>
        public Schema Schema
        {
            get 
            {
                return this._schema;
            }
        }

        #region "Constructors"

        /// <summary>
        /// Looks up the SMO schema by the repository schema's SchemaName in the database that the
        /// base class holds in _database.
        /// </summary>
        public DataModelManager(Schema schema) : base (schema.Repository)
        {
            this._schema = schema;  
            this._databaseSchema = this._database.Schemas[schema.SchemaName];

        }

        /// <summary>
        /// Starts with no schema; OpenSchema or AddSchema sets one later.
        /// </summary>
        public DataModelManager(DDL.Repository repository): base(repository)
        {

        }

        /// <summary>
        /// schemaName represented in the Dimension Load Framework Repository
        /// </summary>
        /// <param name="schemaName"></param>
        public DataModelManager(string schemaName)
            : this(new DDLObjectManager().Schemas[schemaName])
        {

        }
        #endregion "Constructors"

        #region "Schema Methods"

        #region "Open"
        /// <summary>
        /// Switches this manager to another schema of the repository: both the repository and SMO
        /// schema are replaced, and a physical manager is built when a PhysicalSchema is linked.
        /// </summary>
        public Schema OpenSchema(string schemaName)
        {
            this._schema = this._repository.Schemas[schemaName];
            this._databaseSchema = this._database.Schemas[schemaName];
            if (this._schema.PhysicalSchema != null)
            {
                this.PDMManager = new PhysicalDataModelManager(this._schema.PhysicalSchema);
            }
            return this._schema;
        }
        #endregion "Open"

        #region "Create"
        /// <summary>
        /// Creates a repository schema, makes it the current _schema, copies in the given types,
        /// name and repository, and registers it with the DDL object manager; nothing is created in
        /// the database here.
        /// </summary>
        protected Schema AddSchema(SchemaTypeCollection schemaTypes, string schemaName)
        {
            Schema s = this._ddlObjectManager.Create<Schema>(schemaTypes);
            this._schema = s;
            foreach (SchemaType st in schemaTypes)
            {
                s.SchemaTypes.Add(st);
            }
            s.SchemaName = schemaName;
            s.Repository = this._repository;
            this._ddlObjectManager.Schemas.Add(s);
            return s;
        }

        #endregion "Create"

        #region "Remove"
        /// <summary>
        /// Deletes the schema from the repository only, and returns false when no schema of that
        /// name exists.
        /// </summary>
        public virtual bool RemoveSchema(string schemaName)
        {
            if (this._repository.Schemas.Contains(schemaName))
            {
                _ddlObjectManager.Delete(this._repository.Schemas[schemaName]);
                return true;
            }
            return false;
        }
        public virtual bool RemoveSchema(Schema s)
        {
            return RemoveSchema(s.Name);
        }

        /// <summary>
        /// Removes the schema held in _schema.
        /// </summary>
        public virtual bool RemoveSchema()
        {
            return RemoveSchema(_schema.SchemaName);
        }

        #endregion "Remove"

        #region "Physical Create"
        /// <summary>
        /// Creates the schema in the database through SMO; the returned SMO object is not stored in
        /// _databaseSchema.
        /// </summary>
        public virtual smo.Schema CreateSchema(Schema schema, string owner)
        {
            smo.Schema ds = new smo.Schema(this._database, schema.SchemaName);
            ds.Owner = owner;
            ds.Create();
            return ds;
        }

        #endregion "Physical Create"

        #region "Physical Remove"
        /// <summary>
        /// Resolves the name through the repository before dropping.
        /// </summary>
        public virtual bool DropSchema(string schemaName)
        {
            return DropSchema(this._repository.Schemas[schemaName]);

        }
        public virtual bool DropSchema()
        {
            return DropSchema(this._schema);
        }
        /// <summary>
        /// Runs only when the database has a schema of that name; relationships and entities are
        /// dropped first because SQL Server refuses to drop a schema that still contains objects,
        /// and false is returned with nothing dropped otherwise.
        /// </summary>
        public virtual bool DropSchema(Schema s)
        {
            if (this._database.Schemas.Contains(s.SchemaName))
            {
                foreach (Relationship r in s.Relationships)
                {
                    DropRelationship(r);
                }
                foreach (Entity e in s.Entities)
                {
                    DropEntity(e);
                }
                this._database.Schemas[s.SchemaName].Drop();
                return true;
            }
            return false;
        }

        #endregion "Physical Remove"

        #endregion "Schema Methods"

        #region "SQL Methods"
        /// <summary>
        /// Any view of the same name in _databaseSchema is dropped first; with TextMode false SMO
        /// builds the CREATE VIEW header itself, so sql holds only the view body.
        /// </summary>
        internal virtual smo.View CreateView(string name, string sql)
        {
            if (this._database.Views[name, this._databaseSchema.Name] != null)
            {
                this._database.Views[name, this._databaseSchema.Name].Drop();
            }
            smo.View v = new smo.View(this._database, name, _databaseSchema.Name);
            v.TextMode = false;
            v.TextBody = sql;

            v.Create();
            return v;
        }
        /// <summary>
        /// Drops a named view.
        /// </summary>
        /// <param name="viewName">Name of the view without the schema prefix; e.g.  To drop a view in PhysicalAnonInventory schema named v_lkp_financed_purchase
        /// just pass v_lkp_financed_purchase as the param value. </param>
        internal virtual bool DropView(string viewName)
        {
            // Without a database schema, or when no such view exists, nothing is dropped and false
            // is returned.
            if (this._databaseSchema == null)
            {
                return false;
            }
            if (this._database.Views.Contains(viewName, this._databaseSchema.Name))
            {
                this._database.Views[viewName, this._databaseSchema.Name].Drop();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Drops a user defined function if it exists in the current schema.
        /// </summary>
        /// <param name="functionName">Name of the function without the schema prefix.</param>
        internal virtual bool DropFunction(string functionName)
        {
            if (this._databaseSchema == null)
            {
                return false;
            }
            // Looks the function up by name within _databaseSchema only.
            if (this._database.UserDefinedFunctions.Contains(functionName, _databaseSchema.Name))
            {
                this._database.UserDefinedFunctions[functionName, this._databaseSchema.Name].Drop();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Drops a table column.
        /// </summary>
        internal bool DropColumn(string tableName, string columnName)
        {
            // The table is looked up in _databaseSchema; the column is dropped and the table
            // altered to apply it, and false is returned when the table or column is not found.
            smo.Table t = this._database.Tables[tableName, this._databaseSchema.Name];
            if (t == null)
            {
                return false;
            }
            if (t.Columns == null)
            {
                return false;
            }
            if (t.Columns.Contains(columnName))
            {
                t.Columns[columnName].Drop();
                t.Alter();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Drops the table from _databaseSchema and returns false when the schema is unset or no
        /// such table exists.
        /// </summary>
        protected virtual bool DropTable(string tableName)
        {
            if (this._databaseSchema == null)
            {
                return false;
            }
            if (this._database.Tables.Contains(tableName, this._databaseSchema.Name))
            {
                this._database.Tables[tableName, this._databaseSchema.Name].Drop();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Drops the stored procedure of that name from _databaseSchema, with the same false
        /// results as the other drop helpers.
        /// </summary>
        internal virtual bool DropCommand(string commandName)
        {
            if (this._databaseSchema == null)
            {
                return false;
            }
            if (this._database.StoredProcedures.Contains(commandName, _databaseSchema.Name))
            {
                this._database.StoredProcedures[commandName, this._databaseSchema.Name].Drop();
                return true;
            }
            return false;
        }
        #endregion "SQL Methods"

        #region "Column Methods"
        /// <summary>
        /// Builds an SMO column for the attribute without adding it to the table; the caller adds
        /// it, while any index made here is already added to table.Indexes.
        /// </summary>
        protected virtual smo.Column CreateColumn(smo.Table table, Attribute attribute)
        {
            string colName = attribute.DatabaseObjectName;
            smo.Column c = new smo.Column(table, colName, mr._attribute.GetSQLDataType(attribute.Data));
            // Identity is set only when the attribute has an is_identity extended property and
            // IsIdentity is true.
            if (attribute.ExtendedProperties.Contains("is_identity"))
            {
                if (attribute.IsIdentity)
                {
                    c.Identity = true;
                }
            }
            if (attribute.ExtendedProperties.Contains("is_index"))
            {
                if (attribute.IsIndex)
                {
                    // The index is named from table and column, e.g. table Customer and column
                    // Name give idx_Customer_Name.
                    smo.Index idx = new smo.Index(table, string.Format("idx_{0}_{1}", table.Name, c.Name));
                    if (attribute.ExtendedProperties.Contains("is_clustered"))
                    {
                        // With an is_primary property, the clustered flag is copied only for
                        // non-primary attributes; without it, the flag is always copied.
                        if (attribute.ExtendedProperties.Contains("is_primary"))
                        {
                            if (!attribute.IsPrimary)
                            {
                                idx.IsClustered = attribute.IsClustered;
                            }
                        }
                        else
                        {
                            idx.IsClustered = attribute.IsClustered;
                        }
                        idx.IndexKeyType = Microsoft.SqlServer.Management.Smo.IndexKeyType.None;
                    }
                    idx.IndexedColumns.Add(new Microsoft.SqlServer.Management.Smo.IndexedColumn(idx, c.Name));
                    table.Indexes.Add(idx);
                }
            }

            // Mandatory attributes give NOT NULL columns.
            c.Nullable = !attribute.Mandatory;
            return c;
        }

        /// <summary>
        /// Builds the row_versioning_flag bit column with a default constraint of '1'; the caller
        /// adds it to the table.
        /// </summary>
        protected smo.Column CreateVersioningColumn(smo.Table table)
        {
            string colName = DataModelManager.RowVersioningFlagName;
            smo.Column col = new smo.Column(table, colName, new Microsoft.SqlServer.Management.Smo.DataType(Microsoft.SqlServer.Management.Smo.SqlDataType.Bit));
            smo.DefaultConstraint col1Def = col.AddDefaultConstraint();
            col1Def.Text = "'1'";
            return col;
        }
        #endregion "Column Methods"

        /// <summary>
        /// Opens its own SMO connection from the repository's Connection, finds the database by
        /// RepositoryName and the table by the entity and schema DatabaseObjectName, then rebuilds
        /// all of that table's indexes.
        /// </summary>
        public static void RebuildEntityIndexes(Entity e)
        {
            DDL.Repository r = e.Schema.Repository;
            smoc.ServerConnection sc = new smoc.ServerConnection(r.Connection);
            smo.Server s = new smo.Server(sc);
            smo.Database db = s.Databases[r.RepositoryName];
            smo.Table t = db.Tables[e.DatabaseObjectName, e.Schema.DatabaseObjectName];
            t.RebuildIndexes(70);
        }

        /// <summary>
        /// Types are tested in a fixed order, Staging, SourceFlat, Logical, Physical, and the first
        /// match wins; e.g. a schema with both Logical and Physical types gets a
        /// LogicalDataModelManager, and one with none of them gets null.
        /// </summary>
        public static DataModelManager GetDataModelManager(Schema schema)
        {
            if (schema.SchemaTypes.Contains(SchemaTypeEnum.Staging))
            {
                return new StagingDataModelManager(schema);
            }
            else if (schema.SchemaTypes.Contains(SchemaTypeEnum.SourceFlat))
            {
                return new SourceDataModelManager(schema);
            }
            else if (schema.SchemaTypes.Contains(SchemaTypeEnum.Logical))
            {
                return new LogicalDataModelManager(schema);
            }
            else if (schema.SchemaTypes.Contains(SchemaTypeEnum.Physical))
            {
                return new PhysicalDataModelManager(schema);
            }

            return null;
        }

        /// <summary>
        /// HistoricLogical falls through to the logical manager; any type not listed gives null.
        /// </summary>
        public static DataModelManager GetDataModelManager(DDL.Repository repository, SchemaTypeEnum schemaTypeID)
        {
            switch (schemaTypeID)
            { 
                case SchemaTypeEnum.Staging:
                    return new StagingDataModelManager(repository);
                case SchemaTypeEnum.SourceFlat:
                    return new SourceDataModelManager(repository);
                case SchemaTypeEnum.HistoricLogical:
                case SchemaTypeEnum.Logical:
                    return new LogicalDataModelManager(repository);
                case SchemaTypeEnum.Physical:
                    return new PhysicalDataModelManager(repository);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Resolves the schema by name through a new DDLObjectManager and picks the manager by its
        /// types.
        /// </summary>
        public static DataModelManager GetDataModelManager(string schemaName)
        {
            DDLObjectManager om = new DDLObjectManager();
            return GetDataModelManager(om.Schemas[schemaName]);
        }
        /// <summary>
        /// Exports the named schema through the manager chosen for its type.
        /// </summary>
        public static bool ExportSchemaAsXML(string schemaName, string path)
        {
            DataModelManager dmm = DataModelManager.GetDataModelManager(schemaName);
            return dmm.ExportSchemaAsXML(path);
        }

        /// <summary>
        /// The file's schema name must equal schemaName, otherwise an ArgumentException is thrown
        /// before anything is merged; e.g. asking for Sales with a file holding Finance fails.
        /// </summary>
        public static Schema ImportSchema(string schemaName, string path)
        {
            DataModelManager dmm = DataModelManager.GetDataModelManager(schemaName);
            DataSet ds = dmm.LoadSchemaAsDataSet(path);
            string importSchemaName = (string)ds.Tables["Schema"].Rows[0]["Name"];
            if (schemaName != importSchemaName)
            {
                throw new ArgumentException(string.Format("Schema '{0}' is not contained in file '{1}'.  The file contains a schema named '{2}'.", schemaName, path, importSchemaName), "Schema Name");
            }
            return dmm.ImportSchema(ds);

        }
    }
}
