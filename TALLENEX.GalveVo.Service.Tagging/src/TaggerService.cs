/*
 * Runs tagging rules against the database: each rule names an entity and a where clause, and the
 * primary keys of matching rows are written into [adm].[tag_data] with the rule id. The public
 * entry points either load rule summaries by entity name or by rule type, or take a single rule
 * id. ExecuteRules first deletes all existing tag rows for every entity involved, then runs each
 * active rule and sums the counts, while single-rule execution deletes only that rule's tags
 * before re-running it. ValidateWhereClause builds the same FROM/WHERE shape as tagging but
 * returns a preview of the top rows, optionally trimmed to a column count. Every database call
 * opens its own connection from DDLService's default connection string.
 */
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Data;
using System.Data.SqlClient;


namespace TALLENEX.GalveVo.Service.Tagging
{
    /// <summary>
    /// Implementation of tagger service
    /// </summary>
    internal class TaggerService: ITaggerService, IDisposable
    {
        /// <summary>
        /// List of key words for joining two tables
        /// </summary>
        List<string> joinKeywords = new List<string>() {".* INNER JOIN .*", ".* LEFT OUTER .* JOIN .*", ".* LEFT .* JOIN .*", ".* RIGHT OUTER .* JOIN .*", ".* RIGHT .* JOIN .*", ".* FULL OUTER .* JOIN .*", ".* FULL .* JOIN .*", ".* JOIN .*"};



        /// <summary>
        /// Executes all tagging rules for a specific enity
        /// </summary>
        public ExecuteRulesByEntityResponse ExecuteRulesByEntity(ExecuteRulesByEntityRequest request)
        {
            // An empty entity name is rejected the same way as a null request.
            if (request == null || string.IsNullOrEmpty(request.EntityName))
            {
                throw new ArgumentNullException("entityName");
            }

            ExecuteRulesByEntityResponse response = new ExecuteRulesByEntityResponse();
            TaggerRulesManager manager = new TaggerRulesManager();
            GetRulesByEntityNameRequest byEntityNameRequest = new GetRulesByEntityNameRequest();
            byEntityNameRequest.EntityName = request.EntityName;
            // The returned summaries may include inactive rules; ExecuteRules filters them.
            List<RuleSummary> rules = manager.GetRulesByEntityName(byEntityNameRequest).RulesSummary;
            ExecuteRuleResults results = ExecuteRules(rules);
            response.Success = results.Success;
            response.NumberOfRecordsTagged = results.NumberOfRowsAffected;
            return response;
        }



        /// <summary>
        /// Executes a list of tag rules
        /// </summary>
        private ExecuteRuleResults ExecuteRules(List<RuleSummary> ruleSummaries)
        {
            bool ok = true;
            int rows = 0;

            // Tags are cleared for every distinct entity in the list, including entities whose
            // rules are all inactive, so their old tags are removed and not rebuilt.
            List<string> entityNames = (from r in ruleSummaries select r.EntityName).Distinct().ToList();

            foreach (string entityName in entityNames)
            {
                UnTagRecords(entityName);
            }

            // Only active rules run, in list order.
            foreach (RuleSummary ruleSummary in from r in ruleSummaries where r.IsActive == true select r)
            {
                ExecuteRuleResults result = ExecuteRule(ruleSummary);
                // A single failed rule makes the overall result false, but the remaining rules
                // still run.
                ok = ok && result.Success;
                // A failed rule adds 0, because ExecuteRule clamps its count.
                rows = rows + result.NumberOfRowsAffected;
            }

            return new ExecuteRuleResults() { Success = ok, NumberOfRowsAffected = rows };                
        }



        #region UnTagRecords

        /// <summary>
        /// UnTags all records in database for a specific entity name
        /// </summary>
        private void UnTagRecords(string entityName)
        {
            // Removes every tag row for the entity, whatever rule created it.
            string sql = "DELETE FROM [adm].[tag_data] WHERE [entity_name]=@entityName";

            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                conn.Open();

                using (SqlCommand comm = new SqlCommand(sql, conn))
                {
                    // A timeout of 0 lets the command wait without limit.
                    comm.CommandTimeout = 0;
                    comm.Parameters.Add("@entityName", SqlDbType.NVarChar).Value = entityName;
                    comm.ExecuteNonQuery();
                }
            }
        }

        #endregion



        /// <summary>
        /// Executes one tag rule
        /// </summary>
        private ExecuteRuleResults ExecuteRule(RuleSummary ruleSummary)
        {
            // Failures while loading the rule or entity are logged and rethrown; failures inside
            // TagRecords come back as -1 instead.
            try
            {
                TaggerRulesManager manager = new TaggerRulesManager();
                GetRuleByIdRequest request = new GetRuleByIdRequest();
                request.RuleId = ruleSummary.RuleId;
                GetRuleByIdResponse response = manager.GetRuleById(request);
                // The entity is taken from the loaded rule, not from the summary, which may carry
                // only a rule id.
                Entity entity = GetEntity(response.Rule.EntityName);
                // Only the first primary key attribute is used; an entity with no key attributes
                // falls back to a column named AC_ID.
                string entityPrimaryKey = entity.PrimaryKeyAttributes == null || entity.PrimaryKeyAttributes.Count == 0 ? "AC_ID" : entity.PrimaryKeyAttributes[0].Name;
                ExecuteRuleResults results = new ExecuteRuleResults();
                results.NumberOfRowsAffected = TagRecords(response.Rule.EntityName, entityPrimaryKey, response.Rule.WhereClause, ruleSummary.RuleId);
                // TagRecords returns -1 on failure: -1 gives Success false with count 0, while 12
                // gives Success true with count 12.
                results.Success = results.NumberOfRowsAffected > -1;
                results.NumberOfRowsAffected = results.NumberOfRowsAffected > -1 ? results.NumberOfRowsAffected : 0;
                return results;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }

        }

        class ExecuteRuleResults
        {
            internal int NumberOfRowsAffected
            {
                get;
                set;
            }

            internal bool Success
            {
                get;
                set;
            }
        }


        class ExceptionData
        {
            public string EntityName
            {
                get;
                set;
            }

            public long RowId
            {
                get;
                set;
            }
        }




        #region GetEntity

        /// <summary>
        /// Gets an entity by the full name of the entity
        /// </summary>
        private Entity GetEntity(string entityFullName)
        {
            DDLService service = new DDLService();
            // The text before the first dot picks the schema, e.g. "sales.Order" looks in schema
            // "sales" for FullName "sales.Order". A name without a dot makes IndexOf return -1 and
            // Substring throw.
            List<Entity> entities = (from e in service.Schemas[entityFullName.Substring(0, entityFullName.IndexOf("."))].Entities where e.FullName == entityFullName select e).ToList();

            // The first match is returned; no match returns null.
            if (entities != null && entities.Count > 0)
            {
                return entities[0];
            }

            return null;
        }

        #endregion



        #region UnTagRecords

        /// <summary>
        /// UnTags all records in database for a specific tag rule
        /// </summary>
        private void UnTagRecords(long ruleId)
        {
            // Only this rule's tags are deleted, so other rules on the same entity keep theirs.
            string sql = "DELETE FROM [adm].[tag_data] WHERE [tag_rule_id]=@tagRuleId";

            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                conn.Open();

                using (SqlCommand comm = new SqlCommand(sql, conn))
                {
                    comm.CommandTimeout = 0;
                    comm.Parameters.Add("@tagRuleId", SqlDbType.BigInt).Value = ruleId;
                    comm.ExecuteNonQuery();
                }
            }
        }

        #endregion



        #region TagRecords

        /// <summary>
        /// Tags records in database
        /// </summary>
        private int TagRecords(string entityName, string entityPrimaryKey, string whereClause, long tagRuleId)
        {
            string [] entityNameParts = entityName.Split(new char[] { '.' });
            string entityNameFinal = entityName;

            // Only a two-part name is bracketed, e.g. "sales.Order" becomes "[sales].[" plus the
            // converted "Order" plus "]"; any other name is used as given.
            if (entityNameParts.Length == 2)
            {
                entityNameFinal = String.Format("[{0}].[{1}]", entityNameParts[0], DBUtils.ToDatabaseObjectName(entityNameParts[1]));
            }


            bool hasJoin = CheckIfJoinPresent(whereClause);



            // Inserts one tag row per matching row (entity name, key value qualified by the table,
            // rule id, '1'), relying on tag_data's column order, then counts this rule's tag rows
            // for the entity. A plain clause "status = 1" is wrapped as WHERE (status = 1); a join
            // clause is appended as is and must carry its own WHERE to filter.
            string sql
                = "INSERT INTO [adm].[tag_data]" +
                    @"
                            SELECT @entityName," + entityNameFinal + ".[" + entityPrimaryKey + "], @tagRuleId ,'1'" +
                    @"
                            FROM " + entityNameFinal + (hasJoin ? " " + whereClause + ";" : " WHERE (" + whereClause + ");") +
                    @" SELECT COUNT(*) FROM [adm].[tag_data] WHERE tag_rule_id=@tagRuleId AND entity_name=@entityName";

            int rows = -1;

            try
            {
                using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
                {
                    conn.Open();

                    using (SqlCommand comm = new SqlCommand(sql, conn))
                    {
                        comm.CommandTimeout = 0;
                        comm.Parameters.Add("@tagRuleId", SqlDbType.BigInt).Value = tagRuleId;
                        comm.Parameters.Add("@entityName", SqlDbType.NVarChar).Value = entityName;
                        // The INSERT yields no result set, so the scalar is the COUNT from the
                        // second statement. Because callers delete old tags first, that count
                        // equals the rows just inserted.
                        Object o = comm.ExecuteScalar();

                        // A missing scalar is reported as 0 rows, not as a failure.
                        if (o == null)
                        {
                            return 0;
                        }
                       
                        // COUNT(*) returns a SQL int, so the unboxing cast matches.
                        rows = (int)o;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as -1, which ExecuteRule turns into Success
                // false.
                LoggingManager.LogGalveVoSystemError(ex);
                return -1;
            }

            return rows;
        }

        /// <summary>
        /// Stops at the first pattern that matches.
        /// </summary>
        private bool CheckIfJoinPresent(string whereClause)
        {
            bool join = false;

            foreach (string keyword in joinKeywords)
            {
                join = System.Text.RegularExpressions.Regex.IsMatch(whereClause, keyword,System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                if (join == true)
                {
                    break;
                }
            }

            return join;
        }

        #endregion




        /// <summary>
        /// Executes rules by rule type id
        /// </summary>
        public ExecuteRulesByRuleTypeResponse ExecuteRulesByRuleType(ExecuteRulesByRuleTypeRequest request)
        {
            // A rule type id of 0 counts as missing.
            if (request == null || request.RuleTypeId == 0)
            {
                throw new ArgumentNullException("ruleTypeId");
            }

            ExecuteRulesByRuleTypeResponse response = new ExecuteRulesByRuleTypeResponse();
            TaggerRulesManager manager = new TaggerRulesManager();
            GetRulesByRuleTypeRequest byEntityNameRequest = new GetRulesByRuleTypeRequest();
            byEntityNameRequest.RuleTypeId = request.RuleTypeId;
            List<RuleSummary> rules = manager.GetRulesByRuleType(byEntityNameRequest).RulesSummary;
            // Untagging here covers every entity among this type's rules, so tags made by rules of
            // other types on those entities are deleted too and are not rebuilt.
            ExecuteRuleResults results = ExecuteRules(rules);
            response.Success = results.Success;
            response.NumberOfRecordsTagged = results.NumberOfRowsAffected;
            return response;
        }



        /// <summary>
        /// Validates the where clause entered by the user
        /// </summary>
        public ValidateWhereClauseResponse ValidateWhereClause(ValidateWhereClauseRequest request)
        {
            if (request == null || string.IsNullOrEmpty(request.WhereClause))
            {
                throw new ArgumentNullException("where_clause");
            }

            if (string.IsNullOrEmpty(request.EntityName))
            {
                throw new ArgumentNullException("entity_name");
            }

            // 0 defaults to 5, and the default is written back into the request.
            if (request.ReturnTopRecords == 0)
            {
                request.ReturnTopRecords = 5;
            }

            string[] entityNameParts = request.EntityName.Split(new char[] { '.' });
            string entityNameFinal = request.EntityName;

            if (entityNameParts.Length == 2)
            {
                entityNameFinal = String.Format("[{0}].[{1}]", entityNameParts[0], DBUtils.ToDatabaseObjectName(entityNameParts[1]));
            }

            bool hasJoin = CheckIfJoinPresent(request.WhereClause);            
            // Yields e.g. "SELECT TOP 5 * FROM [sales].[x] WHERE status = 1"; unlike TagRecords,
            // the clause is not wrapped in parentheses.
            string sql = "SELECT TOP " + request.ReturnTopRecords + " * FROM " + entityNameFinal + (hasJoin ? " " : " WHERE ") + request.WhereClause;            
            ValidateWhereClauseResponse response = new ValidateWhereClauseResponse();

            try
            {
                using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
                {
                    conn.Open();
                    using (SqlCommand comm = new SqlCommand(sql, conn))
                    {
                        using (SqlDataAdapter adapter = new SqlDataAdapter(comm))
                        {
                            response.Data = new DataSet();
                            adapter.Fill(response.Data);
                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Invalid-column errors are rethrown as a plain Exception with the same message,
                // keeping the text for the caller; every other error becomes
                // WhereClauseInvalidException.
                if (ex.Message.IndexOf("Invalid column name") != -1)
                {
                    throw new Exception(ex.Message);
                }
                else
                { 
                    throw new WhereClauseInvalidException();
                }
            }

            // 0 means no column limit.
            if (request.MaxColumnsReturned != 0)
            {
                return LimitColumns(response, request.MaxColumnsReturned);                                
            }

            return response;
        }


        public ExecuteRuleResponse ExecuteRule(ExecuteRuleRequest request)
        {
            if (request == null || request.TagRuleId == 0)
            {
                throw new ArgumentNullException("request");
            }

            ExecuteRuleResponse response = new ExecuteRuleResponse();
            // Clears only this rule's tags, so tags from other rules on the entity stay.
            UnTagRecords(request.TagRuleId);
            // IsActive is not set here, and ExecuteRule(RuleSummary) never checks it, so this path
            // runs the rule whether or not it is active.
            ExecuteRuleResults result = ExecuteRule(new RuleSummary() { RuleId = request.TagRuleId });                
            response.Success = result.Success;
            response.NumberOfRecordsTagged = result.NumberOfRowsAffected;                
            return response;
        }


        /// <summary>
        /// Drops trailing columns of the first table until at most the given number remain, e.g. 8
        /// columns with a limit of 5: the loop runs for i = 3, 2, 1 and removes the last three,
        /// keeping the first five.
        /// </summary>
        private ValidateWhereClauseResponse LimitColumns(ValidateWhereClauseResponse response, int returned)
        {
            if (response != null
                && response.Data != null
                && response.Data.Tables != null
                && response.Data.Tables[0].Columns != null
                && response.Data.Tables[0].Columns.Count != 0)
            {
                // A table already within the limit is returned unchanged.
                if (response.Data.Tables[0].Columns.Count <= returned)
                {
                    return response;
                }

                else
                {
                    int cols = response.Data.Tables[0].Columns.Count;

                    for (int i = cols - returned; i > 0; i--)
                    {
                        response.Data.Tables[0].Columns.RemoveAt(response.Data.Tables[0].Columns.Count - 1);
                    }

                    return response;
                }
            }

            return response;
        }

        /// <summary>
        /// Holds nothing to release, since each method disposes its own connection and command.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
