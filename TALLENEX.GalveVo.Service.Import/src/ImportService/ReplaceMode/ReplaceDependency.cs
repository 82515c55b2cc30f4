using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.History;

namespace TALLENEX.GalveVo.Service.Import.ImportService.ReplaceMode
{
    /// <summary>
    /// Base of the replace-flow steps. A replace first lists the source rows to remove in the base
    /// table dbo.replace_tmp (column ac_id, see ImportReplaceService.CreateBaseTMPDeleteTable); each
    /// step then removes, in ActivityOrder, what depends on those rows: the source rows (1), the
    /// logical rows mapped from them (2), their mapping links (3) and their mapping exceptions (4).
    /// The logical rows go before the links, since they are found through them.
    /// </summary>
    public abstract class ReplaceDependency
    {
        protected static readonly string _tmpBaseTableName = "replace_tmp";

        /// <summary>
        /// The steps of the flow, in ActivityOrder; GenericReplaceFlowCollection builds the flow
        /// from this list.
        /// </summary>
        internal static readonly Type[] FlowSteps =
        {
            typeof(SourceReplaceMode),
            typeof(LDMReplaceDependency),
            typeof(MappingLinkReplaceDependency),
            typeof(MappingExceptionReplaceDependency)
        };

        /// <summary>
        /// The step kinds, numbered as their ActivityOrder. Source and LDM are also the deleteFrom
        /// codes of HistoryManager.SaveHistoryDelete.
        /// </summary>
        public enum ReplaceModeType
        {
            Source = 1,
            LDM = 2,
            MappingLink = 3,
            MappingException = 4
        }

        private const string DestinationEntitiesSql = @"SELECT m.destination_entity_id FROM dbo.replace_tmp t
                               INNER JOIN adm.mapping_link m on m.source_row_id = t.ac_id
                               GROUP BY m.destination_entity_id";

        /// <summary>
        /// 1-based position of the step in the replace flow, which is also its ReplaceModeType.
        /// </summary>
        public int ActivityOrder { get; set; }

        /// <summary>
        /// Values handed to the step's Commit; the delete statements need none, because the ac_id
        /// values in the base table are unique across entities.
        /// </summary>
        public object[] Params { get; set; }

        /// <summary>
        /// Copies the rows about to be deleted into the history of each entity that has one, under
        /// one new history log record per entity. With no entity ids the entities are those the
        /// base table rows were mapped to.
        /// </summary>
        protected void HistoryDeleteReplaceMode(SqlConnection conn, List<long> entityIds, int replaceModeType)
        {
            foreach (Entity entity in GetEntities(conn, entityIds).Where(e => e.HistoryEntity != null))
            {
                long logId = HistoryManager.CreateHistoryLogRecord(entity.HistoryEntity.Schema, DateTime.Now, Environment.UserName);
                new HistoryManager(entity).SaveHistoryDelete(logId, _tmpBaseTableName, conn, replaceModeType);
            }
        }

        /// <summary>
        /// Runs this step's delete for the rows in the base table and returns the SQL it ran (empty
        /// when there was nothing to run). Source and LDM steps delete the rows of the given
        /// entities; with no entity ids the LDM step takes the entities the rows were mapped to.
        /// The statements need no parms (see Params).
        /// </summary>
        protected string Commit(object[] parms, List<long> entityIds, SqlConnection conn)
        {
            string sqlScript = string.Empty;
            List<string> names = new List<string>();
            List<object> values = new List<object>();
            switch ((ReplaceModeType)ActivityOrder)
            {
                case ReplaceModeType.Source:
                    foreach (Entity entity in GetEntities(conn, entityIds))
                    {
                        sqlScript += DeleteEntityRowsSql(entity, string.Format("SELECT t.ac_id FROM dbo.{0} t", _tmpBaseTableName));
                    }
                    break;
                case ReplaceModeType.LDM:
                    foreach (Entity entity in GetEntities(conn, entityIds))
                    {
                        string name = "@entity" + names.Count;
                        sqlScript += DeleteEntityRowsSql(entity, string.Format(@"SELECT m.destination_row_id FROM adm.mapping_link m
                               INNER JOIN dbo.{0} t ON m.source_row_id = t.ac_id
                               WHERE m.destination_entity_id = {1}", _tmpBaseTableName, name));
                        names.Add(name);
                        values.Add(entity.EntityID);
                    }
                    break;
                case ReplaceModeType.MappingLink:
                    sqlScript = string.Format("DELETE m FROM adm.mapping_link m INNER JOIN dbo.{0} t ON m.source_row_id = t.ac_id;", _tmpBaseTableName);
                    break;
                case ReplaceModeType.MappingException:
                    // Work items go first, as they are found through the exception entries.
                    sqlScript = string.Format(@"DELETE FROM adm.workitem WHERE activity_id = @activityId AND object_id IN
                               (SELECT e.exception_entry_id FROM adm.exception_entry e INNER JOIN dbo.{0} t ON e.source_row_id = t.ac_id WHERE e.activity_id = @activityId);
                               DELETE e FROM adm.exception_entry e INNER JOIN dbo.{0} t ON e.source_row_id = t.ac_id WHERE e.activity_id = @activityId;", _tmpBaseTableName);
                    names.Add("@activityId");
                    values.Add((int)ActivityType.Mapping);
                    break;
            }

            if (sqlScript.Length > 0)
            {
                DataAccessGenericHelper.GenericModify(sqlScript, names.ToArray(), values.ToArray(), DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, conn);
            }
            return sqlScript;
        }

        /// <summary>
        /// Drops the base table, so a failed replace leaves no list of rows behind.
        /// </summary>
        protected void BaseTableDelete()
        {
            ImportReplaceService.CreateBaseTMPDeleteTable(false, null);
        }

        private static string DeleteEntityRowsSql(Entity entity, string keysSql)
        {
            return string.Format("DELETE e FROM {0} e WHERE e.[{1}] IN ({2});{3}",
                entity.FullyQualifiedDatabaseObjectName, entity.PrimaryKeyAttributes[0].Name, keysSql, Environment.NewLine);
        }

        private static List<Entity> GetEntities(SqlConnection conn, List<long> entityIds)
        {
            if (entityIds == null)
            {
                entityIds = new List<long>();
                foreach (DataRow row in DataAccessGenericHelper.GenericModify(DestinationEntitiesSql, conn).Rows)
                {
                    entityIds.Add(Convert.ToInt64(row[0]));
                }
            }
            DDLObjectManager ddl = new DDLObjectManager(DDLService.GetDefaultConnectionString());
            return entityIds.Select(id => ddl.Get<Entity>(id)).ToList();
        }
    }
}
