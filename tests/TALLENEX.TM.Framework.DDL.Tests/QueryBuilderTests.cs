/*
 * Checks the text generated for queries and stored-procedure calls over the in-memory model,
 * comparing it character for character. Select queries are built from a focus entity and an
 * optional alias, then given criteria, a sort order, a row limit, related entities or a tag
 * filter. The output lists each column with its alias, then the FROM clause with any joins, then
 * WHERE and ORDER BY. Insert, update and delete statements call the procedures named in the
 * entity's extended properties. The remaining tests cover culture-independent numbers and the
 * requests the builders refuse.
 */
using System;
using System.Collections.Generic;
using TALLENEX.TM.Framework.DDL.QueryBuilder;
using TALLENEX.TM.Utilities.QueryBuilder;
using TALLENEX.TM.Utilities.QueryBuilder.Expression;
using Xunit;

namespace TALLENEX.TM.Framework.DDL.Tests
{
    public class QueryBuilderTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so every test gets its own model.
        /// </summary>
        private readonly MetadataModel _model = new MetadataModel();

        [Fact]
        public void SelectWithCriteriaSortAndTop()
        {
            var query = new SelectQueryExpression(_model.Customer, "c");
            // An OR groups two criteria on name and is written in parentheses. The quote in
            // O'Brien is doubled, and a null value becomes IS NULL.
            query.AddCriteria(new OR(
                new MatchCriteria(query.FocusEntity.GetColumn("name"), ComparisonOperatorType.Equals, "O'Brien"),
                new MatchCriteria(query.FocusEntity.GetColumn("name"), ComparisonOperatorType.Equals, null)));
            // The second criterion follows the first with AND, on its own line.
            query.AddCriteria(new MatchCriteria(query.FocusEntity, "ac_id", ComparisonOperatorType.IsGreaterThan, 10));
            query.AddSortOrder(_model.Customer.Attributes["name"].ToQueryAttribute(query.FocusEntity), SortOrderType.Descending);
            // A limit of 5 puts TOP 5 on the SELECT line.
            query.AddTopRowsRestriction(5);

            Assert.Equal(
                "SELECT TOP 5\r\n" +
                "    [c].[ac_id] [ac_id],\r\n" +
                "    [c].[name] [name]\r\n" +
                "FROM\r\n" +
                "    [ldm].[Customer] [c]\r\n" +
                "WHERE\r\n" +
                "    ([c].[name] = 'O''Brien' OR [c].[name] IS NULL)\r\n" +
                "    AND [c].[ac_id] > 10\r\n" +
                "ORDER BY\r\n" +
                "    [c].[name] DESC\r\n",
                query.ToString());
        }

        [Fact]
        public void RelatedEntityIsJoinedThroughItsRelationship()
        {
            var query = new SelectQueryExpression(_model.Order);
            // Without an alias, the entity name serves as the alias. The join pairs
            // Order.customer_id with Customer.ac_id, as set in the model's relationship.
            query.AddEntity(_model.Customer);

            Assert.Equal(
                "SELECT\r\n" +
                "    [Order].[order_id] [order_id],\r\n" +
                "    [Order].[customer_id] [customer_id],\r\n" +
                "    [Customer].[ac_id] [ac_id],\r\n" +
                "    [Customer].[name] [name]\r\n" +
                "FROM\r\n" +
                "    [ldm].[Order] [Order]\r\n" +
                "    INNER JOIN [ldm].[Customer] [Customer] ON [Order].[customer_id] = [Customer].[ac_id]\r\n",
                query.ToString());
        }

        [Fact]
        public void RelatedEntityIsJoinedUnderItsOwnAlias()
        {
            var query = new SelectQueryExpression(_model.Order);
            query.AddEntity(_model.Customer, "cu");

            Assert.EndsWith(
                "    [cu].[name] [name]\r\n" +
                "FROM\r\n" +
                "    [ldm].[Order] [Order]\r\n" +
                "    INNER JOIN [ldm].[Customer] [cu] ON [Order].[customer_id] = [cu].[ac_id]\r\n",
                query.ToString());
        }

        [Fact]
        public void TaggingFilterJoinsTheTagDataTable()
        {
            var query = new SelectQueryExpression(_model.Customer, "c");
            // Tag rule 5 joins adm.tag_data on the customer key ac_id and filters on its
            // tag_rule_id.
            query.AddFilteringByTaggingInformation(5);

            Assert.EndsWith(
                "FROM\r\n" +
                "    [ldm].[Customer] [c]\r\n" +
                "    INNER JOIN adm.tag_data [tag_data] ON [c].[ac_id] = tag_data.[ac_id]\r\n" +
                "WHERE\r\n" +
                "    [tag_data].[tag_rule_id] = 5\r\n",
                query.ToString());
        }

        [Fact]
        public void InsertUpdateAndDeleteCallTheEntityCommands()
        {
            // Statements join their lines with Environment.NewLine, whereas the select text above
            // is checked against \r\n.
            string nl = Environment.NewLine;
            var row = new Dictionary<string, string> { { "name", "O'Brien" } };

            // ac_id is absent from the row but is the identity key, so it is passed as an output
            // parameter and listed in OutputParameters.
            var insert = new InsertStatementExpression(_model.Customer, row);
            Assert.Equal("exec ldm.customer_insert" + nl + "@ac_id output," + nl + "@name='O''Brien'", insert.Statement);
            Assert.Equal(new[] { _model.Customer.Attributes["ac_id"] }, insert.OutputParameters);

            row["ac_id"] = "7";
            var update = new UpdateStatementExpression(_model.Customer, row);
            // The update call has no exec prefix and takes ac_id from the row as a bare number.
            Assert.Equal("ldm.customer_update" + nl + "@ac_id=7," + nl + "@name='O''Brien'", update.Statement);

            var delete = new DeleteStatementExpression(_model.Customer, "ac_id", 7);
            Assert.Equal("ldm.customer_delete" + nl + "@ac_id=7", delete.Statement);
        }

        [Fact]
        public void NumbersAreWrittenWithAPointInAnyCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 2.5m.ToString() gives "2,5", so the row value arrives with a comma.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var row = new Dictionary<string, string> { { "order_id", "7" }, { "customer_id", 2.5m.ToString() } };
                Assert.Contains("@customer_id=2.5", new InsertStatementExpression(_model.Order, row).Statement);
                Assert.Contains("@customer_id=2.5", new UpdateStatementExpression(_model.Order, row).Statement);
            }
            finally
            {
                // The culture is restored in finally, so later tests on this thread do not run
                // under de-DE.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MalformedRequestsAreRejected()
        {
            // Assert.Throws matches the exact exception type, so a subclass such as
            // ArgumentNullException would not satisfy these checks. The last check requires a
            // plain Exception.
            var query = new SelectQueryExpression(_model.Customer, "c");

            // A criterion on a column the entity does not have.
            Assert.Throws<ArgumentException>(() => new MatchCriteria(query.FocusEntity, "missing", ComparisonOperatorType.Equals, 1));
            // An alias already in the query.
            Assert.Throws<ArgumentException>(() => query.AddEntity(_model.Order, "c"));
            // Attributes of two entities in one select.
            Assert.Throws<Exception>(() => new SelectQueryExpression(
                new List<Attribute> { _model.Customer.Attributes["name"], _model.Order.Attributes["order_id"] }, "x"));
        }
    }
}
