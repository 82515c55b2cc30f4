/*
 * Reads a single column value for one source row from earlier views of a composition. It first
 * resolves a rule version to its master rule in adm.rules, then picks a view from
 * adm.composition_view by the active flag and the newest create_date. The value is then read
 * either through the stored procedure cdm.get_composition_view_row or through a query built from
 * entity metadata. The SqlConnection passed in, directly or through dal, must already be open;
 * only GetPreviousCompositionViewIdByRuleId opens it. An in-memory lookup over preloaded rows is
 * also provided.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.QueryBuilder;
using TALLENEX.TM.Framework.Metadata.Manager;
using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.TM.Utilities.QueryBuilder.Expression;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

namespace TALLENEX.GalveVo.Framework.Composition
{
    public class CompositionCore
    {
        /// <summary>
        /// Combined with the "_hdm" suffix in GetValue to form the history schema name passed to
        /// the stored procedure.
        /// </summary>
        private const string CompositionSchemaName = "cdm";

        /// <summary>
        /// Finds the master rule for the rule version, then a view of that composition, and reads
        /// one column of the source row from it through GetValue. Returns null when the view found
        /// equals currentViewId. For example, currentViewId 0 with no matching view gives a lookup
        /// result of 0, which matches, so nothing is read.
        /// </summary>
        public string GetPreviousCompositionValue(long compositionVersionId, string compositionName, long currentViewId, string columnName, long sourceRowId, Entity compositionHistoryEntity, SimpleDataAccess dal)
        {
            var masterRuleId = GetMasterCompositionId(compositionVersionId, dal.Connection);
            // A zero or negative current view makes the lookup search for the active view; a
            // positive one makes it search for the newest inactive view.
            long? compositionPreviousViewId = GetPreviousCompositionViewId((int) masterRuleId, currentViewId <= 0, dal.Connection);

            if (!(compositionPreviousViewId != currentViewId &&
                  compositionPreviousViewId != null))
            {
                return null;
            }
            return GetValue(compositionName, compositionPreviousViewId.Value, columnName, sourceRowId,
                     compositionHistoryEntity, dal);
        }

        /// <summary>
        /// get master rule id from rules table, using rule id.
        /// </summary>
        private long GetMasterCompositionId(long compositionVersionId, SqlConnection connection)
        {
            // TOP 1 keeps the result to one row per rule_id. The caller narrows the result to int
            // before using it as a composition id.
            var sqlQuery = "SELECT TOP 1 master_rule_id FROM adm.rules WHERE rule_id=@ruleId";

            using (var command = new SqlCommand(sqlQuery, connection))
            {
                command.Parameters.Add("@ruleId", SqlDbType.Int).Value = compositionVersionId;
                object Id = command.ExecuteScalar();
                // ExecuteScalar yields null when no rule row exists, so 0 is returned and callers
                // then search the views of composition 0.
                return Id != null ? Convert.ToInt64(Id) : 0;
            }
        }

        /// <summary>
        /// Returns the previous composition view ID for the indicated composition (maximum create_date).
        /// Not including the current view ID
        /// </summary>        
        public static long GetPreviousCompositionViewId(int masterRuleId, bool active, SqlConnection connection)
        {
            // The subquery only yields masterRuleId when that composition has an active view, so a
            // composition without an active view returns no row even if it has inactive views.
            // Among matching rows, the newest create_date wins.
            const string queryText = @"SELECT TOP 1 composition_view_id 
                                FROM adm.composition_view
                                WHERE active=@active
                                AND composition_id in 
                                (SELECT composition_id FROM adm.composition_view WHERE composition_id=@compositionId and active=1)
                                ORDER BY create_date DESC";

            using (var command = new SqlCommand(queryText, connection))
            {
                command.Parameters.Add("@compositionId", SqlDbType.Int).Value = masterRuleId;
                command.Parameters.Add("@active", SqlDbType.Bit).Value = active;

                object id = command.ExecuteScalar();
                // A result of 0 means no view was found. The connection is not opened here, so it
                // must already be open.
                return id == null ? 0 : Convert.ToInt64(id);
            }
        }

        /// <summary>
        /// Returns the previous composition view ID for the indicated composition by rule id (maximum create_date)
        /// Including the current view ID
        /// </summary>
        public static long GetPreviousCompositionViewIdByRuleId(int ruleId, SqlConnection connection)
        {
            // Resolves the composition through the rule's master_rule_id, but only for enabled
            // rules whose sub_process is 'Composition' and whose composition has an active view.
            // The newest inactive view is returned.
            const string queryText = @"SELECT TOP 1 composition_view_id 
                                FROM adm.composition_view
                                WHERE active=0
                                AND composition_id in 
                                (SELECT composition_id FROM adm.composition_view cv
		                            INNER JOIN adm.rules r ON cv.composition_id = r.master_rule_id
		                            WHERE cv.active = 1 AND r.rule_id = @ruleId AND r.enabled = 1 AND r.sub_process = 'Composition')
                                ORDER BY create_date DESC";

            using (var command = new SqlCommand(queryText, connection))
            {
                // Opens the connection when needed and leaves it open for the caller to close.
                if(connection.State != ConnectionState.Open)
                    connection.Open();
                command.Parameters.Add("@ruleId", SqlDbType.Int).Value = ruleId;
                object id = command.ExecuteScalar();
                return id == null ? 0 : Convert.ToInt64(id);
            }
        }


        /// <summary>
        /// returns the active view id for the indicated composition
        /// </summary>        
        public static long GetLatestCompositionViewId(long compositionId, SqlConnection connection)
        {
            // ExecuteScalar returns the first column of the first row returned; no ordering is
            // applied.
            const string queryText = @"select composition_view_id as latest_view_id
                from adm.composition_view
                where composition_id = @composition_id
                and active = 1";

            using (var command = new SqlCommand(queryText, connection))
            {
                // AddWithValue infers the parameter type from the long argument, which maps to
                // BigInt.
                command.Parameters.AddWithValue("@composition_id", compositionId);
                object resultObj = command.ExecuteScalar();
                // The unboxing cast requires the column to come back as a 64-bit integer. A
                // missing row or a NULL value gives 0.
                return resultObj == null || resultObj == DBNull.Value ? 0 : (long)resultObj;
            }
        }

        /// <summary>
        /// Reads the value through a query generated from entity metadata rather than through the
        /// stored procedure. The name or label is mapped to the history-entity attribute, and the
        /// first row matching both the view id and the source row id is selected.
        /// </summary>
        public string GetValueByRowId(Entity compositionEntity, long compositionViewId, long sourceRowId, string attributeName, SimpleDataAccess dal)
        {
            var returnedValue = string.Empty;
            var valueAttribute = DetermineValueAttribute(attributeName, compositionEntity);

            // The filters are built on the history entity that owns the value attribute, which is
            // where the view id and source row id columns are looked up.
            var compositionHistoryEntity = valueAttribute.AttributeGroup.Entity;
            var selectQuery = new SelectQueryExpression(new List<Attribute> { valueAttribute }, "value");
            var sourceRowIdFilter =
                        new MatchCriteria(
                            compositionHistoryEntity.Attributes[CompositionDataModelManager.CompositionSourceRowIdField].
                                ToQueryAttribute(selectQuery.FocusEntity),
                            ComparisonOperatorType.Equals,
                            sourceRowId);
            var viewIdFilter =
                new MatchCriteria(
                    compositionHistoryEntity.Attributes[CompositionDataModelManager.CompositionViewIdRowField].
                        ToQueryAttribute(selectQuery.FocusEntity),
                    ComparisonOperatorType.Equals,
                    compositionViewId);
            selectQuery.AddCriteria(viewIdFilter);
            selectQuery.AddCriteria(sourceRowIdFilter);
            selectQuery.AddTopRowsRestriction(1);
            using (SqlCommand command = new SqlCommand(selectQuery.ToString(), dal.Connection))
            {
                var returned = command.ExecuteScalar();
                // No row or a NULL value gives an empty string, so callers cannot tell a missing
                // row from an empty value.
                returnedValue = returned == null || returned == DBNull.Value ? string.Empty : returned.ToString();
            }
            return returnedValue;
        }



        /// <summary>
        /// returns the selected value in the composition view based on the filter columns and row id
        /// </summary>
        public string GetValue(string compositionRuleName, long compositionViewId, string returnColumnName, long sourceRowId, Entity compositionHistoryEntity, SimpleDataAccess dal)
        {
            var returnValue = string.Empty;
            if (compositionHistoryEntity == null)
                return returnValue;
            // The procedure receives the view id, the bracketed history table name and the row id;
            // for example, entity name Orders is passed as [cdm_hdm].[Orders].
            const string query = "cdm.get_composition_view_row";

            using (var command = new SqlCommand(query, dal.Connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@composition_view_id", SqlDbType.BigInt).Value = compositionViewId;
                command.Parameters.Add("@composition_entity_name", SqlDbType.NVarChar).Value = string.Concat("[", CompositionSchemaName, "_hdm].[", compositionHistoryEntity.Name, "]");

                command.Parameters.Add("@row_id", SqlDbType.BigInt).Value = sourceRowId;

                using (var dataReader = command.ExecuteReader())
                {
                    if (!dataReader.HasRows)
                    {
                        return returnValue;
                    }

                    // Every row is read, and the column value of the last one is kept.
                    while (dataReader.Read())
                    {
                        try
                        {
                            // A missing column (GetOrdinal throws) or a non-string column
                            // (GetString throws) ends the read. The value collected so far is
                            // returned, which is empty if this happens on the first row.
                            var index = dataReader.GetOrdinal(returnColumnName);
                            returnValue = dataReader.IsDBNull(index) ? string.Empty : dataReader.GetString(index);
                        }
                        catch
                        {
                            return returnValue;
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Matches by either attribute name or label, with the first match winning, then returns
        /// the attribute of the same name on the entity's HistoryEntity. Returns null when the
        /// entity is null or nothing matches.
        /// </summary>
        private Attribute DetermineValueAttribute(string attributeLabel, Entity currentEntity)
        {
            if (currentEntity == null)
                return null;

            var coreAttribute = currentEntity.Attributes.FirstOrDefault(a => a.AttributeName == attributeLabel || a.AttributeLabel == attributeLabel);
            if (coreAttribute == null)
                return null;

            return currentEntity.HistoryEntity.Attributes[coreAttribute.AttributeName];
        }

        /// <summary>
        /// Scans the sorted list for the row id; keys are unique, so at most one row matches.
        /// Returns null when the row is absent, and the column indexer throws if the row lacks
        /// resultColumnName.
        /// </summary>
        public object GetPreviousCompositionValueFromCache(SortedList<long, Dictionary<string, object>> preloadedData, string resultColumnName, long sourceRowId)
        {
            var foundRow = from d in preloadedData
                           where d.Key == sourceRowId
                           select d.Value[resultColumnName];

            return foundRow.FirstOrDefault();
        }

        /// <summary>
        /// Same lookup as GetPreviousCompositionValue, but always searches the newest inactive view
        /// and reads through GetValueByRowId using the attribute name or label. Returns null when
        /// that view equals compositionViewId.
        /// </summary>
        public string GetPreviousCompositionValueByAttribute(long compositionVersionId,Entity compositionEntity,long compositionViewId, string compositionAttributeName, long sourceRowId, SimpleDataAccess dal)
        {
            var masterRuleId = GetMasterCompositionId(compositionVersionId, dal.Connection);
            long? compositionPreviousViewId = GetPreviousCompositionViewId((int)masterRuleId, false, dal.Connection);

            if (!(compositionPreviousViewId != compositionViewId &&
                  compositionPreviousViewId != null))
            {
                return null;
            }
            return GetValueByRowId(compositionEntity, compositionPreviousViewId.Value, sourceRowId, compositionAttributeName, dal);
        }        
    }
}
