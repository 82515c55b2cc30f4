/*
 * Searches and translates metadata labels and names held by DDLService schemas. Each name has
 * dot-separated parts of schema, a middle part, entity and attribute. The search path starts with
 * a caller's tick list, which AnalizeList sorts by part count into schema, entity and attribute
 * filters. SearchLabelsInSchemas then gathers matching "schema.entity.attribute" labels from the
 * logical data model or the source schemas. The remaining methods split dotted strings and look up
 * schemas, entities and attributes to convert between display labels and internal names. No state
 * is shared between calls, since each use of _ddlService builds a new service.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.TM.Framework.Metadata.Repository;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

namespace TALLENEX.GalveVo.Framework.Metadata.Service
{
    public class SchemaHelper

    {
        /// <summary>
        /// Each read constructs a new DDLService, so every method here works against a fresh
        /// instance; overloads taking a DDLService let a caller reuse one instance instead.
        /// </summary>
        private static DDLService _ddlService
        {
            get { return new DDLService();}
        }

        private static DDLObjectManager _ddlObjectManager
        {
            get { return new DDLObjectManager();}
        }
        #region private methods

        /// <summary>
        /// Filters derived from the tick list; SearchAllSchemas means an empty list, and
        /// SearchAttributesOnly means every entry is a full three-part attribute label.
        /// </summary>
        struct AnalizedList
        {
            public bool HaveSchemas;
            public List<string> SchemaLabels;
            public bool HaveEntities;
            public List<string> EntityLabels;
            public bool HaveAttributes;
            public List<string> AttributeLabels;
            public bool SearchAllSchemas;
            public bool SearchAttributesOnly;

        }
        /// <summary>
        /// Classifies each dotted entry by part count. For example, ["Sales", "Sales.Orders",
        /// "Hr.Staff.Name"] gives SchemaLabels ["Sales"], EntityLabels ["Orders"], AttributeLabels
        /// ["Hr.Staff.Name"], HaveSchemas true, SearchAllSchemas false and SearchAttributesOnly
        /// false, because 3 entries differ from 1 attribute.
        /// </summary>
        private static AnalizedList AnalizeList(List<string> tickList)
        {
            AnalizedList analizedList = new AnalizedList();
            // A null list is treated as empty, so it yields SearchAllSchemas and no filters.
            if (tickList == null)
            {
                tickList=new List<string>();
            }
            // One-part and two-part entries both contribute their first segment, so "Sales.Orders"
            // also selects schema Sales; three-part entries add no schema label.
            analizedList.SchemaLabels = tickList
                .Where(schema => schema.Split('.').Count() < 3)
                .Select(schema => schema.Split('.')[0])
                .Distinct().ToList();
            analizedList.HaveSchemas =
                tickList.Where(name => name.Split('.').Count() == 1).Count() >
                0;

            // Only the entity segment is kept and its schema is dropped, so an entity label
            // filters entities in every searched schema.
            analizedList.EntityLabels = tickList.Where(entity => entity.Split('.')
                .Count() == 2).Select(entity => entity.Split('.')[1]).ToList();
            analizedList.HaveEntities = analizedList.EntityLabels.Count() > 0;

            analizedList.AttributeLabels = tickList.Where(attribute => attribute.Split('.')
                .Count() == 3).ToList();
            analizedList.HaveAttributes = analizedList.AttributeLabels.Count() > 0;
            // SearchAttributesOnly requires a non-empty list whose entries are all three-part
            // labels; the schema walk is then skipped.
            analizedList.SearchAllSchemas = tickList.Count == 0;
            analizedList.SearchAttributesOnly = !analizedList.SearchAllSchemas &&
                                                tickList.Count ==  analizedList.AttributeLabels.Count;
            return analizedList;
        }

        /// <summary>
        /// Searches only the logical data model schema; the schema labels in the tick list are not
        /// used to pick schemas here.
        /// </summary>
        internal static List<string> SearchLabelsInLDM(
            List<string> tickList, string searchString, bool exactMatch, bool includePrimaryKeys)
        {
            List<string> labelsFound;
            AnalizedList analizedList = AnalizeList(tickList);

            var schemaList = new List<Schema> {_ddlService.LDM};
            labelsFound = SearchLabelsInSchemas(
                analizedList, schemaList, searchString, exactMatch, includePrimaryKeys);
            return labelsFound;
        }

        /// <summary>
        /// Source schemas are narrowed by the tick list's schema labels unless the list is empty;
        /// primary keys are always included in the search.
        /// </summary>
        internal static List<string> SearchLabelsInSources(
            List<string> tickList, string searchString, bool exactMatch)
        {
            List<string> labelsFound;

            AnalizedList analizedList = AnalizeList(tickList);
            // ContainsAny is called with true as its final argument here, independent of the
            // caller's exactMatch.
            List<Schema> schemaList = analizedList.SearchAllSchemas
                ? _ddlService.SourceSchemas.ToList()
                : _ddlService.SourceSchemas.Where(source =>
                    source.SchemaLabel.ContainsAny(analizedList.SchemaLabels, true)).ToList();
            labelsFound = SearchLabelsInSchemas(
                analizedList, schemaList, searchString, exactMatch, false);

            return labelsFound;
        }

        /// <summary>
        /// Merges per-schema results with directly supplied attribute labels, then removes
        /// duplicates and sorts with the default string ordering.
        /// </summary>
        private static List<string> SearchLabelsInSchemas(
            AnalizedList analizedList, List<Schema> schemaList, string searchString, bool exactMatch,
            bool includePrimaryKeys)
        {
            List<string> labelsFound = new List<string>();
            // Walking schemas is skipped only when the tick list consists solely of full attribute
            // labels, since those are checked directly below.
            if (!analizedList.SearchAttributesOnly)
            {
                foreach (var schema in schemaList)
                {
                    List<string> labelsFoundInSchema = 
                        SearchLabelsInSchema(schema, analizedList, searchString, exactMatch, includePrimaryKeys);
                    labelsFound.AddRange(labelsFoundInSchema);
                }    
            }
            // Three-part tick entries are matched against searchString as they are and are not
            // looked up in any schema.
            if (analizedList.HaveAttributes)
            {
                labelsFound.AddRange(SearchLabelsInAttributes(analizedList.AttributeLabels, searchString, exactMatch));    
            }
            
            labelsFound = labelsFound.Distinct().ToList();
            labelsFound.Sort();
            return labelsFound;
        }
        /// <summary>
        /// Returns "SchemaLabel.EntityLabel.AttributeLabel" for each attribute whose label matches
        /// searchString in the chosen entities.
        /// </summary>
        private static List<string> SearchLabelsInSchema(
            Schema schema, AnalizedList analizedList, string searchString,
            bool exactMatch, bool includePrimaryKeys)
        {
            List<Entity> entityList;
            var labelsFound = new List<string>();
            List<string > labelsFoundInSchema;
            // Without entity labels every entity of the schema is searched; otherwise entities are
            // filtered by ContainsAny using the caller's exactMatch.
            if (!analizedList.HaveEntities)
            {
                entityList = schema.Entities.Select(entity=>entity).ToList();    
            }
            else
            {
                entityList = schema.Entities.Where(entity => 
                    entity.EntityLabel.ContainsAny(analizedList.EntityLabels, exactMatch)).ToList();    
            }
            foreach (var entity in entityList)
            {
                // Primary-key attributes pass the filter only when includePrimaryKeys is set.
                labelsFoundInSchema = entity.Attributes
                    .Where(attribute=>attribute.AttributeLabel.ContainsIgnoreCase(searchString, exactMatch) && 
                        (includePrimaryKeys || attribute.IsPrimary.Equals(false)))
                    .Select(
                        attribute => string.Format("{0}.{1}.{2}", schema.SchemaLabel, entity.EntityLabel, attribute.AttributeLabel)
                ).ToList();
                labelsFound.AddRange(labelsFoundInSchema);
            }
            return labelsFound;
        }

        /// <summary>
        /// Keeps each given full label that matches searchString through ContainsIgnoreCase, in
        /// input order.
        /// </summary>
        private static List<string> SearchLabelsInAttributes(
            IEnumerable<string> attributeLabels, string searchString, bool exactMatch)
        {
            var selectedAttributeLabels = new List<string>();
            foreach (string attributeLabel in attributeLabels)
            {
                if (attributeLabel.ContainsIgnoreCase(searchString, exactMatch))
                {
                    selectedAttributeLabels.Add(attributeLabel);
                }
            }
            return selectedAttributeLabels;
        }

        struct EntityAndAttribute
        {
            public List<string> EntityLabels;
            public string AttributeLabel;
        }
        /// <summary>
        /// Turns "S.E.A" into EntityLabels ["S.E"] and AttributeLabel "A", so the entity part
        /// becomes a two-part tick entry for the searches. Two-part or four-plus-part input gives
        /// an empty entity list with no attribute label, and one-part input leaves both fields at
        /// their defaults.
        /// </summary>
        private static EntityAndAttribute SplitEntityAndAttributeLabel(string label)
        {

            EntityAndAttribute entityAndAttribute = new EntityAndAttribute();
            var parts = label.Split('.');
            if (parts.Count() == 1 || parts.Count() == 3)
            {
                if (parts.Count() == 3)
                {
                    entityAndAttribute.EntityLabels = new List<string> { parts[0] + "." + parts[1] };
                    entityAndAttribute.AttributeLabel = parts[2];
                }
            }
            else
            {
                entityAndAttribute.EntityLabels = new List<string>();
            }
            return  entityAndAttribute;
        }
        /// <summary>
        /// For "S.E.A" this searches the LDM with tick list ["S.E"] (schema S, entity E) for exact
        /// attribute label A, excluding primary keys; valid means exactly one label is found.
        /// </summary>
        internal static bool IsValidLDMAttributeThreePartsLabel(string threePartsLabel)
        {
            var entityAndAttribute = SplitEntityAndAttributeLabel(threePartsLabel);
            return SearchLabelsInLDM(entityAndAttribute.EntityLabels, entityAndAttribute.AttributeLabel, true, false).Count == 1;
        }

        /// <summary>
        /// Same check against source schemas, which are narrowed to those matching schema S;
        /// primary keys are included here.
        /// </summary>
        internal static bool IsValidSourceAttributeThreePartsLabel(string threePartsLabel)
        {
            var entityAndAttribute = SplitEntityAndAttributeLabel(threePartsLabel);
            return SearchLabelsInSources(entityAndAttribute.EntityLabels, entityAndAttribute.AttributeLabel, true).Count == 1;
        }
        /// <summary>
        /// Exact, case-sensitive string equality is used; the first match or null is returned.
        /// </summary>
        public static Schema GetSchemaFromLabel(string schemaLabel)
        {
            return _ddlService.Schemas.Where(schema => schema.SchemaLabel == schemaLabel).FirstOrDefault();
        }

        private static Schema GetSchemaFromName(string schemaName)
        {
            return _ddlService.Schemas.Where(schema => schema.Name == schemaName).FirstOrDefault();
        }
        /// <summary>
        /// Same lookup as the overload above, but against a caller-supplied service instance.
        /// </summary>
        private static Schema GetSchemaFromName(string schemaName , DDLService ddlService)
        {
            return ddlService.Schemas.Where(schema => schema.Name == schemaName).FirstOrDefault();
        }
        

        /// <summary>
        /// Entity lookup by display label within one schema; returns null when nothing matches.
        /// </summary>
        public static Entity GetEntityFromLabel(string entityLabel, Schema schema)
        {
            return schema.Entities.Where(entity => entity.EntityLabel == entityLabel).FirstOrDefault();
        }
        private static Entity GetEntityFromName(string entityName, Schema schema)
        {
            return schema.Entities.Where(entity => entity.Name == entityName).FirstOrDefault();
        }
        #endregion

        #region public methods used from the service interface
        /// <summary>
        /// Input is split into schema label, middle part and entity label; the middle part is
        /// ignored and the fixed word "source" is put in its place. Returns null when the schema or
        /// entity is not found.
        /// </summary>
        internal static string GetEntityThreePartsNameFromThreePartsLabel(string entityThreePartsLabel)
        {
            string entityThreePartsName = null;
            var parts = entityThreePartsLabel.Split('.');
            if (parts.Length != 3)
            {
                throw new ArgumentException("The entity label is not valid, it should have two parts concatenated by a '.'");
            }
            Schema schema = GetSchemaFromLabel(parts[0]);
            if (schema != null)
            {
                Entity entity = GetEntityFromLabel(parts[2], schema);
                if (entity != null)
                {
                    // For example, schema label Sales with Name SLS and entity label Orders with
                    // Name ORD give "SLS.source.ORD".
                    entityThreePartsName = string.Format("{0}.{1}.{2}", schema.Name, "source", entity.Name);        
                }
            }
            return entityThreePartsName;
        }

        /// <summary>
        /// Maps "schemaName.x.entityName" to "SchemaLabel.EntityLabel", dropping the middle part;
        /// returns null when the schema or entity lookup fails.
        /// </summary>
        internal static string GetEntityTwoPartsLabelFromThreePartsName(string entityThreePartsName)
        {
            string entityTwoPartsName = null;
            var parts = entityThreePartsName.Split('.');
            if (parts.Length != 3)
            {
                throw new ArgumentException("The entity name is not valid, it should have two parts concatenated by a '.'");
            }
            Schema schema = GetSchemaFromName(parts[0]);
            if (schema != null)
            {
                Entity entity = GetEntityFromName(parts[2], schema);
                if (entity != null)
                {
                    entityTwoPartsName = string.Format("{0}.{1}", schema.SchemaLabel, entity.EntityLabel);
                }
            }
            return entityTwoPartsName;
        }

        /// <summary>
        /// Same conversion as above, but looks the schema up in the supplied service.
        /// </summary>
        internal static string GetEntityTwoPartsLabelFromThreePartsName(string entityThreePartsName, DDLService ddlService)
        {
            string entityTwoPartsName = null;
            var parts = entityThreePartsName.Split('.');
            if (parts.Length != 3)
            {
                throw new ArgumentException("The entity name is not valid, it should have two parts concatenated by a '.'");
            }
            Schema schema = GetSchemaFromName(parts[0], ddlService);
            if (schema != null)
            {
                Entity entity = GetEntityFromName(parts[2], schema);
                if (entity != null)
                {
                    entityTwoPartsName = string.Format("{0}.{1}", schema.SchemaLabel, entity.EntityLabel);
                }
            }
            return entityTwoPartsName;
        }

        /// <summary>
        /// Returns the fourth segment, e.g. "a.b.c.d" gives "d"; any other part count throws.
        /// </summary>
        internal static string GetAttributeNameFromFourPartsName(string attributeFourPartsName)
        {
            string attributeName;
            var parts = attributeFourPartsName.Split('.');
            if (parts.Length == 4)
            {
                attributeName = parts[3];
            }
            else
            {
                throw new ArgumentException(string.Format("{0} is not a valid attribute name", attributeFourPartsName));
            }
            return attributeName;
        }

        /// <summary>
        /// Converts labels to names part by part, copying the middle segment verbatim; returns null
        /// if the schema, entity or attribute is not found.
        /// </summary>
        internal static string GetAttributeFourPartsNameFromFourPartsLabel(string attributeFourPartsLabel)
        {
            string attributeFourPartsName = null;
            var parts = attributeFourPartsLabel.Split('.');
            if (parts.Length != 4)
            {
                throw new ArgumentException("The attribute label is not valid, it should have three parts concatenated by a '.'");
            }
            Schema schema = GetSchemaFromLabel(parts[0]);
            if (schema != null)
            {
                Entity entity = GetEntityFromLabel(parts[2], schema);
                if (entity != null)
                {
                    string attributeLabel = parts[3];
                    Attribute attribute = entity.Attributes.Where(att => att.AttributeLabel == attributeLabel).FirstOrDefault();
                    if (attribute != null)
                    {
                        attributeFourPartsName = string.Format("{0}.{1}.{2}.{3}", schema.Name, parts[1], entity.Name,
                                                               attribute.Name);
                    }
                }
            }

            return attributeFourPartsName;
        }

        /// <summary>
        /// Looks the attribute up by internal name through the schema and entity indexers of a new
        /// service. An attribute missing from the entity gives false rather than an exception.
        /// </summary>
        internal static bool AttributeIsDate(string attributeFourPartsName)
        {
            bool returnValue;
            var schemaName = GetSchemaNameFromAttributeFourPartsName(attributeFourPartsName);
            var entityName = GetEntityNameFromAttributeFourPartsName(attributeFourPartsName);
            var attributeName = GetAttributeNameFromFourPartsName(attributeFourPartsName);
            var attributes = _ddlService.Schemas[schemaName].Entities[entityName].Attributes;
            Attribute attribute = attributes.Where(att => att.Name == attributeName).FirstOrDefault();
            if (attribute != null)
            {
                // Only Date counts as a date type.
                returnValue = attribute.DataType.DataTypeID == DataTypeEnum.Date;
            }
            else
            {
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the third segment, so input needs at least three parts or the index throws.
        /// </summary>
        private static string GetEntityNameFromAttributeFourPartsName(string attributeFourPartsName)
        {
            var names = attributeFourPartsName.Split('.');
            return names[2];
        }

        /// <summary>
        /// Returns the first segment of the dotted name.
        /// </summary>
        private static string GetSchemaNameFromAttributeFourPartsName(string attributeFourPartsName)
        {
            var names = attributeFourPartsName.Split('.');
            if (names.Length <=0)
            {
                throw new ArgumentException(string.Format("{0} is not a valid attribute name", attributeFourPartsName));
            }
            return names[0];
        }

        /// <summary>
        /// Converts internal names back to labels. returnFourParts keeps the middle segment
        /// verbatim, and false gives the three-part "schema.entity.attribute" form used by the
        /// searches.
        /// </summary>
        internal static string GetAttributeFullLabelFromFourPartsName(string attributeFourPartsName, bool returnFourParts)
        {
            string attributeFullLabel = null;
            var parts = attributeFourPartsName.Split('.');
            if (parts.Length != 4)
            {
                throw new ArgumentException("The attribute name is not valid, it should have four parts concatenated by a '.'");
            }
            Schema schema = GetSchemaFromName(parts[0]);
            if (schema != null)
            {
                Entity entity = GetEntityFromName(parts[2], schema);
                if (entity != null)
                {
                    string attributeName = parts[3];
                    Attribute attribute = entity.Attributes.Where(att => att.Name == attributeName).FirstOrDefault();
                    // An unknown attribute returns null at once; an unknown schema or entity also
                    // ends in null through the default value.
                    if (attribute == null)
                    {
                        return null;
                    }
                    if (returnFourParts)
                    {
                        attributeFullLabel = string.Format("{0}.{1}.{2}.{3}", schema.SchemaLabel, parts[1], entity.EntityLabel, attribute.AttributeLabel);
                    }
                    else
                    {
                        attributeFullLabel = string.Format("{0}.{1}.{2}", schema.SchemaLabel, entity.EntityLabel, attribute.AttributeLabel);
                    }
                }
            }

            return attributeFullLabel;
        }
        /// <summary>
        /// Same conversion as the overload above, but resolves the schema through the supplied
        /// service so callers can reuse one instance.
        /// </summary>
        internal static string GetAttributeFullLabelFromFourPartsName(string attributeFourPartsName, DDLService ddlService, bool returnFourParts)
        {
            string attributeFullLabel = null;
            var parts = attributeFourPartsName.Split('.');
            if (parts.Length != 4)
            {
                throw new ArgumentException("The attribute name is not valid, it should have four parts concatenated by a '.'");
            }
            Schema schema = GetSchemaFromName(parts[0], ddlService);
            if (schema != null)
            {
                Entity entity = GetEntityFromName(parts[2], schema);
                if (entity != null)
                {
                    string attributeName = parts[3];
                    Attribute attribute = entity.Attributes.Where(attribute1 => attribute1.Name == attributeName).FirstOrDefault();
                    if (attribute == null)
                    {
                        return null;
                    }
                    if (returnFourParts)
                    {
                        attributeFullLabel = string.Format("{0}.{1}.{2}.{3}", schema.SchemaLabel, parts[1], entity.EntityLabel, attribute.AttributeLabel);
                    }
                    else
                    {
                        attributeFullLabel = string.Format("{0}.{1}.{2}", schema.SchemaLabel, entity.EntityLabel, attribute.AttributeLabel);
                    }
                }
            }

            return attributeFullLabel;
        }
        #endregion

    }
}
