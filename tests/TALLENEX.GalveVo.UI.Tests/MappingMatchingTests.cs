/*
 * Exercises the mapping and matching screens mostly over HTTP through Browser's Get, Callback and
 * PostBack. Values are read from the returned markup with regular expressions, and the adm and mdm
 * tables are checked with direct SQL. CreateMapping and CreateMatchingRuleWithKey build what
 * several tests need, including MappingAdminBrowserTests, and return their ids. DeleteMapping and
 * DeleteRule remove those objects in finally blocks. Tests that need a matching run's output
 * insert bucket and match rows under random ids and delete them again. Execute takes a dictionary
 * of named parameters; Scalar binds one value.
 */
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
        public void MappingAdminAddsAMappingSetAndMapsASourceAttributeToAnLdmAttributeInIt()
        {
            var browser = _site.SignIn();
            var mapping = CreateMapping(browser);
            try
            {
                // Item4 is the save's answer. The set name appearing in it shows the panel was
                // redrawn with the set.
                Assert.Contains(mapping.Item3, mapping.Item4.Body);
                // The set's one assignment must have exactly one enabled rule version.
                Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM adm.rule_set_assigment a JOIN adm.rules r ON r.master_rule_id = a.rule_id WHERE a.ruleset_id = @id AND r.enabled = 1", mapping.Item1)));
            }
            finally
            {
                DeleteMapping(mapping.Item1);
            }
        }

        [Fact]
        public void MappingReviewShowsTheMappingsOfTheSelectedSourceEntityAndDeletesTheSelectedOne()
        {
            var browser = _site.SignIn();
            var mapping = CreateMapping(browser);
            try
            {
                var page = browser.Get("pagACInvest.aspx?tabid=881");
                Assert.Null(page.Failure);
                // SrcTl's state is posted as JSON; "s" lists the selected keys, here the source
                // entity id (Item5).
                var source = new Dictionary<string, string> { { "SrcTl", "{\"s\":[\"" + mapping.Item5 + "\"],\"f\":null}" } };
                var applied = browser.Callback("pagACInvest.aspx?tabid=881", page, "MapDtlCbPnl", "Apply~1", source);
                Assert.Null(applied.Failure);
                // The mapping's master rule id (Item2) must appear as a cell of the applied grid.
                Assert.Matches(">\\s*" + mapping.Item2 + "\\s*<", applied.Body);

                // The review grid is keyed by the enabled version's rule_id, so that id, not the
                // master id, is selected for Delete.
                var version = Convert.ToInt64(Scalar("SELECT rule_id FROM adm.rules WHERE master_rule_id = @id AND enabled = 1", mapping.Item2));
                source["MapDtlGv"] = "{\"s\":[\"" + version + "\"],\"f\":-1}";
                var deleted = browser.Callback("pagACInvest.aspx?tabid=881", page, "MapDtlCbPnl", "Delete~1", source);

                Assert.Null(deleted.Failure);
                // After Delete the master rule has no enabled version left.
                Assert.Equal(0L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM adm.rules WHERE master_rule_id = @id AND enabled = 1", mapping.Item2)));
            }
            finally
            {
                DeleteMapping(mapping.Item1);
            }
        }

        /// <summary>
        /// In the mapping admin: adds a mapping set for the first source entity, opens it, picks the first ldm entity
        /// as destination and saves a direct mapping of the source entity's last attribute to the ldm entity's last
        /// attribute. Gives the set id, the mapping's master rule id, the set name, the last answer and the source
        /// entity id.
        /// </summary>
        internal static Tuple<long, long, string, Answer, long> CreateMapping(Browser browser)
        {
            var sourceEntity = TestModel.SourceEntity();
            var ldm = TestModel.LdmEntity();
            // MAX(attribute_id) picks the entity's most recently added attribute, which is the
            // "last attribute" the summary speaks of.
            const string LastAttribute = "SELECT MAX(a.attribute_id) FROM mdm.[_attribute] a JOIN mdm.[_attribute_group] g ON g.attribute_group_id = a.attribute_group_id WHERE g.entity_id = @id";
            var sourceAttribute = Convert.ToInt64(Scalar(LastAttribute, sourceEntity));
            var ldmAttribute = Convert.ToInt64(Scalar(LastAttribute, ldm.Item1));
            var name = "Set " + Guid.NewGuid().ToString("N").Substring(0, 8);

            var page = browser.Get("pagACInvest.aspx?tabid=882");
            Assert.Null(page.Failure);
            // Arguments go as key~value pairs joined by |, for example "add~1|name~Set
            // 3f9a0c1b|entity~42|scope~-1|active~true".
            var added = browser.Callback("pagACInvest.aspx?tabid=882", page, "cbpMappingSets", "add~1|name~" + name + "|entity~" + sourceEntity + "|scope~-1|active~true");
            Assert.Null(added.Failure);
            Assert.Contains(name, added.Body);
            // The set is found by its unique name to get its id.
            var setId = Convert.ToInt64(Scalar("SELECT ruleset_id FROM adm.rule_set WHERE ruleset_name = @name", name));

            // Loading the set fills ContentCbp, and the markup it returns holds the destination
            // combo read below.
            var loaded = browser.Callback("pagACInvest.aspx?tabid=882", page, "ContentCbp", "load~" + setId);
            Assert.Null(loaded.Failure);
            Assert.Contains(name, loaded.Body);
            Assert.Null(browser.Callback("pagACInvest.aspx?tabid=882", page, "cbpEntity", "load~" + ldm.Item1).Failure);
            // Takes the value of the option whose text is the ldm entity's name, so the save posts
            // that value rather than the name.
            var destination = Regex.Match(loaded.Body, "<option value=\"(\\d+)\"[^>]*>\\s*" + Regex.Escape(ldm.Item2) + "\\s*<").Groups[1].Value;
            var saved = browser.Callback("pagACInvest.aspx?tabid=882", page, "ContentCbp", "save~1", new Dictionary<string, string>
            {
                { "cboDestinationEntity", destination },
                { "srcAttributePicker$attributeLookup$DDD_gv", "{\"s\":[\"" + sourceAttribute + "\"],\"f\":-1}" },
                { "ldmAttributePicker$attributeLookup$DDD_gv", "{\"s\":[\"" + ldmAttribute + "\"],\"f\":-1}" },
            });
            Assert.Null(saved.Failure);
            // MAX over no rows gives NULL, which comes back as DBNull; that is neither long nor
            // int, so the assertion fails with its message.
            var rule = Scalar("SELECT MAX(rule_id) FROM adm.rule_set_assigment WHERE ruleset_id = @id", setId);
            Assert.True(rule is long || rule is int, "no mapping was saved in the set");
            return Tuple.Create(setId, Convert.ToInt64(rule), name, saved, sourceEntity);
        }

        // The mapping set a test made goes again, with its mapping rules.
        internal static void DeleteMapping(long setId)
        {
            // Child rules of the set's rule versions go first, then the versions, the assignments
            // and the set. The first two deletes find their rows through the assignments, so those
            // must still exist when they run.
            Execute("DELETE FROM adm.child_rules WHERE parent_rule_id IN (SELECT r.rule_id FROM adm.rules r JOIN adm.rule_set_assigment a ON a.rule_id = r.master_rule_id WHERE a.ruleset_id = @set); "
                + "DELETE FROM adm.rules WHERE master_rule_id IN (SELECT rule_id FROM adm.rule_set_assigment WHERE ruleset_id = @set); "
                + "DELETE FROM adm.rule_set_assigment WHERE ruleset_id = @set; DELETE FROM adm.rule_set WHERE ruleset_id = @set", new Dictionary<string, object> { { "@set", setId } });
        }

        [Fact]
        public void MatchingCreatesARuleLoadsItAndSavesItsFocusEntity()
        {
            var entity = TestModel.LdmEntity();
            var name = "Matching " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var browser = _site.SignIn();
            var page = browser.Get("pagACInvest.aspx?tabid=780");
            Assert.Null(page.Failure);
            // Starts at 0 so finally can call DeleteRule even if creation fails before the id is
            // parsed.
            long ruleId = 0;
            try
            {
                var created = browser.Callback("pagACInvest.aspx?tabid=780", page, "cbkNewRule", "new", new Dictionary<string, string> { { "txtRuleName", name } });
                Assert.Null(created.Failure);
                // A successful answer is "0|" followed by the new id, for example "0|1234" gives
                // 1234; any other answer fails to parse.
                ruleId = long.Parse(Regex.Match(created.Body, "^0\\|(\\d+)$").Groups[1].Value);

                // The page is fetched again so the rule list contains the new rule and the
                // callback carries that state.
                page = browser.Get("pagACInvest.aspx?tabid=780");
                Assert.Contains(name, page.Body);
                var loaded = browser.Callback("pagACInvest.aspx?tabid=780", page, "contentCBP", "load~1",
                    new Dictionary<string, string> { { "grdRuleList", "{\"s\":[\"" + ruleId + "\"],\"f\":-1}" } });
                Assert.Null(loaded.Failure);
                Assert.Contains("Name: " + name, loaded.Body);

                page = browser.Get("pagACInvest.aspx?tabid=780");
                // The combo option's value is picked by the entity name it shows.
                var index = Regex.Match(page.Body, "<option value=\"(\\d+)\"[^>]*>\\s*" + Regex.Escape(entity.Item2) + "\\s*<").Groups[1].Value;
                var saved = browser.Callback("pagACInvest.aspx?tabid=780", page, "contentCBP", "save~1", new Dictionary<string, string> { { "cboEntity", index } });
                Assert.Null(saved.Failure);
                Assert.StartsWith("0|", saved.Body);

                // The enabled version's child rule must be the entity's Item3.
                Assert.Equal(entity.Item3, (string)Scalar("SELECT c.child_rule FROM adm.rules r JOIN adm.child_rules c ON c.parent_rule_id = r.rule_id WHERE r.master_rule_id = @id AND r.enabled = 1", ruleId));
            }
            finally
            {
                DeleteRule(ruleId);
            }
        }

        [Fact]
        public void MatchingManagerCreatesARuleForAnEntityWithAMatchKeyAndListsItUnderTheEntity()
        {
            var entity = TestModel.LdmEntity();
            var browser = _site.SignIn();
            var rule = CreateMatchingRuleWithKey(browser, entity);
            try
            {
                // The child rule with the lowest id under the enabled version must be the entity's
                // Item3.
                Assert.Equal(entity.Item3, (string)Scalar("SELECT c.child_rule FROM adm.rules r JOIN adm.child_rules c ON c.parent_rule_id = r.rule_id WHERE r.master_rule_id = @id AND r.enabled = 1 AND c.child_rule_id = (SELECT MIN(child_rule_id) FROM adm.child_rules WHERE parent_rule_id = r.rule_id)", rule.Item1));
                // The key added in the grid is saved as exactly one child named "...
                // MatchRuleChild 1".
                Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM adm.rules r JOIN adm.child_rules c ON c.parent_rule_id = r.rule_id WHERE r.master_rule_id = @id AND r.enabled = 1 AND c.child_rule LIKE '% MatchRuleChild 1'", rule.Item1)));

                // The entity's row of the rule tree, opened, lists the new rule.
                var page = browser.Get("pagACInvest.aspx?tabid=782");
                Assert.Null(page.Failure);
                // Takes the id of the EXPAND entry nearest before the entity's label. The
                // (?!EXPAND\|) guard forbids another EXPAND in between, so the id belongs to that
                // entity's node.
                var node = Regex.Match(page.Body, "EXPAND\\|(\\d+)&#39;(?:(?!EXPAND\\|).)*>" + Regex.Escape(entity.Item2) + "<", RegexOptions.Singleline).Groups[1].Value;
                var opened = browser.Callback("pagACInvest.aspx?tabid=782", page, "ruleTree", "EXPAND|" + node);
                Assert.Null(opened.Failure);
                // In the expanded tree, the entity's label must come before the rule's name.
                Assert.Matches(">" + Regex.Escape(entity.Item2) + "<[\\s\\S]*>" + Regex.Escape(rule.Item2) + "<", opened.Body);
            }
            finally
            {
                DeleteRule(rule.Item1);
            }
        }

        /// <summary>A bucket of the rule's entity as a matching run leaves it: two rows of one source, one key value.</summary>
        [Fact]
        public void MatchingManagerSummaryShowsTheBucketsOfTheRuleWithTheirKeyValueAndQuality()
        {
            var entity = TestModel.LdmEntity();
            var browser = _site.SignIn();
            var rule = CreateMatchingRuleWithKey(browser, entity);
            // The seed lies in [1000000, 2000000). Seed 1234567, for example, gives bucket
            // 9101234567 and ac ids 8201234567 and 8301234567. Offsets under 100000000 keep the
            // three id ranges apart.
            var seed = new Random().Next(1000000, 2000000);
            var rows = new Dictionary<string, object>
            {
                { "@bucket", 9100000000L + seed }, { "@rule", rule.Item1 }, { "@entity", entity.Item1 }, { "@ac1", 8200000000L + seed }, { "@ac2", 8300000000L + seed },
                { "@version", Convert.ToInt64(Scalar("SELECT rule_id FROM adm.rules WHERE master_rule_id = @id AND enabled = 1", rule.Item1)) },
                { "@attribute", Convert.ToInt64(Scalar("SELECT MAX(a.attribute_id) FROM mdm.[_attribute] a JOIN mdm.[_attribute_group] g ON g.attribute_group_id = a.attribute_group_id WHERE g.entity_id = @id", entity.Item1)) },
                { "@value", "KEY" + seed }
            };
            try
            {
                // The bucket refers to the master rule. Its key value and both matches refer to
                // the enabled version, and each ac id is linked to source row 1 or 2.
                Execute("INSERT INTO adm.bucket_no_hash (bucket_id, entity_id, matching_rule_id, garbage_bucket) VALUES (@bucket, @entity, @rule, 0); "
                    + "INSERT INTO adm.bucket_attribute_value (bucket_id, attribute_id, attribute_value, parent_rule_id, rule_id) VALUES (@bucket, @attribute, @value, @version, @version); "
                    + "INSERT INTO adm.match_no_hash (bucket_id, ac_id, parent_rule_id, rule_id, status_id, actioned, bucket_is_active) VALUES (@bucket, @ac1, @version, @version, 1, 0, 1); "
                    + "INSERT INTO adm.match_no_hash (bucket_id, ac_id, parent_rule_id, rule_id, status_id, actioned, bucket_is_active) VALUES (@bucket, @ac2, @version, @version, 1, 0, 1); "
                    + "INSERT INTO adm.mapping_link (source_entity_id, source_row_id, destination_entity_id, destination_row_id) VALUES (0, 1, @entity, @ac1); "
                    + "INSERT INTO adm.mapping_link (source_entity_id, source_row_id, destination_entity_id, destination_row_id) VALUES (0, 2, @entity, @ac2)", rows);

                // rule.Item3 is the page left by saving the key, so the summary view is asked for
                // with that page's state.
                var summary = browser.Callback("pagACInvest.aspx?tabid=782", rule.Item3, "contentCBP", "view~summary");

                Assert.Null(summary.Failure);
                // The bucket id, its key value and "Good Match" must appear in that order.
                Assert.Matches(">\\s*" + rows["@bucket"] + "\\s*<[\\s\\S]*>\\s*" + rows["@value"] + "\\s*<[\\s\\S]*>\\s*Good Match\\s*<", summary.Body);
            }
            finally
            {
                // Deletes in the reverse order of the inserts, before the rule itself is deleted.
                Execute("DELETE FROM adm.mapping_link WHERE destination_row_id IN (@ac1, @ac2); DELETE FROM adm.match_no_hash WHERE bucket_id = @bucket; "
                    + "DELETE FROM adm.bucket_attribute_value WHERE bucket_id = @bucket; DELETE FROM adm.bucket_no_hash WHERE bucket_id = @bucket", rows);
                DeleteRule(rule.Item1);
            }
        }

        /// <summary>
        /// Makes a matching rule for the entity in the matching manager, adds a match key on its first attribute in the
        /// setup view's key grid (a good match) and saves the rule: master rule id, name and the last page.
        /// </summary>
        internal static Tuple<long, string, Answer> CreateMatchingRuleWithKey(Browser browser, Tuple<long, string, string> entity)
        {
            // The add callback takes the entity's schema id along with the entity id.
            var schemaId = Scalar("SELECT schema_id FROM mdm.[_entity] WHERE entity_id = @id", entity.Item1);
            // The label of the entity's attribute with the highest id.
            var attribute = (string)Scalar("SELECT TOP 1 a.attribute_label FROM mdm.[_attribute] a JOIN mdm.[_attribute_group] g ON g.attribute_group_id = a.attribute_group_id WHERE g.entity_id = @id ORDER BY a.attribute_id DESC", entity.Item1);
            var name = "Manager " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var page = browser.Get("pagACInvest.aspx?tabid=782");
            Assert.Null(page.Failure);
            var created = browser.Callback("pagACInvest.aspx?tabid=782", page, "cbkAddMatchingRule", "sch~" + schemaId + "|ent~" + entity.Item1 + "|scope~-1|name~" + name);
            Assert.Null(created.Failure);
            // The answer carries "New Rule Id:|" followed by the id; without it the body becomes
            // the failure message.
            var id = Regex.Match(created.Body, "New Rule Id:\\|(\\d+)");
            Assert.True(id.Success, created.Body);
            var ruleId = long.Parse(id.Groups[1].Value);
            try
            {
                var setup = browser.Callback("pagACInvest.aspx?tabid=782", page, "contentCBP", "view~setup");
                Assert.Null(setup.Failure);
                // The grid's full postback name, ending in $grdMatchRules, is read from the setup
                // view's markup.
                var grid = Regex.Match(setup.Body, "name=\"([^\"]*\\$grdMatchRules)\"").Groups[1].Value;

                // ADDNEW opens the grid's new-row editor.
                var editing = browser.PostBack("pagACInvest.aspx?tabid=782", page, grid, "ADDNEW", new Dictionary<string, string>());
                Assert.Null(editing.Failure);
                // Finds the key grid's quality select and the value of its Good Match option; the
                // lazy match with the </select> guard keeps both inside one select.
                var quality = Regex.Match(editing.Body, "<select name=\"([^\"]*\\$grdMatchRules\\$[^\"]*)\"(?:(?!</select>).)*?<option value=\"(\\d+)\"[^>]*>\\s*Good Match", RegexOptions.Singleline);
                Assert.True(quality.Success, "the key grid shows no quality editor");
                // UPDATE commits the new key row with the attribute's label and the chosen
                // quality.
                var added = browser.PostBack("pagACInvest.aspx?tabid=782", editing, "grdMatchRules", "UPDATE",
                    new Dictionary<string, string> { { "btnDisplayAttributes", attribute }, { quality.Groups[1].Value, quality.Groups[2].Value } });
                Assert.Null(added.Failure);
                Assert.Contains(">" + attribute + "<", added.Body);

                // lhsCBP save~1 saves the rule with its new key.
                Assert.Null(browser.Callback("pagACInvest.aspx?tabid=782", added, "lhsCBP", "save~1").Failure);
                return Tuple.Create(ruleId, name, added);
            }
            catch
            {
                // The caller never receives the id on failure, so the rule made so far is deleted
                // here before the exception is rethrown.
                DeleteRule(ruleId);
                throw;
            }
        }

        /// <summary>
        /// A bucket of a matching rule as a matching run leaves it: two rows of data sources 1 and 2. The popup lists
        /// the source 1 row as the match to choose and the source 2 row among the others; its box ticked and Apply match
        /// mark it chosen.
        /// </summary>
        [Fact]
        public void ExceptionMatchingPopupListsTheRuleResultsOfASourceAndAppliesTheChosenMatch()
        {
            var seed = new Random().Next(1000000, 2000000);
            // The seed itself serves as the matching rule id, so no rule row needs to exist.
            var rows = new Dictionary<string, object> { { "@bucket", 9000000000L + seed }, { "@rule", seed }, { "@ac1", 8000000000L + seed }, { "@ac2", 8100000000L + seed } };
            // ac1 gets status 1 and source 1; ac2 gets status 2 and source 2.
            Execute("INSERT INTO adm.bucket_no_hash (bucket_id, entity_id, matching_rule_id, garbage_bucket) VALUES (@bucket, 0, @rule, 0); "
                + "INSERT INTO adm.match_no_hash (bucket_id, ac_id, parent_rule_id, rule_id, status_id, actioned, bucket_is_active) VALUES (@bucket, @ac1, @rule, @rule, 1, 0, 1); "
                + "INSERT INTO adm.match_no_hash (bucket_id, ac_id, parent_rule_id, rule_id, status_id, actioned, bucket_is_active) VALUES (@bucket, @ac2, @rule, @rule, 2, 0, 1); "
                + "INSERT INTO adm.row_source (ac_id, source_id) VALUES (@ac1, 1); INSERT INTO adm.row_source (ac_id, source_id) VALUES (@ac2, 2)", rows);
            try
            {
                // The popup is opened with the seed, which is the bucket's matching rule id.
                var path = "popExceptionMatchingDetail.aspx?parameterString=1|" + seed;
                // This Browser is not passed through SignIn before the Get.
                var browser = new Browser(_site);
                var page = browser.Get(path);
                Assert.Null(page.Failure);
                Assert.Matches(">\\s*" + rows["@ac1"] + "\\s*<[\\s\\S]*>\\s*Good Match\\s*<[\\s\\S]*>\\s*" + rows["@ac2"] + "\\s*<", page.Body);

                // The id of ac1's match row, whose actioned flag is read after Apply match.
                var matchId = Convert.ToInt64(Scalar("SELECT match_id FROM adm.match_no_hash WHERE ac_id = @id", rows["@ac1"]));
                // In headless Chromium: the row's box chooses it (the grid's callback), then Apply match saves it.
                using (var chromium = new Chromium(_site))
                {
                    chromium.SignIn();
                    chromium.Go(path);
                    // The data-old mark sits on the current grid before the box is clicked. A grid
                    // redrawn by the callback lacks the mark, so the wait below sees the new grid
                    // rather than the old one.
                    chromium.Run("var g=document.querySelector('[id$=_grdMatching]');g.setAttribute('data-old','1');g.querySelector('input[type=checkbox]').click();");
                    chromium.WaitFor(() => (bool)chromium.Run("var g=document.querySelector('[id$=_grdMatching]');return !g.hasAttribute('data-old')&&g.querySelector('input[type=checkbox]').checked;"));
                    chromium.Run("document.querySelector('input[value=\"Apply match\"]').click();");
                    // Polls until ac1's match row is marked actioned.
                    chromium.WaitFor(() => (bool)Scalar("SELECT actioned FROM adm.match_no_hash WHERE match_id = @id", matchId));
                }
            }
            finally
            {
                // Matches only the rows this test inserted under its seed-based ids.
                Execute("DELETE FROM adm.row_source WHERE ac_id IN (@ac1, @ac2); DELETE FROM adm.match_no_hash WHERE bucket_id = @bucket; DELETE FROM adm.bucket_no_hash WHERE bucket_id = @bucket", rows);
            }
        }

        /// <summary>
        /// Adds every dictionary entry as a parameter and runs the whole batch as one command on a
        /// new connection.
        /// </summary>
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
        internal static void DeleteRule(long masterRuleId)
        {
            // Its match keys are rules named after it ("<name> MatchRuleChild <n>").
            const string Rules = "SELECT rule_id FROM adm.rules WHERE master_rule_id = @id OR rule_name LIKE (SELECT TOP 1 rule_name FROM adm.rules WHERE master_rule_id = @id) + ' MatchRuleChild %'";
            // rules is deleted last because the Rules subquery reads it; deleting rules first
            // would leave the child_rules and rule_scopes deletes with nothing to match.
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var command = new SqlCommand("DELETE FROM adm.child_rules WHERE parent_rule_id IN (" + Rules + "); DELETE FROM adm.rule_scopes WHERE rule_id IN (" + Rules + "); DELETE FROM adm.rules WHERE rule_id IN (" + Rules + ")", connection))
            {
                // One @id serves every copy of the Rules subquery in the batch.
                command.Parameters.AddWithValue("@id", masterRuleId);
                command.ExecuteNonQuery();
            }
        }
    }
}
