using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// The mapping and matching screens: mapping admin (tab 882), mapping review (881), matching (780), the matching
    /// manager (782) and the exception matching popup. They need an enabled entity in the ldm schema and, for
    /// mapping, one in a source schema of the metadata repository.
    /// </summary>
    [Collection("UI site")]
    public class MappingMatchingTests
    {
        private readonly UiSiteFixture _site;

        public MappingMatchingTests(UiSiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void MappingAdminAddsAMappingSetForASourceEntityAndShowsItInTheTree()
        {
            var entityId = Convert.ToInt64(Scalar("SELECT TOP 1 e.entity_id FROM mdm.[_entity] e JOIN mdm.[_schema_schema_type] t ON t.schema_id = e.schema_id WHERE t.schema_type_id = 3 AND e.enabled = 1 ORDER BY e.entity_id"));
            var name = "Set " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var browser = _site.SignIn();
            var page = browser.Get("pagACInvest.aspx?tabid=882");
            Assert.Null(page.Failure);

            var answer = browser.Callback("pagACInvest.aspx?tabid=882", page, "cbpMappingSets", "add~1|name~" + name + "|entity~" + entityId + "|scope~-1|active~true");

            Assert.Null(answer.Failure);
            Assert.Contains(name, answer.Body);
            Assert.Equal(entityId, Convert.ToInt64(Scalar("SELECT source_entity_id FROM adm.rule_set WHERE ruleset_name = @name", name)));
        }

        [Fact]
        public void MatchingCreatesARuleLoadsItAndSavesItsFocusEntity()
        {
            var entity = LdmEntity();
            var name = "Matching " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var browser = _site.SignIn();
            var page = browser.Get("pagACInvest.aspx?tabid=780");
            Assert.Null(page.Failure);
            long ruleId = 0;
            try
            {
                var created = browser.Callback("pagACInvest.aspx?tabid=780", page, "cbkNewRule", "new", new Dictionary<string, string> { { "txtRuleName", name } });
                Assert.Null(created.Failure);
                ruleId = long.Parse(Regex.Match(created.Body, "^0\\|(\\d+)$").Groups[1].Value);

                page = browser.Get("pagACInvest.aspx?tabid=780");
                Assert.Contains(name, page.Body);
                var loaded = browser.Callback("pagACInvest.aspx?tabid=780", page, "contentCBP", "load~1",
                    new Dictionary<string, string> { { "grdRuleList", "{\"s\":[\"" + ruleId + "\"],\"f\":-1}" } });
                Assert.Null(loaded.Failure);
                Assert.Contains("Name: " + name, loaded.Body);

                page = browser.Get("pagACInvest.aspx?tabid=780");
                var index = Regex.Match(page.Body, "<option value=\"(\\d+)\"[^>]*>\\s*" + Regex.Escape(entity.Item2) + "\\s*<").Groups[1].Value;
                var saved = browser.Callback("pagACInvest.aspx?tabid=780", page, "contentCBP", "save~1", new Dictionary<string, string> { { "cboEntity", index } });
                Assert.Null(saved.Failure);
                Assert.StartsWith("0|", saved.Body);

                Assert.Equal(entity.Item3, (string)Scalar("SELECT c.child_rule FROM adm.rules r JOIN adm.child_rules c ON c.parent_rule_id = r.rule_id WHERE r.master_rule_id = @id AND r.enabled = 1", ruleId));
            }
            finally
            {
                DeleteRule(ruleId);
            }
        }

        [Fact]
        public void MatchingManagerCreatesARuleForAnEntityAndListsItUnderTheEntity()
        {
            var entity = LdmEntity();
            var schemaId = Scalar("SELECT schema_id FROM mdm.[_entity] WHERE entity_id = @id", entity.Item1);
            var name = "Manager " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var browser = _site.SignIn();
            var page = browser.Get("pagACInvest.aspx?tabid=782");
            Assert.Null(page.Failure);
            long ruleId = 0;
            try
            {
                var created = browser.Callback("pagACInvest.aspx?tabid=782", page, "cbkAddMatchingRule", "sch~" + schemaId + "|ent~" + entity.Item1 + "|scope~-1|name~" + name);
                Assert.Null(created.Failure);
                var id = Regex.Match(created.Body, "New Rule Id:\\|(\\d+)");
                Assert.True(id.Success, created.Body);
                ruleId = long.Parse(id.Groups[1].Value);
                Assert.Equal(entity.Item3, (string)Scalar("SELECT c.child_rule FROM adm.rules r JOIN adm.child_rules c ON c.parent_rule_id = r.rule_id WHERE r.master_rule_id = @id AND r.enabled = 1", ruleId));

                // The entity's row of the rule tree, opened, lists the new rule.
                page = browser.Get("pagACInvest.aspx?tabid=782");
                Assert.Null(page.Failure);
                var node = Regex.Match(page.Body, "EXPAND\\|(\\d+)&#39;(?:(?!EXPAND\\|).)*>" + Regex.Escape(entity.Item2) + "<", RegexOptions.Singleline).Groups[1].Value;
                var opened = browser.Callback("pagACInvest.aspx?tabid=782", page, "ruleTree", "EXPAND|" + node);
                Assert.Null(opened.Failure);
                Assert.Matches(">" + Regex.Escape(entity.Item2) + "<[\\s\\S]*>" + Regex.Escape(name) + "<", opened.Body);
            }
            finally
            {
                DeleteRule(ruleId);
            }
        }

        /// <summary>
        /// A bucket of a matching rule as a matching run leaves it: two rows of data sources 1 and 2. The popup lists
        /// the source 1 row as the match to choose and the source 2 row among the others; applying marks it chosen.
        /// </summary>
        [Fact]
        public void ExceptionMatchingPopupListsTheRuleResultsOfASourceAndAppliesTheChosenMatch()
        {
            var seed = new Random().Next(1000000, 2000000);
            var rows = new Dictionary<string, object> { { "@bucket", 9000000000L + seed }, { "@rule", seed }, { "@ac1", 8000000000L + seed }, { "@ac2", 8100000000L + seed } };
            Execute("INSERT INTO adm.bucket_no_hash (bucket_id, entity_id, matching_rule_id, garbage_bucket) VALUES (@bucket, 0, @rule, 0); "
                + "INSERT INTO adm.match_no_hash (bucket_id, ac_id, parent_rule_id, rule_id, status_id, actioned, bucket_is_active) VALUES (@bucket, @ac1, @rule, @rule, 1, 0, 1); "
                + "INSERT INTO adm.match_no_hash (bucket_id, ac_id, parent_rule_id, rule_id, status_id, actioned, bucket_is_active) VALUES (@bucket, @ac2, @rule, @rule, 2, 0, 1); "
                + "INSERT INTO adm.row_source (ac_id, source_id) VALUES (@ac1, 1); INSERT INTO adm.row_source (ac_id, source_id) VALUES (@ac2, 2)", rows);
            try
            {
                var path = "popExceptionMatchingDetail.aspx?parameterString=1|" + seed;
                var browser = new Browser(_site);
                var page = browser.Get(path);
                Assert.Null(page.Failure);
                Assert.Matches(">\\s*" + rows["@ac1"] + "\\s*<[\\s\\S]*>\\s*Good Match\\s*<[\\s\\S]*>\\s*" + rows["@ac2"] + "\\s*<", page.Body);

                var matchId = Convert.ToInt64(Scalar("SELECT match_id FROM adm.match_no_hash WHERE ac_id = @id", rows["@ac1"]));
                var applied = browser.Callback(path, page, "cbkApplyMatch", "1", new Dictionary<string, string> { { "grdMatching", "{\"s\":[\"" + matchId + "\"],\"f\":-1}" } });

                Assert.Null(applied.Failure);
                Assert.True((bool)Scalar("SELECT actioned FROM adm.match_no_hash WHERE match_id = @id", matchId));
            }
            finally
            {
                Execute("DELETE FROM adm.row_source WHERE ac_id IN (@ac1, @ac2); DELETE FROM adm.match_no_hash WHERE bucket_id = @bucket; DELETE FROM adm.bucket_no_hash WHERE bucket_id = @bucket", rows);
            }
        }

        private static void Execute(string sql, Dictionary<string, object> parameters)
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var command = new SqlCommand(sql, connection))
            {
                foreach (var parameter in parameters)
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }
                command.ExecuteNonQuery();
            }
        }

        /// <summary>The first enabled entity of the ldm schema: id, label and name.</summary>
        private static Tuple<long, string, string> LdmEntity()
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var command = new SqlCommand("SELECT TOP 1 e.entity_id, e.entity_label, e.entity_name FROM mdm.[_entity] e JOIN mdm.[_schema] s ON s.schema_id = e.schema_id WHERE s.schema_name = 'ldm' AND e.enabled = 1 ORDER BY e.entity_id", connection))
            using (var reader = command.ExecuteReader())
            {
                Assert.True(reader.Read(), "the ldm schema holds no enabled entity");
                return Tuple.Create(Convert.ToInt64(reader[0]), (string)reader[1], (string)reader[2]);
            }
        }

        private static object Scalar(string sql, object id = null)
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var command = new SqlCommand(sql, connection))
            {
                if (id != null)
                {
                    command.Parameters.AddWithValue(id is string ? "@name" : "@id", id);
                }
                var value = command.ExecuteScalar();
                return value;
            }
        }

        // The matching rules a test made go again, so an entity may take a new rule without a scope next time.
        private static void DeleteRule(long masterRuleId)
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var command = new SqlCommand("DELETE FROM adm.child_rules WHERE parent_rule_id IN (SELECT rule_id FROM adm.rules WHERE master_rule_id = @id); DELETE FROM adm.rule_scopes WHERE rule_id IN (SELECT rule_id FROM adm.rules WHERE master_rule_id = @id); DELETE FROM adm.rules WHERE master_rule_id = @id", connection))
            {
                command.Parameters.AddWithValue("@id", masterRuleId);
                command.ExecuteNonQuery();
            }
        }
    }
}
