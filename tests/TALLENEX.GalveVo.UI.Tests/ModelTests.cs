/*
 * The tests drive the model screens through the shared fixture's signed-in browser. Each one loads
 * a tab by its tabid, replays the grid, tree or panel callbacks and postbacks that a user's clicks
 * would send (ADDNEW, UPDATE, EXPAND, SHOWDETAIL and others), and then checks the returned markup
 * and the database. Metadata the screens need is written straight into the mdm tables by the SQL
 * helpers at the end, with ids taken from mdm.get_next_identifier. Names get a GUID slice, so
 * reruns on the same database don't collide. Rows a test adds are deleted in its finally block,
 * children before the rows they point at.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>The model screens: the data model (ldm schema), lookups and tags.</summary>
    [Collection("UI site")]
    public class ModelTests
    {
        /// <summary>
        /// The fixture shared by the "UI site" collection; it supplies the signed-in browser and
        /// the user name that the role rows are keyed on.
        /// </summary>
        private readonly UiSiteFixture _site;

        public ModelTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// Puts the attribute finder control on an otherwise unused tab through a ui_tab_control
        /// row. The regex then requires a cell reading ldm right after the closing link of a row
        /// inside the tree's main table. Singleline lets .* run across line breaks in the markup.
        /// </summary>
        [Fact]
        public void AttributeFinderShowsTheLdmSchemaAsItsRoot()
        {
            const int tab = 99140;
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                try
                {
                    // This row is what places the control on the tab, in position Main at order 0.
                    // The finally removes it even when an assertion fails, so no tab row outlives
                    // the test.
                    UiSiteFixture.Execute(connection, "INSERT INTO adm.ui_tab_control (tabid, control, tab_pos, control_order) VALUES (@tab, '~/UserControls/ctlAttributeFinder.ascx', 'Main', 0)", "@tab", tab);
                    var page = _site.SignIn().Get("pagACInvest.aspx?tabid=" + tab);

                    // Failure is checked before the body, so a page that failed to render is
                    // reported as such rather than as a regex mismatch.
                    Assert.Null(page.Failure);
                    Assert.Matches(new Regex("treLDM_DXMainTable.*</a> </td><td[^>]*>ldm</td>", RegexOptions.Singleline), page.Body);
                }
                finally
                {
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.ui_tab_control WHERE tabid = @tab", "@tab", tab);
                }
            }
        }

        /// <summary>The attribute finder's ldm root opens to the ldm entities, and an entity to its attributes.</summary>
        [Fact]
        public void AttributeFinderOpensTheLdmRootToItsEntitiesAndAnEntityToItsAttributes()
        {
            const int tab = 99141;
            var entity = TestModel.LdmEntity();
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                try
                {
                    UiSiteFixture.Execute(connection, "INSERT INTO adm.ui_tab_control (tabid, control, tab_pos, control_order) VALUES (@tab, '~/UserControls/ctlAttributeFinder.ascx', 'Main', 0)", "@tab", tab);
                    var path = "pagACInvest.aspx?tabid=" + tab;
                    var browser = _site.SignIn();
                    var page = browser.Get(path);
                    // The first EXPAND|<digits> command in the page is taken as the ldm root's
                    // key. If nothing matches, Groups[1].Value is an empty string, and the
                    // postback below then sends a bare "EXPAND|".
                    var root = Regex.Match(page.Body, "EXPAND\\|(\\d+)").Groups[1].Value;

                    // Expanding the root posts the tree's own event target and argument with no
                    // extra form fields. The entity's Item3 must then appear as the full text of a
                    // cell.
                    var entities = browser.PostBack(path, page, "treLDM", "EXPAND|" + root, new Dictionary<string, string>());
                    Assert.Null(entities.Failure);
                    Assert.Matches(">" + entity.Item3 + "</td>", entities.Body);

                    // This postback is built from the entities answer, not from the first page, so
                    // the tree's state already holds the expanded root. The entity's node key is
                    // its Item1.
                    var attributes = browser.PostBack(path, entities, "treLDM", "EXPAND|" + entity.Item1, new Dictionary<string, string>());
                    Assert.Null(attributes.Failure);
                    Assert.Matches(">security_name</td>", attributes.Body);
                }
                finally
                {
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.ui_tab_control WHERE tabid = @tab", "@tab", tab);
                }
            }
        }

        /// <summary>
        /// The data model tree lists the ldm entities and field groups; focusing an entity loads its fields into the
        /// grid. The entity is written to the metadata repository as the DDL objects store one.
        /// </summary>
        [Fact]
        public void ExtensibilityShowsTheFieldsOfTheFocusedEntity()
        {
            const string path = "pagACInvest.aspx?tabid=2000";
            var name = "ext" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // The entity is written before the try: if AddLdmEntity throws, there is nothing
                // to delete. Once it has returned, the finally always removes it.
                var entity = AddLdmEntity(connection, name);
                try
                {
                    var browser = _site.SignIn();
                    var page = browser.Get(path);
                    Assert.Null(page.Failure);
                    // Before any focus, the tree shows the entity's name but the grid does not yet
                    // show its field label. This is what makes the check after the callback
                    // meaningful.
                    Assert.Contains(name, page.Body);
                    Assert.DoesNotContain("Country code", page.Body);

                    // The panel callback loadattributes~1 carries the tree's state field Tl as
                    // JSON, with the entity id under "f". The grid is expected to come back filled
                    // with that entity's fields.
                    var focused = browser.Callback(path, page, "TlCbPnl", "loadattributes~1",
                        new Dictionary<string, string> { { "Tl", "{\"s\":[],\"f\":\"" + entity + "\"}" } });

                    Assert.Matches(">\\s*Country code\\s*<", focused.Body);
                }
                finally
                {
                    DeleteLdmEntity(connection, entity);
                }
            }
        }

        /// <summary>
        /// A new entity entered in the data model tree gets its tables in the physical schema, its view in the ldm schema
        /// and its history model (tables, views, functions and save procedures) in the history schema.
        /// </summary>
        [Fact]
        public void ExtensibilityCreatesAnEntityWithItsTablesAndHistory()
        {
            const string path = "pagACInvest.aspx?tabid=2000";
            var label = "New entity " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The expected object name is the label with each blank replaced by an underscore. For
            // example, "New entity 1a2b3c4d" gives [ldm].[New_entity_1a2b3c4d].
            var name = label.Replace(' ', '_');
            var browser = _site.SignIn();
            var page = browser.Get(path);
            Assert.Null(page.Failure);
            // The schema box's posted name is looked up in the page, not hard-coded, and the same
            // field travels with both callbacks. newEntity~1 opens the tree's edit row, and UPDATE
            // saves it with the label in DXEditor0.
            var schema = new Dictionary<string, string> { { Browser.FieldName(page, "cboSchema"), "ldm" } };
            var editing = browser.Callback(path, page, "TlCbPnl", "newEntity~1", schema);
            var saved = browser.Callback(path, page, "Tl", "UPDATE", editing, new Dictionary<string, string>(schema) { { "DXEditor0", label } });

            Assert.Null(saved.Failure);
            Assert.Contains(label, saved.Body);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // COUNT(*) on an empty view or table gives 0, while a missing object makes the
                // query throw. So each of these two lines shows that the object exists.
                Assert.Equal(0, Scalar(connection, "SELECT COUNT(*) FROM [ldm].[" + name + "]"));
                Assert.Equal(0, Scalar(connection, "SELECT COUNT(*) FROM [ldm_hdm].[" + name + "_#history_delta]"));
                // A SELECT with no FROM yields one row: 1 when OBJECT_ID finds the save procedure,
                // 0 when it does not.
                Assert.Equal(1, Scalar(connection, "SELECT COUNT(*) WHERE OBJECT_ID(@name) IS NOT NULL", "@name", "ldm_hdm." + name + "_save_history"));
            }
        }

        /// <summary>A field added to an entity's grid and saved becomes a column of the entity's view, named as the label with underscores for blanks.</summary>
        [Fact]
        public void ExtensibilitySavesANewFieldIntoTheEntitysTables()
        {
            var label = "Field entity " + Guid.NewGuid().ToString("N").Substring(0, 8);
            TestModel.CreateLdmEntity(_site.SignIn(), label, "Issuer name");

            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // COUNT of a named column fails unless that column exists. It counts only non-null
                // values, so the new entity's empty view gives 0.
                Assert.Equal(0, Scalar(connection, "SELECT COUNT([Issuer_name]) FROM [ldm].[" + label.Replace(' ', '_') + "]"));
            }
        }

        /// <summary>
        /// On the extended attributes tab, choosing the ldm schema lists its entities, and choosing an entity lists its
        /// field groups (the entity's items came with a callback, so the entity box posts its value with its item).
        /// </summary>
        [Fact]
        public void ExtendedAttributesListTheFieldGroupsOfTheChosenEntity()
        {
            const string path = "pagACInvest.aspx?tabid=2001";
            var entity = TestModel.LdmEntity();
            var browser = _site.SignIn();
            var page = browser.Get(path);
            Assert.Null(page.Failure);
            // The schema box is posted with the option value that stands for ldm. cbkEntityRefresh
            // then answers with the entity box's items.
            var schema = new Dictionary<string, string> { { Browser.FieldName(page, "SchemaCombo"), Browser.Option(page, "SchemaCombo", "ldm") } };
            var entities = browser.Callback(path, page, "cbkEntityRefresh", "ldm", schema);

            // The entity box is posted twice: its text item, found in the entities answer, and its
            // $VI field carrying the entity id.
            var chosen = new Dictionary<string, string>(schema) { { Browser.FieldName(page, "EntityCombo"), Browser.Option(entities, "EntityCombo", entity.Item2) }, { Browser.FieldName(page, "EntityCombo$VI"), entity.Item1.ToString() } };
            var groups = browser.Callback(path, page, "cbkAttrGroupRefresh", entity.Item1.ToString(), chosen);

            // The result is not used. This call is the test's one check on the groups answer: it
            // looks up the entity's group label, Item3, among AttrGroupCombo's options.
            Browser.Option(groups, "AttrGroupCombo", entity.Item3);
        }

        [Fact]
        public void LookupAdminAddsALookupToTheLdmSchema()
        {
            const string path = "pagACInvest.aspx?tabid=1100";
            var name = "Lookup " + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                try
                {
                    // "Lookup.Create" is granted to the administrators (role 1).
                    UiSiteFixture.Execute(connection, "INSERT INTO adm.ui_user_role (roleid, username) VALUES (1, @user)", "@user", _site.UserName);
                    // Sign-in comes after the role row is inserted, so the session starts with the
                    // administrators' role.
                    var browser = _site.SignIn();
                    var page = browser.Get(path);
                    Assert.Null(page.Failure);

                    // ADDNEW opens the grid's new-row form. UPDATE posts that form back with the
                    // lookup's name in DXEditor1.
                    var form = browser.Callback(path, page, "Gv", "ADDNEW");
                    var saved = browser.Callback(path, page, "Gv", "UPDATE", form, new Dictionary<string, string> { { "DXEditor1", name } });

                    Assert.Contains(name, saved.Body);
                    // The lookup must be saved under the ldm schema, joined through schema_Id, not
                    // merely listed in the grid.
                    Assert.Equal(1, Scalar(connection, "SELECT COUNT(*) FROM mdm.[_attribute_lookup] l INNER JOIN mdm.[_schema] s ON s.schema_id = l.schema_Id "
                                                     + "WHERE l.lookupName = @name AND s.schema_name = 'ldm'", "@name", name));
                }
                finally
                {
                    // The lookup's _object row is found through the lookup row, so it is deleted
                    // first. The lookup and then the role row follow.
                    UiSiteFixture.Execute(connection, "DELETE FROM mdm.[_object] WHERE object_id IN (SELECT attributeLookupId FROM mdm.[_attribute_lookup] WHERE lookupName = @name)", "@name", name);
                    UiSiteFixture.Execute(connection, "DELETE FROM mdm.[_attribute_lookup] WHERE lookupName = @name", "@name", name);
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.ui_user_role WHERE username = @user", "@user", _site.UserName);
                }
            }
        }

        [Fact]
        public void TagTypesAddsATagTypeAndATagOfThatType()
        {
            const string path = "pagACInvest.aspx?tabid=1200";
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            var typeName = "Type " + suffix;
            var label = "Tag " + suffix;
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                try
                {
                    var browser = _site.SignIn();
                    var page = browser.Get(path);
                    Assert.Null(page.Failure);
                    // The type grid (TTGv) takes the new type's name in DXEditor1. The answer has
                    // to show it.
                    var typeForm = browser.Callback(path, page, "TTGv", "ADDNEW");
                    Assert.Contains(typeName, browser.Callback(path, page, "TTGv", "UPDATE", typeForm, new Dictionary<string, string> { { "DXEditor1", typeName } }).Body);

                    // The tag's edit form (ctlTagData) offers the tag types by their name.
                    page = browser.Get(path);
                    // The page is fetched afresh just before this line, so the tag grid's edit
                    // form is built after the new type exists and can offer it.
                    var tagForm = browser.Callback(path, page, "TGv", "ADDNEW");
                    // The type's option value is read from the first option whose text is the type
                    // name, blanks allowed around it.
                    var type = Regex.Match(tagForm.Body, "<option value=\"(\\d+)\">\\s*" + typeName + "\\s*<").Groups[1].Value;
                    var saved = browser.Callback(path, page, "TGv", "UPDATE", tagForm,
                        new Dictionary<string, string> { { "txtTagLabel", label }, { "cmbTagTypes", type }, { "tbTagData", "EU" } });

                    Assert.Contains(label, saved.Body);
                    Assert.Equal(1, Scalar(connection, "SELECT COUNT(*) FROM adm.tag t INNER JOIN adm.tag_type tt ON tt.tag_type_id = t.tag_type_id "
                                                     + "WHERE t.tag_label = @label AND t.tag_data = 'EU' AND tt.tag_type_name = @type", "@label", label, "@type", typeName));
                }
                finally
                {
                    // Tag rows point at their type through tag_type_id, so the tag is deleted
                    // before its type.
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.tag WHERE tag_label = @label", "@label", label);
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.tag_type WHERE tag_type_name = @name", "@name", typeName);
                }
            }
        }

        /// <summary>
        /// A vendor lookup's value is mapped to a value of a system (ldm) lookup: the vendor lookup's row is expanded, the
        /// system lookup chosen, and the value row edited with the system value.
        /// </summary>
        [Fact]
        public void LookupMappingMapsAVendorValueToASystemValue()
        {
            const string path = "pagACInvest.aspx?tabid=1110";
            var name = "map" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // Two ldm lookups with one value each: the vendor one (USD) and the system one
                // (DOL) that its value is mapped to.
                var vendor = AddLdmLookup(connection, name + "v", "USD", "US dollar");
                var system = AddLdmLookup(connection, name + "s", "DOL", "Dollar");
                try
                {
                    var browser = _site.SignIn();
                    var page = browser.Get(path);
                    Assert.Null(page.Failure);
                    var schema = new Dictionary<string, string> { { Browser.FieldName(page, "SchCbo"), Browser.Option(page, "SchCbo", "ldm") } };
                    // The panel callback takes the schema id from mdm.[_schema]. It answers with
                    // the lookups grid for that schema.
                    var lookups = browser.Callback(path, page, "CbPnl", "SchemaSelected~" + Scalar(connection, "SELECT schema_id FROM mdm.[_schema] WHERE schema_name = @name", "@name", "ldm"), schema);
                    // Finds the SHOWDETAIL row index of the vendor lookup's row. The tempered
                    // (?!</tr>) token stops the match at the end of a row, so the index and the
                    // name come from the same row.
                    var row = Regex.Match(lookups.Body, "SHOWDETAIL\\|(\\d+)(?:(?!</tr>).)*>\\s*" + name + "v\\s*<", RegexOptions.Singleline).Groups[1].Value;

                    var expanded = browser.Callback(path, page, "Gv", "SHOWDETAIL|" + row, schema);
                    Assert.Contains("USD - US dollar", expanded.Body);
                    // The values panel sits inside the expanded detail, so its posted name is read
                    // from the expanded answer. This callback makes the system lookup the mapping
                    // target.
                    browser.Callback(path, page, Browser.FieldName(expanded, "ValCbPnl"), "SysLookupSelected~" + system, expanded, schema);
                    var values = Browser.FieldName(expanded, "ValGv");
                    // STARTEDIT|0 opens the first value row, the vendor lookup's only value.
                    var form = browser.Callback(path, page, values, "STARTEDIT|0", expanded, schema);
                    // The outer grid's state input is posted back with the edit. DXEditor3 carries
                    // the option value of "DOL - Dollar".
                    var fields = new Dictionary<string, string>(schema) { { Browser.FieldName(expanded, "Gv"), Input(expanded, "Gv") }, { "DXEditor3", Browser.Option(form, "DXEditor3", "DOL - Dollar") } };
                    var saved = browser.Callback(path, page, values, "UPDATE", form, fields);

                    Assert.Contains("DOL - Dollar", saved.Body);
                    // The mapping must exist as a _lookup_domain row joining a value of the vendor
                    // lookup to a value of the system lookup.
                    Assert.Equal(1, Scalar(connection, "SELECT COUNT(*) FROM mdm.[_lookup_domain] d "
                                                     + "INNER JOIN mdm.[_lookup_value] v ON v.lookupValueId = d.VendorLookupValueId AND v.attributeLookupId = @vendor "
                                                     + "INNER JOIN mdm.[_lookup_value] s ON s.lookupValueId = d.SystemLookupValueId AND s.attributeLookupId = @system",
                                                     "@vendor", vendor, "@system", system));
                }
                finally
                {
                    // Domain rows refer to the vendor's values, so they and their _object rows are
                    // deleted before DeleteLookup removes the values.
                    UiSiteFixture.Execute(connection, "DELETE FROM mdm.[_object] WHERE object_id IN (SELECT LookupDomainId FROM mdm.[_lookup_domain] WHERE VendorLookupValueId IN (SELECT lookupValueId FROM mdm.[_lookup_value] WHERE attributeLookupId = @vendor)) "
                                        + "DELETE FROM mdm.[_lookup_domain] WHERE VendorLookupValueId IN (SELECT lookupValueId FROM mdm.[_lookup_value] WHERE attributeLookupId = @vendor)", "@vendor", vendor);
                    DeleteLookup(connection, vendor);
                    DeleteLookup(connection, system);
                }
            }
        }

        /// <summary>
        /// A tag rule after mapping (rule type 33) is saved for an ldm entity through ctlTagRule in the grid's edit form.
        /// The other two rule screens (after import, 32; for distribution, 37) take the same path over other entities.
        /// </summary>
        [Fact]
        public void TagPostMappingSavesARuleForAnLdmEntity()
        {
            const string path = "pagACInvest.aspx?tabid=1220";
            var name = "tag" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // The entity and a tag type with one tag all share the test's name. The edit
                // form's entity and tag boxes are then matched by that name.
                var entity = AddLdmEntity(connection, name);
                UiSiteFixture.Execute(connection, "INSERT INTO adm.tag_type (tag_type_name, locked) VALUES (@name, 0) "
                                    + "INSERT INTO adm.tag (tag_type_id, tag_label, tag_data) SELECT tag_type_id, @name, 'x' FROM adm.tag_type WHERE tag_type_name = @name", "@name", name);
                try
                {
                    var browser = _site.SignIn();
                    var page = browser.Get(path);
                    Assert.Null(page.Failure);
                    // The grid's new-row form hosts the tag rule control. Its boxes are posted
                    // with option values found in that form.
                    var form = browser.Callback(path, page, "ASPxGridView1", "ADDNEW");
                    var saved = browser.Callback(path, page, "ASPxGridView1", "UPDATE", form, new Dictionary<string, string>
                    {
                        { "cmbEntities", Browser.Option(form, "cmbEntities", "ldm." + name) },
                        { "cmbTags", Browser.Option(form, "cmbTags", name) },
                        { "whereClause", "country_code = 'DE'" },
                        { "activeCheckBox", "on" },
                    });

                    Assert.Contains("ldm." + name, saved.Body);
                    // Inside the SQL literal, ''DE'' stands for 'DE'. LIKE with % on both sides
                    // accepts the clause with any text around it.
                    Assert.Equal(1, Scalar(connection, "SELECT COUNT(*) FROM adm.tag_rule r INNER JOIN adm.tag t ON t.tag_id = r.tag_id "
                                                     + "WHERE r.entity_name = @entity AND t.tag_label = @name AND r.rule_type_id = 33 AND r.where_clause LIKE '%country_code = ''DE''%'",
                                                     "@entity", "ldm." + name, "@name", name));
                }
                finally
                {
                    // Deleted in dependency order: the rule (which points at the tag), then the
                    // tag, then its type, then the entity.
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.tag_rule WHERE entity_name = @entity", "@entity", "ldm." + name);
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.tag WHERE tag_label = @name DELETE FROM adm.tag_type WHERE tag_type_name = @name", "@name", name);
                    DeleteLdmEntity(connection, entity);
                }
            }
        }

        /// <summary>Writes an ldm entity with one field group and one text field "Country code" as the DDL objects store one; its id.</summary>
        private static long AddLdmEntity(SqlConnection connection, string name)
        {
            // Three ids come from mdm.get_next_identifier. Each row also gets its mdm.[_object]
            // row, with object types 2, 3 and 4 for entity, group and attribute. The entity is
            // placed in the ldm schema by a SELECT from mdm.[_schema]. The last SELECT hands the
            // entity id back through Scalar.
            return Scalar(connection,
                "DECLARE @entity bigint, @group bigint, @attribute bigint "
                + "EXEC mdm.get_next_identifier NULL, @entity OUTPUT "
                + "EXEC mdm.get_next_identifier NULL, @group OUTPUT "
                + "EXEC mdm.get_next_identifier NULL, @attribute OUTPUT "
                + "INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@entity, 2) "
                + "INSERT INTO mdm.[_entity] (entity_id, entity_name, entity_label, entity_class_id, schema_id, enabled) "
                + "SELECT @entity, @name, @name, NULL, schema_id, 1 FROM mdm.[_schema] WHERE schema_name = 'ldm' "
                + "INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@group, 3) "
                + "INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled) "
                + "VALUES (@group, @name, @name, @entity, 0, NULL, 1) "
                + "INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@attribute, 4) "
                + "INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId) "
                + "VALUES (@attribute, 'country_code', 'Country code', 1, @group, 0, 0, 1, NULL) "
                + "SELECT @entity", "@name", name);
        }

        /// <summary>Writes an ldm lookup with one value as the DDL objects store one; its id.</summary>
        internal static long AddLdmLookup(SqlConnection connection, string name, string code, string text)
        {
            // Object types 6 and 7 register the lookup and its value. The value's text and code
            // are what the screens show as "code - text", for example "USD - US dollar".
            return Scalar(connection,
                "DECLARE @lookup bigint, @value bigint "
                + "EXEC mdm.get_next_identifier NULL, @lookup OUTPUT "
                + "EXEC mdm.get_next_identifier NULL, @value OUTPUT "
                + "INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@lookup, 6) "
                + "INSERT INTO mdm.[_attribute_lookup] (attributeLookupId, lookupName, schema_Id) SELECT @lookup, @name, schema_id FROM mdm.[_schema] WHERE schema_name = 'ldm' "
                + "INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@value, 7) "
                + "INSERT INTO mdm.[_lookup_value] (lookupValueId, lookupValue, lookupCode, attributeLookupId) VALUES (@value, @text, @code, @lookup) "
                + "SELECT @lookup", "@name", name, "@code", code, "@text", text);
        }

        /// <summary>
        /// The _object rows of the lookup and of its values go first, while the values still exist
        /// for the subquery. The values follow, then the lookup.
        /// </summary>
        internal static void DeleteLookup(SqlConnection connection, long lookup)
        {
            UiSiteFixture.Execute(connection, "DELETE FROM mdm.[_object] WHERE object_id = @lookup OR object_id IN (SELECT lookupValueId FROM mdm.[_lookup_value] WHERE attributeLookupId = @lookup) "
                                + "DELETE FROM mdm.[_lookup_value] WHERE attributeLookupId = @lookup "
                                + "DELETE FROM mdm.[_attribute_lookup] WHERE attributeLookupId = @lookup", "@lookup", lookup);
        }

        /// <summary>The value of the input (e.g. a grid's state) of the control with the given id in the answer.</summary>
        private static string Input(Answer answer, string id)
        {
            // Matches the input whose name ends in "$" plus the id. Its value attribute is
            // HTML-decoded, because grid state held in markup is entity-encoded. No match yields
            // an empty string.
            var input = Regex.Match(answer.Body, "<input[^>]*name=\"[^\"]*\\$" + id + "\"[^>]*>").Value;
            return System.Net.WebUtility.HtmlDecode(Regex.Match(input, "value=\"([^\"]*)\"").Groups[1].Value);
        }

        private static void DeleteLdmEntity(SqlConnection connection, long entity)
        {
            // The _object rows are deleted first, because their subqueries read the group and
            // attribute rows that the later statements remove. Attributes then go before their
            // group, and the group before the entity.
            UiSiteFixture.Execute(connection, "DELETE FROM mdm.[_object] WHERE object_id = @entity "
                                + "OR object_id IN (SELECT attribute_group_id FROM mdm.[_attribute_group] WHERE entity_id = @entity) "
                                + "OR object_id IN (SELECT a.attribute_id FROM mdm.[_attribute] a INNER JOIN mdm.[_attribute_group] g ON g.attribute_group_id = a.attribute_group_id WHERE g.entity_id = @entity) "
                                + "DELETE FROM mdm.[_attribute] WHERE attribute_group_id IN (SELECT attribute_group_id FROM mdm.[_attribute_group] WHERE entity_id = @entity) "
                                + "DELETE FROM mdm.[_attribute_group] WHERE entity_id = @entity "
                                + "DELETE FROM mdm.[_entity] WHERE entity_id = @entity", "@entity", entity);
        }

        private static int Scalar(SqlConnection connection, string sql, params object[] parameters)
        {
            // The first column of the first row, converted to int. This is why the assertions
            // compare counts with int literals.
            return Convert.ToInt32(UiSiteFixture.Scalar(connection, sql, parameters));
        }

        /// <summary>A command with its parameters given as name, value, name, value...</summary>
    }
}
