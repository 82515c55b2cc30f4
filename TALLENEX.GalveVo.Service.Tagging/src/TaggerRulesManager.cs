/*
 * Administers tag rules in adm.tag_rule, and lists tags from adm.tag, through direct ADO.NET
 * commands. Each public method validates its request and opens its own connection from
 * DDLService's default connection string, which is disposed before the response is returned.
 * Saving a rule first checks that the entity name is known to DDLService's metadata and that no
 * other rule for that entity already uses the same tag. It then inserts when RuleId is 0 and
 * updates otherwise. A rule id with no row raises ItemNotFoundException on read and on update.
 */
namespace TALLENEX.GalveVo.Service.Tagging
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;

    using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
    using TALLENEX.TM.Framework.DDL;

    public class TaggerRulesManager : ITaggerRulesManager
    {
        /// <summary>
        /// Returns every rule, active or not, by passing 0 to GetRules, which treats 0 as "no rule
        /// type filter".
        /// </summary>
        public GetAllRulesResponse GetAllRules()
        {
            var response = new GetAllRulesResponse();
            var connectionString = DDLService.GetDefaultConnectionString();
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                response.RulesSummary = this.GetRules(0, connection);
            }

            return response;
        }

        /// <summary>
        /// Reads rule summaries over a connection that the caller has already opened and still
        /// owns. A ruleTypeId of 0 selects the query without a WHERE clause and binds no parameter,
        /// so the two query texts and the parameter check below must stay in step.
        /// </summary>
        private List<RuleSummary> GetRules(long ruleTypeId, SqlConnection connection)
        {
            var rules = new List<RuleSummary>();
            var query = string.Empty;

            if (ruleTypeId == 0)
            {
                query = @"SELECT [tag_rule_id]
                        ,[entity_name]
                        ,[tag_rule_name]
                        ,[active]
                    FROM [adm].[tag_rule]";
            }
            else
            {
                query = @"SELECT [tag_rule_id]
                        ,[entity_name]
                        ,[tag_rule_name]
                        ,[active]
                    FROM [adm].[tag_rule]
                    WHERE rule_type_id=@ruleTypeId";
            }

            using (var comm = new SqlCommand(query, connection))
            {
                // A timeout of 0 removes the command time limit, so the read waits for as long as
                // the server takes.
                comm.CommandTimeout = 0;
                if (ruleTypeId != 0)
                {
                    // Bound only for the filtered query text; the unfiltered text has no
                    // @ruleTypeId placeholder.
                    comm.Parameters.Add("@ruleTypeId", SqlDbType.BigInt).Value = ruleTypeId;
                }

                using (var reader = comm.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var summary = new RuleSummary();
                        // Columns are read by name through GetOrdinal; a NULL in any of these
                        // columns makes the typed getter throw instead of returning a default.
                        summary.RuleId = reader.GetInt64(reader.GetOrdinal("tag_rule_id"));
                        summary.EntityName = reader.GetString(reader.GetOrdinal("entity_name"));
                        summary.RuleName = reader.GetString(reader.GetOrdinal("tag_rule_name"));
                        summary.IsActive = reader.GetBoolean(reader.GetOrdinal("active"));
                        rules.Add(summary);
                    }
                }
            }

            return rules;
        }

        /// <summary>
        /// Returns the summaries of rules whose rule_type_id matches the request. A RuleTypeId of 0
        /// is rejected here because GetRules would read it as "all rules".
        /// </summary>
        public GetRulesByRuleTypeResponse GetRulesByRuleType(GetRulesByRuleTypeRequest request)
        {
            if (request == null || request.RuleTypeId == 0)
            {
                throw new ArgumentNullException("request");
            }

            var response = new GetRulesByRuleTypeResponse();
            var connectionString = DDLService.GetDefaultConnectionString();
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                response.RulesSummary = this.GetRules(request.RuleTypeId, connection);
            }

            return response;
        }

        /// <summary>
        /// Validates a rule, then inserts it when RuleId is 0 or updates the row with that id, and
        /// returns the resulting id. The checks run in order: required fields, then entity
        /// existence in metadata before any connection is opened, then tag uniqueness on the open
        /// connection. A failed check therefore writes nothing.
        /// </summary>
        public SaveRuleResponse SaveRule(SaveRuleRequest request)
        {
            if (request == null || request.Rule == null)
            {
                throw new ArgumentNullException("request");
            }

            // Each missing field raises ArgumentNullException with its own lower-case name, so the
            // caller can tell which field failed.
            if (string.IsNullOrEmpty(request.Rule.EntityName))
            {
                throw new ArgumentNullException("entityname");
            }

            if (string.IsNullOrEmpty(request.Rule.RuleName))
            {
                throw new ArgumentNullException("rulename");
            }

            if (request.Rule.RuleTypeId == 0)
            {
                throw new ArgumentNullException("ruletypeid");
            }

            if (request.Rule.TagId == 0)
            {
                throw new ArgumentNullException("tagid");
            }

            if (string.IsNullOrEmpty(request.Rule.WhereClause))
            {
                throw new ArgumentNullException("whereclause");
            }

            // The name is looked up in DDLService's loaded model, not in the database, so only
            // entity names known to that model can be saved.
            if (!EntityExists(request.Rule.EntityName))
            {
                throw new EntityNotFoundException(request.Rule.EntityName);
            }

            var response = new SaveRuleResponse();
            var connectionString = DDLService.GetDefaultConnectionString();
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // The current RuleId is passed so that an update does not count its own row as a
                // conflict. For a new rule (id 0), every existing row for the entity counts.
                if (TagInUse(request.Rule.EntityName, request.Rule.TagId, request.Rule.RuleId, connection))
                {
                    throw new TagUsedException(request.Rule.EntityName, request.Rule.TagId);
                }

                // 0 marks a new rule; any other id is taken as an existing row, and UpdateRule
                // throws if that row is absent.
                if (request.Rule.RuleId == 0)
                {
                    response.RuleId = this.InsertRule(request.Rule, connection);
                }
                else
                {
                    response.RuleId = this.UpdateRule(request.Rule, connection);
                }
            }

            return response;
        }

        /// <summary>
        /// Counts the rules that have the same entity and tag, excluding the rule with ruleId when
        /// it is positive. Example: saving rule 7 for entity E with tag 3, while only rule 7 has
        /// tag 3, gives a count of 0 and no conflict. A new rule (id 0) with the same values counts
        /// rule 7 and returns true.
        /// </summary>
        private bool TagInUse(string entityName, long tagId, long ruleId, SqlConnection connection)
        {
            // The exclusion clause and the @ruleId parameter are added together, so both must use
            // the same ruleId > 0 test.
            var cmd = @"SELECT COUNT(*) FROM [adm].[tag_rule] WHERE [entity_name]=@entityName AND [tag_id]=@tagId " + (ruleId > 0 ? " AND [tag_rule_id]<>@ruleId;" : ";");
            var count = 0;
            using (var comm = new SqlCommand(cmd, connection))
            {
                comm.Parameters.Add("@entityName", SqlDbType.NVarChar).Value = entityName;
                comm.Parameters.Add("@tagId", SqlDbType.BigInt).Value = tagId;
                if (ruleId > 0)
                {
                    comm.Parameters.Add("@ruleId", SqlDbType.BigInt).Value = ruleId;
                }

                count = Convert.ToInt32(comm.ExecuteScalar());
            }

            // Any matching row counts as a conflict, including an inactive rule, since the query
            // does not look at the active column.
            return count > 0;
        }

        /// <summary>
        /// Searches the logical model's entities first, then the adm schema, then each source
        /// schema in turn, and stops at the first FullName match. A new DDLService is created on
        /// every call.
        /// </summary>
        private bool EntityExists(string entityFullName)
        {
            var exists = false;

            var service = new DDLService();

            exists = this.Contains(service.LDM.Entities, entityFullName);
            
            if (!exists)
            {
                exists = this.Contains(service.Schemas["adm"].Entities, entityFullName);
            }

            if (!exists)
            {
                foreach (var schema in service.SourceSchemas)
                {
                    exists = this.Contains(schema.Entities, entityFullName);
                    if (exists)
                    {
                        break;
                    }
                }
            }

            return exists;
        }

        /// <summary>
        /// True when any entity's FullName equals the given name exactly, using the ordinal,
        /// case-sensitive comparison of string ==.
        /// </summary>
        private bool Contains(EntityCollection entities, string entityFullName)
        {
            return entities.Where(e => e.FullName == entityFullName).Count() > 0;
        }

        /// <summary>
        /// Updates every editable column of the row with rule.RuleId, then selects that id back in
        /// the same batch. The UPDATE produces no result set, so the reader sees only the SELECT.
        /// </summary>
        private long UpdateRule(TagRule rule, SqlConnection connection)
        {
            var cmd = @"UPDATE [adm].[tag_rule]
                    SET [entity_name] = @entityName
                    ,[where_clause] = @whereClause
                    ,[tag_id] = @tagId
                    ,[active] = @active
                    ,[rule_type_id] = @ruleTypeId
                    ,[tag_rule_name] = @ruleTagName
                        WHERE [tag_rule_id]=@ruleTagId;
                 SELECT [tag_rule_id] FROM adm.tag_rule
                    WHERE [tag_rule_id]=@ruleTagId;";

            using (var comm = new SqlCommand(cmd, connection))
            {
                comm.Parameters.Add("@entityName", SqlDbType.NVarChar).Value = rule.EntityName;
                comm.Parameters.Add("@whereClause", SqlDbType.NText).Value = rule.WhereClause;
                comm.Parameters.Add("@tagId", SqlDbType.NVarChar).Value = rule.TagId;
                comm.Parameters.Add("@active", SqlDbType.Bit).Value = rule.Active;
                comm.Parameters.Add("@ruleTypeId", SqlDbType.Int).Value = rule.RuleTypeId;
                comm.Parameters.Add("@ruleTagName", SqlDbType.NVarChar).Value = rule.RuleName;
                comm.Parameters.Add("@ruleTagId", SqlDbType.BigInt).Value = rule.RuleId;
                // If no row has that id, the SELECT returns nothing and the code falls through to
                // ItemNotFoundException.
                using (var reader = comm.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return reader.GetInt64(reader.GetOrdinal("tag_rule_id"));
                    }

                    // Reached only when no rule has that id, in which case the UPDATE changed
                    // nothing.
                    throw new ItemNotFoundException("adm.tag_rule", rule.RuleId);
                }
            }
        }

        /// <summary>
        /// Inserts a new row and returns its identity from SCOPE_IDENTITY() in the same batch.
        /// ExecuteScalar reads the first column of the first result set, which is that SELECT
        /// because the INSERT returns no rows. SCOPE_IDENTITY comes back as a decimal, so it is
        /// converted to a long.
        /// </summary>
        private long InsertRule(TagRule rule, SqlConnection connection)
        {
            var cmd = @"INSERT INTO [adm].[tag_rule]
           ([entity_name]
           ,[where_clause]
           ,[tag_id]
           ,[active]
           ,[rule_type_id]
           ,[tag_rule_name])
     VALUES
           (@entityName
           ,@whereClause
           ,@tagId
           ,@active
           ,@ruleTypeId
           ,@ruleTagName);
            SELECT SCOPE_IDENTITY() as RuleTagId;";
            var ruleId = 0L;

            using (var comm = new SqlCommand(cmd, connection))
            {
                comm.Parameters.Add("@entityName", SqlDbType.NVarChar).Value = rule.EntityName;
                comm.Parameters.Add("@whereClause", SqlDbType.NText).Value = rule.WhereClause;
                comm.Parameters.Add("@tagId", SqlDbType.NVarChar).Value = rule.TagId;
                comm.Parameters.Add("@active", SqlDbType.Bit).Value = rule.Active;
                comm.Parameters.Add("@ruleTypeId", SqlDbType.Int).Value = rule.RuleTypeId;
                comm.Parameters.Add("@ruleTagName", SqlDbType.NVarChar).Value = rule.RuleName;
                ruleId = Convert.ToInt64(comm.ExecuteScalar());
            }

            return ruleId;
        }

        /// <summary>
        /// Loads the full rule for one id, including its where clause and tag. A zero id is
        /// rejected before any query runs, and an id with no row raises ItemNotFoundException, so a
        /// returned response always has Rule set.
        /// </summary>
        public GetRuleByIdResponse GetRuleById(GetRuleByIdRequest request)
        {
            if (request == null || request.RuleId == 0)
            {
                throw new ArgumentNullException("request");
            }

            var response = new GetRuleByIdResponse();
            var query = @"SELECT [tag_rule_id]
                      ,[entity_name]
                      ,[where_clause]
                      ,[tag_id]
                      ,[active]
                      ,[rule_type_id]
                      ,[tag_rule_name]
                  FROM [adm].[tag_rule] 
                    WHERE tag_rule_id=@ruleTagId";
            var connectionString = DDLService.GetDefaultConnectionString();
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (var comm = new SqlCommand(query, connection))
                {
                    comm.Parameters.Add("@ruleTagId", SqlDbType.BigInt).Value = request.RuleId;
                    using (var reader = comm.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            response.Rule = new TagRule();
                            response.Rule.Active = reader.GetBoolean(reader.GetOrdinal("active"));
                            response.Rule.EntityName = reader.GetString(reader.GetOrdinal("entity_name"));
                            response.Rule.RuleId = reader.GetInt64(reader.GetOrdinal("tag_rule_id"));
                            response.Rule.RuleName = reader.GetString(reader.GetOrdinal("tag_rule_name"));
                            // GetInt32 here and GetInt64 for the ids require those exact column
                            // types; a mismatch throws InvalidCastException.
                            response.Rule.RuleTypeId = reader.GetInt32(reader.GetOrdinal("rule_type_id"));
                            response.Rule.TagId = reader.GetInt64(reader.GetOrdinal("tag_id"));
                            response.Rule.WhereClause = reader.GetString(reader.GetOrdinal("where_clause"));
                        }
                        else
                        {
                            // Reports the missing id under the same entity name, adm.tag_rule,
                            // that UpdateRule uses.
                            throw new ItemNotFoundException("adm.tag_rule", request.RuleId);
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Deletes the row with the given id and echoes that id back.
        /// </summary>
        public DeleteRuleResponse DeleteRule(DeleteRuleRequest request)
        {
            if (request == null || request.RuleId == 0)
            {
                throw new ArgumentNullException("request");
            }

            var response = new DeleteRuleResponse();
            var query = @"DELETE FROM [adm].[tag_rule] 
                    WHERE tag_rule_id=@ruleTagId";
            var connectionString = DDLService.GetDefaultConnectionString();
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (var comm = new SqlCommand(query, connection))
                {
                    comm.Parameters.Add("@ruleTagId", SqlDbType.BigInt).Value = request.RuleId;
                    comm.ExecuteNonQuery();
                }
            }

            // Taken from the request rather than from the affected row count, so the same id is
            // returned even when no row was deleted.
            response.RuleId = request.RuleId;

            return response;
        }

        /// <summary>
        /// Returns summaries of all rules, active or not, whose entity_name equals the requested
        /// name. It builds them the same way as GetRules but on its own connection; an unknown name
        /// yields an empty list, not an error.
        /// </summary>
        public GetRulesByEntityNameResponse GetRulesByEntityName(GetRulesByEntityNameRequest request)
        {
            if (request == null || string.IsNullOrEmpty(request.EntityName))
            {
                throw new ArgumentNullException("entityName");
            }

            var response = new GetRulesByEntityNameResponse();
            var connectionString = DDLService.GetDefaultConnectionString();
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                var cmd = @"SELECT tag_rule_id,entity_name,tag_rule_name, active FROM adm.tag_rule WHERE entity_name=@entityName;";
                using (var comm = new SqlCommand(cmd, connection))
                {
                    comm.CommandTimeout = 0;
                    // Created before reading, so the response holds an empty list rather than null
                    // when no rule matches.
                    response.RulesSummary = new List<RuleSummary>();
                    comm.Parameters.Add("@entityName", SqlDbType.NVarChar).Value = request.EntityName;
                    using (var reader = comm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var summary = new RuleSummary();
                            summary.RuleId = reader.GetInt64(reader.GetOrdinal("tag_rule_id"));
                            summary.EntityName = reader.GetString(reader.GetOrdinal("entity_name"));
                            summary.RuleName = reader.GetString(reader.GetOrdinal("tag_rule_name"));
                            summary.IsActive = reader.GetBoolean(reader.GetOrdinal("active"));
                            response.RulesSummary.Add(summary);
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Returns each tag that a rule of the entity points to, together with that rule's id. The
        /// join is on tag_id, so a tag appears once per matching rule; SaveRule's TagInUse check
        /// limits that to one rule per tag and entity for rules saved through it.
        /// </summary>
        public GetAllTagsByEntityResponse GetAllTagsByEntity(GetAllTagsByEntityRequest request)
        {
            if (request == null || string.IsNullOrEmpty(request.EntityName))
            {
                throw new ArgumentNullException("entityName");
            }

            var response = new GetAllTagsByEntityResponse();
            var cmd = @"SELECT t.tag_id,t.tag_label,t.tag_data,t.tag_type_id,r.tag_rule_id 
                FROM adm.tag t JOIN adm.tag_rule r ON t.tag_id=r.tag_id
                WHERE r.entity_name=@entityName;";

            var connectionString = DDLService.GetDefaultConnectionString();
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var comm = new SqlCommand(cmd, connection))
                {
                    comm.Parameters.Add("@entityName", SqlDbType.NVarChar).Value = request.EntityName;
                    // Created before reading, so an entity with no rules gets an empty list.
                    response.Tags = new List<Tag>();
                    using (var reader = comm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            response.Tags.Add(new Tag { Label = reader.GetString(reader.GetOrdinal("tag_label")), TagTypeId = reader.GetInt64(reader.GetOrdinal("tag_type_id")), TagData = reader.GetString(reader.GetOrdinal("tag_data")), TagId = reader.GetInt64(reader.GetOrdinal("tag_id")), TagRuleId = reader.GetInt64(reader.GetOrdinal("tag_rule_id")) });
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Lists the tags that are not taken by another rule of the given entity. These are the
        /// tags a rule of that entity can still be given without failing SaveRule's tag check.
        /// </summary>
        public ListNotUsedTagsResponse ListNotUsedTags(ListNotUsedTagsRequest request)
        {
            if (request == null || string.IsNullOrEmpty(request.EntityName))
            {
                throw new ArgumentNullException("request");
            }

            var response = new ListNotUsedTagsResponse();
            // When @ruleId is NULL, the second branch excludes every tag that the entity's rules
            // use. When it holds an id, only tags used by the entity's other rules are excluded,
            // and that rule's own tag stays listed. Example: with rules 5 (tag 1) and 6 (tag 2) on
            // entity E and @ruleId 5, only tag 2 is excluded, so tag 1 and all unused tags are
            // returned.
            var cmd = @"SELECT t.tag_id,t.tag_label, t.tag_type_id, t.tag_data
                FROM adm.tag t
                WHERE t.tag_id NOT IN(SELECT r.tag_id FROM adm.tag_rule r WHERE (r.entity_name=@entityName AND r.tag_rule_id<>@ruleId) OR (r.entity_name=@entityName AND @ruleId Is Null));";

            var connectionString = DDLService.GetDefaultConnectionString();
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var comm = new SqlCommand(cmd, connection))
                {
                    comm.Parameters.Add("@entityName", SqlDbType.NVarChar).Value = request.EntityName;
                    comm.Parameters.Add("@ruleId", SqlDbType.BigInt).Value = request.RuleId;
                    response.Tags = new List<Tag>();

                    using (var reader = comm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Unlike GetAllTagsByEntity, no TagRuleId is filled, since these tags
                            // are not tied to a rule of the entity.
                            response.Tags.Add(new Tag { Label = reader.GetString(reader.GetOrdinal("tag_label")), TagTypeId = reader.GetInt64(reader.GetOrdinal("tag_type_id")), TagData = reader.GetString(reader.GetOrdinal("tag_data")), TagId = reader.GetInt64(reader.GetOrdinal("tag_id")) });
                        }
                    }
                }
            }

            return response;
        }
    }
}
