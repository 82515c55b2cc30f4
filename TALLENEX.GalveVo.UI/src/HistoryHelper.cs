/*
 * Static lookups that feed a history screen: each method loads schema metadata through the
 * session's DDL manager, a new DDLService or a new DDLObjectManager, and turns it into lists, tree
 * views or DataTables for the UI. The schema picker and the entity picker both put an Id -1
 * "Please select" entry first. Query support has two steps: AddMoreInfoToTheQuery rewrites a
 * SELECT text it is given so that it carries a [Source] column, and ExecuteQuery runs text against
 * the default connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.History;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.Framework.ContractModel.Distribution;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

namespace TALLENEX.GalveVo.UI
{
    public class HistoryHelper
    {
        /// <summary>
        /// Resolves the entity from its id, wraps it in a HistoryManager and returns that manager's
        /// mapping-rules history for the one row.
        /// </summary>
        public static System.Data.DataTable GetMappingHistoryRules(long entityId, long rowId)
        {
            var entity = SessionCommon.DdlManagerInstance.Get<Entity>(entityId);
            var historyManager = new HistoryManager(entity);
            return historyManager.GetMappingRulesHistory(rowId);
        }

        /// <summary>
        /// Takes the same path as the overload above, and also passes the attribute name on to
        /// GetMappingRulesHistory.
        /// </summary>
        public static System.Data.DataTable GetMappingHistoryRules(long entityId, long rowId, string attributeName)
        {
            var entity = SessionCommon.DdlManagerInstance.Get<Entity>(entityId);
            var historyManager = new HistoryManager(entity);
            return historyManager.GetMappingRulesHistory(rowId, attributeName);
        }

        /// <summary>
        /// Copies the entity's attributes into a new list, so callers can add to or remove from the
        /// result without changing the entity.Attributes collection itself.
        /// </summary>
        public static List<Attribute> GetEntityAttributes(long entityId)
        {
            var entity = SessionCommon.DdlManagerInstance.Get<Entity>(entityId);
            List<Attribute> lstAttributes = new List<Attribute>();
            foreach (Attribute att in entity.Attributes)
            {
                lstAttributes.Add(att);
            }
            return lstAttributes;
        }

        /// <summary>
        /// Only the first primary-key attribute is returned, so the rest of a composite key are
        /// ignored; an entity with no key yields an empty string rather than null.
        /// </summary>
        public static string GetEntityPrimaryKeyFieldName(long entityId)
        {
            var entity = SessionCommon.DdlManagerInstance.Get<Entity>(entityId);
            if (entity.PrimaryKeyAttributes.Count > 0)
                return entity.PrimaryKeyAttributes[0].Name;
            return string.Empty;
        }

        /// <summary>
        /// Returns null when the id matches no entity, so callers must check before binding; the
        /// tree is built by EntityTreeviewHelper with "." passed as given.
        /// </summary>
        public static List<EntityTreeView> GetAttributesTreeView(long entityId)
        {
            var entity = SessionCommon.DdlManagerInstance.Get<Entity>(entityId);
            if (entity == null) return null;
            return EntityTreeviewHelper.GetAttributesTreeview(entity.Schema, entity, ".");
        }

        /// <summary>
        /// Has the same lookup and null case as GetAttributesTreeView, but goes through the
        /// WithoutPK helper variant with true as its last argument.
        /// </summary>
        public static List<EntityTreeView> GetAttributesTreeViewWithoutPK(long entityId)
        {
            var entity = SessionCommon.DdlManagerInstance.Get<Entity>(entityId);
            if (entity == null) return null;
            return EntityTreeviewHelper.GetAttributesTreeviewWithoutPK(entity.Schema, entity, ".", true);
        }

        /// <summary>
        /// Works like GetAttributesTreeView, but for a fixed entity id instead of a parameter.
        /// </summary>
        public static List<EntityTreeView> GetAttributesTreeViewTEST()
        {
            long entityId = 1054143;
            var entity = SessionCommon.DdlManagerInstance.Get<Entity>(entityId);
            if (entity == null) return null;
            return EntityTreeviewHelper.GetAttributesTreeview(entity.Schema, entity, ".");
        }



        /// <summary>
        /// Keeps three kinds of schema: Source only (named "src"), Logical only ("ldm"), and the
        /// Physical-only schema named "adm" ("adm"). The Count checks exclude schemas that carry
        /// any further type.
        /// </summary>
        public static List<IdNameLabel> GetSchemasForHistory()
        {
            var ddlService
                = new DDLService();

            var schemasIdnameLabelIEnumerable
                = from s in ddlService.Schemas
                  let source = s.SchemaTypes.Count == 1
                      && s.SchemaTypes.Contains(SchemaTypeEnum.Source)
                  let logical = s.SchemaTypes.Count == 1
                      && s.SchemaTypes.Contains(
                          SchemaTypeEnum.Logical)
                      && s.SchemaTypes.Contains(
                          SchemaTypeEnum.Logical)
                  let physical = s.SchemaTypes.Count == 1
                      && s.SchemaTypes.Contains(
                          SchemaTypeEnum.Physical)
                      && s.SchemaName == "adm"
                  where logical
                      || source
                      || physical
                  select new IdNameLabel
                  {
                      // Name is set from the schema kind, not from the schema's own name: a
                      // Source-only schema called, say, "staging" still comes out as "src".
                      Id = s.SchemaID,
                      Name = physical ? "adm" :
                          source ? "src" : "ldm",
                      Label = s.SchemaLabel
                  };

            List<IdNameLabel> list = new List<IdNameLabel>();
            // The placeholder comes first with Id -1 and no Name, and the filtered schemas follow
            // in query order.
            list.Add(new IdNameLabel() { Id = -1, Label = "Please select" });
            list.AddRange(schemasIdnameLabelIEnumerable.ToList());
            return list;
        }

        public static List<IdNameLabel> GetEntitiesForSchema(long schemaId)
        {
            DDLObjectManager os = new DDLObjectManager();


            // The query is typed as non-generic IEnumerable, which is why the Cast<IdNameLabel>
            // below is needed before AddRange. Only entities in the given schema that have a
            // HistoryEntity are kept.
            System.Collections.IEnumerable entitiesIdNameLabel =
                from e in os.Entities
                where e.Schema.SchemaID == schemaId
                && e.HistoryEntity != null
                select new IdNameLabel
                {
                    Id = e.EntityID,
                    Name = e.EntityName,
                    Label = e.EntityLabel
                };



            List<IdNameLabel> list = new List<IdNameLabel>();
            // This is the same Id -1 placeholder as in GetSchemasForHistory.
            list.Add(new IdNameLabel() { Id = -1, Label = "Please select" });
            list.AddRange(entitiesIdNameLabel.Cast<IdNameLabel>().ToList());
            return list.ToList();
        }

        public static System.Data.DataTable ExecuteQuery(string query)
        {
            // The data access object is disposed when the using block exits, which happens after
            // ExecuteQuery has returned its DataTable.
            using (var sda = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            {
                return sda.ExecuteQuery(query);
            }
        }

        /// <summary>
        /// Rewrites the select list so each row carries a [Source] column placed just before the
        /// key column. It looks for the exact text "[label].[key] [key] ,"; for example, label
        /// customer and key customer_id give "[customer].[customer_id] [customer_id] ,". If that
        /// text is absent, the first two cases return the query unchanged. The entity must have at
        /// least one primary-key attribute, because index 0 is read.
        /// </summary>
        public static string AddMoreInfoToTheQuery(string query, Entity entity, DDLService ddlService)
        {
            var formatted = string.Format("[{0}].[{1}] [{1}] ,",
                entity.EntityLabel, entity.PrimaryKeyAttributes[0].AttributeName);

            // The adm case is checked first, so an adm entity gets the constant 'Not Applicable'
            // and never receives the mapping joins below, even if its schema also lists the
            // Logical type.
            if (entity.Schema.ID == ddlService.Schemas["adm"].ID)
            {
                return query.Replace(
                    formatted,
                    string.Format("{0} [Source],\r\n{1}\r\n", "'Not Applicable'", formatted));
            }


            // For a Logical schema the source is the schema itself: its label, or its name when
            // the label is empty, written as a SQL string literal.
            if (entity.Schema.SchemaTypes
                .FirstOrDefault(s => s.SchemaTypeID == SchemaTypeEnum.Logical) != null)
            {
                var sourceName = string.IsNullOrEmpty(entity.Schema.SchemaLabel) ? entity.Schema.SchemaName : entity.Schema.SchemaLabel;
                return query.Replace(
                        formatted,
                        string.Format("'{0}' [Source],\r\n{1}\r\n",
                        sourceName == null ? null : sourceName.Replace("'", "''")
                        , formatted));
            }

            // Otherwise the source differs per row, so it is taken from the joined _schema row,
            // preferring schema_label over schema_name.
            query = query.Replace(
                formatted,
                string.Format("{0} [Source],\r\n{1}\r\n",
                "COALESCE(s.[schema_label],s.schema_name)"
                , formatted));

            // The appended text starts with JOIN and ends with a WHERE, so the incoming query must
            // end right after its FROM clause and have no WHERE of its own. Each row is linked
            // through master_ac_id to mapping_link's destination_row_id, then to the source entity
            // and its schema, and only links whose destination is this entity are kept.
            query +=
              string.Format(
               "  JOIN [adm].[mapping_link] m ON [{0}].[master_ac_id] = m.destination_row_id\r\n" +
               "\t                JOIN [mdm]._entity e ON m.source_entity_id = e.entity_id\r\n" +
               "\t                JOIN [mdm]._schema s ON e.schema_id=s.schema_id\r\n" +
               "                    WHERE m.destination_entity_id= {1}", entity.EntityLabel, entity.ID);

            return query;
        }


    }
}
