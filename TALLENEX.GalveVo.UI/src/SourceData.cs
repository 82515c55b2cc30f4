using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.Exceptions;
using System.Data;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Service.Mapping;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Used for retrieving SourceData from different object across the Platform.
    /// </summary>
    public class SourceData
    {
        /// <summary>
        /// Gets the list of time zones known to the system.
        /// </summary>
        /// <returns>List of TimeZoneInfo</returns>
        public static List<TimeZoneInfo> getSystemTimeZoneList()
        {
            // Each call builds a new list, so callers can sort or filter it without affecting the
            // system collection.
            return TimeZoneInfo.GetSystemTimeZones().ToList();
        }

        /// <summary>
        /// Gets list of all source schemas from the database schema object list.
        /// Gets all of them except if their name contains an extension "_stg".
        /// Those names that contain an extension "_stg" are considered as stage schemas
        /// and do not have any source datagurus.
        /// </summary>
        /// <returns>List of Schema</returns>
        public static List<TM.Framework.DDL.Schema> GetSourceSchemasOnly()
        {
            // This empty list is replaced below, so the result is never null; it is empty when
            // every source schema name contains "_stg".
            var list = new List<TM.Framework.DDL.Schema>();

            // Contains is case-sensitive and matches anywhere in the name, so "sales_stg" and
            // "a_stg_b" are dropped but "SALES_STG" is kept.
            list = SessionCommon.DdlManagerInstance.SourceSchemas
                .Where(sch => !sch.Name.Contains("_stg"))
                .ToList();

            return list;
        }

        /// <summary>
        /// Gets source Schemas object including "ldm" object.
        /// </summary>
        /// <returns>List of Schema</returns>
        public static List<TM.Framework.DDL.Schema> GetSourceSchemasLDM()
        {
            var list = new List<TM.Framework.DDL.Schema>();

            // "ldm" is added first, so it always heads the list ahead of the source schemas.
            list.Add(SessionCommon.DdlManagerInstance.Schemas["ldm"]);
            // Source schemas are not filtered here, so "_stg" schemas are included, unlike in
            // GetSourceSchemasOnly.
            list.AddRange(SessionCommon.DdlManagerInstance.SourceSchemas.ToList());

            return list;
        }

        /// <summary>
        /// Gets all schemas with their entities.
        /// </summary>
        /// <param name="Schema">String name on the schema</param>
        /// <returns>List of SimpleRuleListParent</returns>
        [Obsolete("Not required and superceded")]
        public List<SimpleRuleListParent> GetSourceAttributes(string Schema)
        {
            var lstSchemaEntity = new List<SimpleRuleListParent>();

            SimpleRuleListParent schemaEntity;

            // This walks every schema, not only source ones. Each entity becomes one row whose
            // ParentId is the ID of its schema.
            foreach (var schema in SessionCommon.DdlManagerInstance.Schemas)
            {
                foreach (var entity in schema.Entities)
                {
                    schemaEntity = new SimpleRuleListParent();

                    schemaEntity.RuleId = (int)entity.EntityID;
                    schemaEntity.RuleName = entity.EntityName;
                    schemaEntity.RuleLabel = entity.EntityLabel;
                    schemaEntity.ParentId = (int)schema.SchemaID;

                    lstSchemaEntity.Add(schemaEntity);
                }
            }
            return lstSchemaEntity;
        }

        #region >>> OLD METHODS <<<

        /// <summary>
        /// Gets all entities on all source schemas.
        /// This function adds the option "<..None..>" on the list.
        /// </summary>
        /// <returns>List of SimpleRuleListParent</returns>
        [Obsolete("Not required and superceded")]
        public List<SimpleRuleListParent> GetSourceEntities()
        {
            List<SimpleRuleListParent> lstTableSchema = new List<SimpleRuleListParent>();

            // The placeholder row uses RuleId 0, so callers that spot it by ID rely on 0 not being
            // a real entity ID.
            SimpleRuleListParent NoneOption = new SimpleRuleListParent();
            NoneOption.RuleId = 0;
            NoneOption.RuleName = "<..None..>";
            NoneOption.RuleLabel = "<..None..>";
            lstTableSchema.Add(NoneOption);

            foreach (var entity in SessionCommon.DdlManagerInstance.SourceSchemas)
            {
                foreach (var attr in entity.Entities)
                {
                    SimpleRuleListParent _option = new SimpleRuleListParent();
                    _option.RuleId = (int)attr.EntityID;
                    _option.RuleName = attr.EntityName.ToString();
                    // The label joins the schema label and entity label with a dot, so "Sales" and
                    // "Orders" give "Sales.Orders".
                    _option.RuleLabel = entity.SchemaLabel + "." + attr.EntityLabel.ToString();
                    lstTableSchema.Add(_option);
                }
            }


            return lstTableSchema;
        }

        /// <summary>
        /// Get all entities on a schema
        /// This function adds the option "<..None..>" on the list.
        /// </summary>
        /// <param name="Schema">String name on the schema</param>
        /// <returns>List of SimpleRuleListParent</returns>
        [Obsolete("Not required and superceded")]
        public List<SimpleRuleListParent> GetSourceEntities(string Schema)
        {
            List<SimpleRuleListParent> lstTableSchema = new List<SimpleRuleListParent>();

            SimpleRuleListParent NoneOption = new SimpleRuleListParent();
            NoneOption.RuleId = 0;
            NoneOption.RuleName = "<..None..>";
            NoneOption.RuleLabel = "<..None..>";
            lstTableSchema.Add(NoneOption);

            // A null or empty name lists the entities of all source schemas, as the parameterless
            // overload does.
            if (Schema == "" || Schema == null)
            {
                foreach (var entity in SessionCommon.DdlManagerInstance.SourceSchemas)
                {
                    foreach (var attr in entity.Entities)
                    {
                        SimpleRuleListParent _option = new SimpleRuleListParent();
                        _option.RuleId = (int)attr.EntityID;
                        _option.RuleName = attr.EntityName.ToString();
                        _option.RuleLabel = entity.SchemaLabel + "." + attr.EntityLabel.ToString();
                        lstTableSchema.Add(_option);
                    }
                }
            }
            else
            {
                // A named lookup searches all Schemas, not only the source schemas.
                var lstSchema = SessionCommon.DdlManagerInstance.Schemas[Schema];
                foreach (var a in lstSchema.Entities)
                {
                    SimpleRuleListParent _option = new SimpleRuleListParent();

                    _option.RuleId = (int)a.EntityID;
                    _option.RuleName = a.EntityName.ToString();
                    _option.RuleLabel = lstSchema.SchemaLabel + "." + a.EntityLabel.ToString();
                    lstTableSchema.Add(_option);
                }
            }
            return lstTableSchema;
        }

        /// <summary>
        /// Get all source schemas.
        /// This function adds an option "<..None..>" on the list.
        /// </summary>
        /// <returns>List of SimpleRuleListParent</returns>
        [Obsolete("Not required and superceded")]
        public List<SimpleRuleListParent> GetSourceSchemas()
        {
            List<SimpleRuleListParent> lstTableSchema = new List<SimpleRuleListParent>();

            SimpleRuleListParent NoneOption = new SimpleRuleListParent();
            NoneOption.RuleId = 0;
            NoneOption.RuleName = "<..None..>";
            NoneOption.RuleLabel = "<..None..>";
            lstTableSchema.Add(NoneOption);


            foreach (var schm in SessionCommon.DdlManagerInstance.SourceSchemas)
            {
                SimpleRuleListParent _option = new SimpleRuleListParent();

                _option.RuleId = (int)schm.ID;
                _option.RuleName = schm.Name.ToString();
                _option.RuleLabel = schm.SchemaLabel.ToString();
                lstTableSchema.Add(_option);
            }

            return lstTableSchema;
        }

        /// <summary>
        /// Get all source schemas plus the "ldm", identified as "rule".
        /// </summary>
        /// <returns>List of SimpleRuleListParent</returns>
        [Obsolete("Not required and superceded")]
        public List<SimpleRuleListParent> GetSource_LDM_Rules()
        {
            List<SimpleRuleListParent> lstTableSchema = new List<SimpleRuleListParent>();

            // This pseudo-entry always comes first with ID 0, and its name and label differ in
            // case ("LDM" and "ldm").
            SimpleRuleListParent _ldm = new SimpleRuleListParent();
            _ldm.RuleId = 0;
            _ldm.RuleName = "LDM";
            _ldm.RuleLabel = "ldm";
            lstTableSchema.Add(_ldm);

            foreach (var schm in SessionCommon.DdlManagerInstance.SourceSchemas)
            {
                SimpleRuleListParent _option = new SimpleRuleListParent();

                _option.RuleId = (int)schm.ID;
                _option.RuleName = schm.Name.ToString();
                _option.RuleLabel = schm.SchemaLabel.ToString();
                lstTableSchema.Add(_option);
            }

            // The "Rules" entry always comes last with the fixed ID 999.
            SimpleRuleListParent _rules = new SimpleRuleListParent();
            _rules.RuleId = 999;
            _rules.RuleName = "Rules";
            _rules.RuleLabel = "Rules";
            lstTableSchema.Add(_rules);

            return lstTableSchema;
        }

        /// <summary>
        /// Gets list of all source schemas from the database schema object list. Gets all of them except
        /// if their name contains an extension "_stg". Those names that contain an extension "_stg" are considered
        /// as stage schemas and do not have any source datagurus.
        /// </summary>
        /// <returns>List of SimpleRuleListParent</returns>
        [Obsolete("Not required and superceded")]
        public static List<SimpleRuleListParent> GetSourceSchemasOnly_OLD()
        {
            List<SimpleRuleListParent> lstTableSchema = new List<SimpleRuleListParent>();

            foreach (TM.Framework.DDL.Schema schm in SessionCommon.DdlManagerInstance.SourceSchemas)
            {
                // This is the same "_stg" filter as GetSourceSchemasOnly, but it returns list rows
                // instead of Schema objects.
                if (!schm.Name.Contains("_stg") == true)
                {
                    SimpleRuleListParent schemaList = new SimpleRuleListParent();

                    schemaList.RuleId       = (int)schm.ID;
                    schemaList.RuleName     = schm.Name.ToString();
                    schemaList.RuleLabel    = schm.SchemaLabel.ToString();
                    lstTableSchema.Add(schemaList);
                }
            }
            return lstTableSchema;
        }

        /// <summary>
        /// Get Source Schemas by a comma delimited string
        /// </summary>
        /// <param name="DataSources"></param>
        /// <returns>List SimpleRuleListParent</returns>
        [Obsolete("Not required and superceded")]
        public List<SimpleRuleListParent> GetSourceSchemasOnly(string DataSources)
        {
            List<SimpleRuleListParent> lstTableSchema = new List<SimpleRuleListParent>();
            // A null argument means no filter, so every source schema is returned. Split does not
            // trim, so "a, b" yields "a" and " b".
            string[] datasources = DataSources == null ? new string[0] : DataSources.Split(',');


            foreach (var schm in SessionCommon.DdlManagerInstance.SourceSchemas)
            {
                SimpleRuleListParent schemaList = new SimpleRuleListParent();
                // Only exact, case-sensitive names match. An empty argument splits to a single
                // empty name and so matches no ordinary schema.
                if (datasources.Contains(schm.Name.ToString()) || DataSources == null)
                {
                    schemaList.RuleId = (int)schm.ID;
                    schemaList.RuleName = schm.Name.ToString();
                    schemaList.RuleLabel = schm.SchemaLabel.ToString();
                    lstTableSchema.Add(schemaList);
                }
            }

            return lstTableSchema;
        }

        /// <summary>
        /// Gets all source schemas but with a "ldm" option on the top of the list.
        /// </summary>
        /// <returns>List of SimpleRuleListParent</returns>
        [Obsolete("Not required and superceded")]
        public List<SimpleRuleListParent> GetSourceSchemasLDM_OLD()
        {
            List<SimpleRuleListParent> lstTableSchema = new List<SimpleRuleListParent>();

            SimpleRuleListParent _ldm = new SimpleRuleListParent();
            _ldm.RuleId = 0;
            _ldm.RuleName = "ldm";
            _ldm.RuleLabel = "ldm";
            lstTableSchema.Add(_ldm);

            foreach (var schm in SessionCommon.DdlManagerInstance.SourceSchemas)
            {
                SimpleRuleListParent _option = new SimpleRuleListParent();

                _option.RuleId = (int)schm.ID;
                _option.RuleName = schm.Name.ToString();
                _option.RuleLabel = schm.SchemaLabel.ToString();
                lstTableSchema.Add(_option);
            }

            return lstTableSchema;
        }

        /// <summary>
        /// Gets all all source schemas with "ldm" options on the top of the list.
        /// </summary>
        /// <returns>List of SimpleRuleListParent</returns>
        [Obsolete("Not required and superceded")]
        public List<SimpleRuleListParent> GetSourceSchemasLDMHeader()
        {
            List<SimpleRuleListParent> lstTableSchema = new List<SimpleRuleListParent>();

            SimpleRuleListParent _ldm = new SimpleRuleListParent();
            _ldm.RuleId = 0;
            _ldm.RuleName = "ldm";
            _ldm.RuleLabel = "ldm";
            lstTableSchema.Add(_ldm);

            foreach (var schm in SessionCommon.DdlManagerInstance.SourceSchemas)
            {
                SimpleRuleListParent _option = new SimpleRuleListParent();

                _option.RuleId = (int)schm.ID;
                _option.RuleName = schm.Name.ToString();
                _option.RuleLabel = schm.SchemaLabel.ToString();
                lstTableSchema.Add(_option);
            }


            return lstTableSchema;
        }

        /// <summary>
        /// Gets attributes of an entity in a schema
        /// </summary>
        /// <param name="schema">string of schema</param>
        /// <param name="entity">string of entity</param>
        /// <returns>List of SimpleRuleListParent</returns>
        [Obsolete("Not required and superceded")]
        public List<SimpleRuleListParent> GetSourceColumns(string schema, string entity)
        {
            // A null argument returns null rather than an empty list, so callers must check for
            // both.
            if (schema == null || entity == null)
                return null;

            List<SimpleRuleListParent> lstTableSchema = new List<SimpleRuleListParent>();

            // An unknown schema also returns null, while an unknown entity in a known schema
            // returns an empty list.
            if (!(SessionCommon.DdlManagerInstance.Schemas.Contains(schema)))
            {
                return null;
            }

            //Lets make sure the list is not zero first.
            if (SessionCommon.DdlManagerInstance.Schemas[schema].Entities.Count > 0 &&
                SessionCommon.DdlManagerInstance.Schemas[schema].Entities.Contains(entity))
            {
                Entity att = SessionCommon.DdlManagerInstance.Schemas[schema].Entities[entity];

                if (att != null)
                {
                    foreach (var a in att.Attributes)
                    {
                        SimpleRuleListParent _option = new SimpleRuleListParent();

                        _option.RuleId = (int)a.AttributeID;
                        _option.RuleName = a.AttributeName;
                        _option.RuleLabel = a.AttributeLabel;
                        // ParentId links each attribute row back to its entity.
                        _option.ParentId = (int)att.EntityID;
                        lstTableSchema.Add(_option);
                    }
                }
            }

            return lstTableSchema;
        }

        /// <summary>
        /// Gets attributes of an entity in a schema by ID
        /// </summary>
        /// <param name="schema">string schema</param>
        /// <param name="entity">int entity id</param>
        /// <returns>List SimpleRuleListParent</returns>
        [Obsolete("Not required and superceded")]
        public List<SimpleRuleListParent> GetSourceColumnsByID(string schema, int entity)
        {
            List<SimpleRuleListParent> lstTableSchema = new List<SimpleRuleListParent>();

            // Unlike GetSourceColumns, this method does no existence checks before looking up the
            // schema and entity ID.
            Entity att = SessionCommon.DdlManagerInstance.Schemas[schema].Entities.GetByID(entity);

            foreach (var a in att.Attributes)
            {
                SimpleRuleListParent _option = new SimpleRuleListParent();

                _option.RuleId = (int)a.AttributeID;
                _option.RuleName = a.AttributeName;
                _option.RuleLabel = a.AttributeLabel;
                _option.ParentId = (int)att.EntityID;
                lstTableSchema.Add(_option);
            }

            return lstTableSchema;
        }

        #endregion
    }
}
