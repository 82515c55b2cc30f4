using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// The data model the tests of the model, mapping, matching and composition screens work on, written to the metadata
    /// repository as the DDL objects store it, once: the ldm entity mm_security (its key "AC ID", isin and
    /// security_name in one field group) and, in the source schema mm_src, the entity mm_feed (isin_code, long_name).
    /// Adding an entity through the metadata managers would also create the functions of its history model, which the
    /// SQL Server stand-in does not support.
    /// </summary>
    public static class TestModel
    {
        // An entity with one field group named after it and the given fields: name, data type (Text 1, Number 2), mandatory.
        private const string AddEntity =
            "DECLARE @entity bigint, @group bigint, @attribute bigint "
            + "EXEC mdm.get_next_identifier NULL, @entity OUTPUT "
            + "INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@entity, 2) "
            + "INSERT INTO mdm.[_entity] (entity_id, entity_name, entity_label, entity_class_id, schema_id, enabled) "
            + "SELECT @entity, @name, @name, NULL, schema_id, 1 FROM mdm.[_schema] WHERE schema_name = @schema "
            + "EXEC mdm.get_next_identifier NULL, @group OUTPUT "
            + "INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@group, 3) "
            + "INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled) "
            + "VALUES (@group, @name, @name, @entity, 1, NULL, 1) ";

        private const string AddAttribute =
            "EXEC mdm.get_next_identifier NULL, @attribute OUTPUT "
            + "INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@attribute, 4) "
            + "INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId) "
            + "VALUES (@attribute, @a{0}, @a{0}, @t{0}, @group, @m{0}, {0}, 1, NULL) ";

        /// <summary>The ldm entity mm_security: id, label and name.</summary>
        public static Tuple<long, string, string> LdmEntity()
        {
            const string name = "mm_security";
            return Tuple.Create(Entity("ldm", name, "AC ID", 2, true, "isin", 1, false, "security_name", 1, false), name, name);
        }

        /// <summary>The entity mm_feed of the source schema mm_src: its id.</summary>
        public static long SourceEntity()
        {
            // A source schema: an object of type Schema (1) of the repository, of the schema type Source (3).
            Execute("IF NOT EXISTS (SELECT * FROM mdm.[_schema] WHERE schema_name = @schema) "
                    + "BEGIN "
                    + "DECLARE @id bigint, @type bigint "
                    + "EXEC mdm.get_next_identifier NULL, @id OUTPUT "
                    + "INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@id, 1) "
                    + "INSERT INTO mdm.[_schema] (schema_id, schema_name, schema_label, repository_id) "
                    + "SELECT @id, @schema, @schema, repository_id FROM mdm.[_repository] WHERE repository_name = 'GalveVo' "
                    + "EXEC mdm.get_next_identifier NULL, @type OUTPUT "
                    + "INSERT INTO mdm.[_schema_schema_type] (schema_schema_type_id, schema_id, schema_type_id) VALUES (@type, @id, 3) "
                    + "END", new object[] { "@schema", "mm_src" });
            return Entity("mm_src", "mm_feed", "isin_code", 1, false, "long_name", 1, false);
        }

        // The entity's id; the entity is written first when the schema does not hold it. Fields come as name, type, mandatory.
        private static long Entity(string schema, string name, params object[] fields)
        {
            const string Find = "SELECT e.entity_id FROM mdm.[_entity] e JOIN mdm.[_schema] s ON s.schema_id = e.schema_id WHERE s.schema_name = @schema AND e.entity_name = @name";
            var parameters = new object[] { "@schema", schema, "@name", name };
            var id = Scalar(Find, parameters);
            if (id != null)
            {
                return Convert.ToInt64(id);
            }
            var sql = AddEntity;
            var all = new object[parameters.Length + fields.Length * 2];
            parameters.CopyTo(all, 0);
            for (var i = 0; i < fields.Length / 3; i++)
            {
                sql += string.Format(AddAttribute, i);
                all[parameters.Length + i * 6] = "@a" + i;
                all[parameters.Length + i * 6 + 1] = fields[i * 3];
                all[parameters.Length + i * 6 + 2] = "@t" + i;
                all[parameters.Length + i * 6 + 3] = fields[i * 3 + 1];
                all[parameters.Length + i * 6 + 4] = "@m" + i;
                all[parameters.Length + i * 6 + 5] = fields[i * 3 + 2];
            }
            Execute(sql, all);
            return Convert.ToInt64(Scalar(Find, parameters));
        }

        /// <summary>
        /// Enters a new ldm entity with the given fields (text, or "name:i" of the i-th data type offered, 3 Boolean) on the
        /// Extensibility tab as a user does, so the metadata managers make its tables, views and history model; its id. The
        /// label's blanks become underscores in its name.
        /// </summary>
        public static long CreateLdmEntity(Browser browser, string label, params string[] fields)
        {
            return CreateEntity(browser, "ldm", label, fields);
        }

        /// <summary>
        /// Enters a new entity with the given fields in the schema chosen on the Extensibility tab (the tab keeps the
        /// schema chosen last, so the list is reloaded for it), as CreateLdmEntity does in ldm; its id.
        /// </summary>
        public static long CreateEntity(Browser browser, string schemaName, string label, params string[] fields)
        {
            const string path = "pagACInvest.aspx?tabid=2000";
            var page = browser.Get(path);
            var schema = new Dictionary<string, string> { { Browser.FieldName(page, "cboSchema"), Browser.Option(page, "cboSchema", schemaName) } };
            Assert.Null(browser.Callback(path, page, "TlCbPnl", "reload~1", schema).Failure);
            var editing = browser.Callback(path, page, "TlCbPnl", "newEntity~1", schema);
            var updated = browser.Callback(path, page, "Tl", "UPDATE", editing, new Dictionary<string, string>(schema) { { "DXEditor0", label } });
            Assert.Null(updated.Failure);
            // The entity as the site stored it; on a busy machine the test waits for it (up to two minutes) before it
            // gives up with the tree's answer.
            const string Find = "SELECT e.entity_id FROM mdm.[_entity] e JOIN mdm.[_schema] s ON s.schema_id = e.schema_id WHERE s.schema_name = @schema AND e.entity_label = @label";
            var found = new object[] { "@schema", schemaName, "@label", label };
            var entity = Convert.ToInt64(Scalar(Find, found));
            for (var waited = 0; entity == 0 && waited < 120; waited++)
            {
                System.Threading.Thread.Sleep(1000);
                entity = Convert.ToInt64(Scalar(Find, found));
            }
            Assert.True(entity != 0, "The site made no entity " + label + ": " + updated.Body);
            var focused = new Dictionary<string, string>(schema) { { Browser.FieldName(page, "Tl"), "{\"s\":[],\"f\":\"" + entity + "\"}" } };
            var grid = browser.Callback(path, page, "TlCbPnl", "loadattributes~1", focused);
            var gv = Browser.FieldName(grid, "Gv");
            foreach (var field in fields)
            {
                // Gv's editors are its columns after the command column; a list posts the index of its item: the entity's
                // only field group, the first data type (Text) unless the field names another.
                var parts = field.Split(':');
                var form = browser.Callback(path, page, gv, "ADDNEW", grid, focused);
                grid = browser.Callback(path, page, gv, "UPDATE", form, new Dictionary<string, string>(focused)
                {
                    { "DXEditor1", parts[0] }, { "DXEditor2", "0" }, { "DXEditor3", parts.Length > 1 ? parts[1] : "0" }, { "DXEditor4", "100" }, { "DXEditor9", "on" }
                });
                Assert.Contains(parts[0], grid.Body);
            }
            Assert.Equal("0|0", browser.Callback(path, page, "Cb", "Save", grid, focused).Body);
            return entity;
        }

        private static void Execute(string sql, object[] parameters)
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var command = UiSiteFixture.Command(connection, sql, parameters))
            {
                command.ExecuteNonQuery();
            }
        }

        private static object Scalar(string sql, object[] parameters)
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var command = UiSiteFixture.Command(connection, sql, parameters))
            {
                return command.ExecuteScalar();
            }
        }

    }
}
