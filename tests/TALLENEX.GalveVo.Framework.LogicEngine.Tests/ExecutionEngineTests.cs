/*
 * Each test builds an engine through EngineFactory over the built-in rules plus the rules it
 * declares. It then runs one rule, by name or as a RuleEntry call tree, and checks the result.
 * Call and Static build those trees from rule calls and literal parameters. Only the bucket test
 * needs a reachable database: it seeds rows through the default connection string and deletes them
 * in a finally block, so repeated runs start from the same rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using Xunit;

namespace TALLENEX.GalveVo.Framework.LogicEngine.Tests
{
    public class ExecutionEngineTests
    {
        [Theory]
        [InlineData("abc", "ABC")]
        [InlineData("xyz", "Abc")]
        public void ConditionalRuleRunsTheBranchItsConditionChooses(string other, string expected)
        {
            // The children are taken in order: the condition, the branch taken when it holds, and
            // the branch taken otherwise. For "abc" = "abc" the engine runs Uppercase on "abc" and
            // gives "ABC". For "abc" = "xyz" it runs Capitalize and gives "Abc".
            var conditional = new LogicRule(0, "UpperWhenSame", ResultType.String, RuleType.ConditionalRule,
                new List<IRuleChild> { new RuleChild("CompareText"), new RuleChild("Uppercase"), new RuleChild("Capitalize") },
                null, "Test", "", false, null, null, null, true, 0);
            var engine = EngineFactory.Create(
                conditional,
                EngineFactory.BuiltIn("CompareText", ResultType.Logical),
                EngineFactory.BuiltIn("Uppercase", ResultType.String),
                EngineFactory.BuiltIn("Capitalize", ResultType.String));

            Assert.Equal(expected, engine.Execute("UpperWhenSame", new List<object> { "abc", "=", other }));
        }

        [Theory]
        [InlineData("12", "HIGH")]
        [InlineData("8", "LOW")]
        public void ConditionalChainReadBackFromItsChildrenRunsTrueOrDefaultLimb(string price, string expected)
        {
            // The chain is built in memory, stored as a LogicRule and read back, so the test
            // covers both the round trip and the stored form the engine runs.
            var chain = new ConditionalRule("PriceBand");
            chain.BaseRule.RuleType = RuleType.ConditionalChain;
            var condition = new ConditionRuleCondition { Scope = 7 };
            condition.ConditionRule = Call("CompareNumber", new RuleEntry(ParameterType.Attribute, "ldm.src.sec.px"), Static(">"), Static("10"));
            condition.TrueReturnRule = Call("Uppercase", Static("high"));
            chain.Conditions.Add(condition);
            chain.DefaultReturnRule = Call("Uppercase", Static("low"));

            var stored = chain.AsLogicRule();
            var readBack = new ConditionalRule(stored);
            // The single Scope value 7 comes back as a one-item Scopes list, and the attribute
            // parameter keeps both its text and its type.
            Assert.Equal(new List<long> { 7 }, readBack.Conditions[0].Scopes);
            Assert.Equal("ldm.src.sec.px", readBack.Conditions[0].ConditionRule.Parameters[0].Text);
            Assert.Equal(ParameterType.Attribute, readBack.Conditions[0].ConditionRule.Parameters[0].Type);

            var engine = EngineFactory.Create(
                stored,
                EngineFactory.BuiltIn("CompareNumber", ResultType.Logical),
                EngineFactory.BuiltIn("Uppercase", ResultType.String));
            // The current scope "7, 9" contains 7, which the condition's scope needs before its
            // limb can be chosen.
            engine.SetCurrentScope("7, 9");
            // The attribute path ldm.src.sec.px is expected to resolve to the "px" key of the data
            // element stored under "ldm.src.sec". A price of 12 passes > 10 and gives
            // Uppercase("high") = "HIGH". A price of 8 falls through to the default limb, which
            // gives "LOW".
            engine.LocalMemory.SetElement("ldm.src.sec", ResultType.Data, new Dictionary<string, string> { { "px", price } });

            Assert.Equal(expected, engine.Execute("PriceBand"));
        }

        [Theory]
        [InlineData(12, "HIGH")]
        [InlineData(8, "LOW")]
        public void ExpressionRuleEvaluatesItsIfThenElseScript(int price, string expected)
        {
            var band = new ExpressionRule("Band", ResultType.String);
            // %1 takes the first argument. With 12, 12 * 2 = 24 > 20, so the THEN branch calls
            // Uppercase and gives "HIGH". With 8, 8 * 2 = 16, so the ELSE branch gives its literal
            // "LOW" unchanged.
            band.Script = "IF %1 * 2 > 20 THEN RULE.Uppercase(\"high\") ELSE \"LOW\" ENDIF";
            var engine = EngineFactory.Create(band.AsLogicRule(), EngineFactory.BuiltIn("Uppercase", ResultType.String));

            Assert.Equal(expected, engine.Execute("Band", new List<object> { price }));
        }

        [Fact]
        public void DateDiffGivesTheAbsoluteDifferenceInTheRequestedUnit()
        {
            var engine = EngineFactory.Create(EngineFactory.BuiltIn("ActualDateDiff", ResultType.Number));

            // The span is noon on 1 January to midnight on 3 January, which is 36 hours. The unit
            // argument 0 is expected to give days, so the result is 36 / 24 = 1.5.
            var days = engine.Execute("ActualDateDiff", new List<object> { new DateTime(2020, 1, 1, 12, 0, 0), new DateTime(2020, 1, 3), 0 });

            Assert.Equal(1.5d, days);
        }

        [Fact]
        public void ListFunctionsSplitOnCommasWithoutTrimming()
        {
            var engine = EngineFactory.Create(
                EngineFactory.BuiltIn("ListSize", ResultType.Number),
                EngineFactory.BuiltIn("InList", ResultType.Logical));

            // "a,,b" splits into "a", "" and "b", so the empty middle item still counts and the
            // size is 3.
            Assert.Equal(3, engine.Execute("ListSize", new List<object> { "a,,b" }));
            Assert.Equal(true, engine.Execute("InList", new List<object> { "a,b", "b" }));
            // Without trimming, "a, b" holds " b" with its leading space, which does not equal
            // "b".
            Assert.Equal(false, engine.Execute("InList", new List<object> { "a, b", "b" }));
        }

        [Fact]
        public void CusipAndSedolCheckDigitsAreVerified()
        {
            var engine = EngineFactory.Create(
                EngineFactory.BuiltIn("CheckCusip", ResultType.Logical),
                EngineFactory.BuiltIn("CheckSEDOL", ResultType.Logical));

            // The spaces around the CUSIP are accepted. Changing only its final check digit makes
            // the check fail.
            Assert.Equal(true, engine.Execute("CheckCusip", new List<object> { " 037833100 " }));
            Assert.Equal(false, engine.Execute("CheckCusip", new List<object> { "037833101" }));
            Assert.Equal(true, engine.Execute("CheckSEDOL", new List<object> { "B0YBKJ7" }));
            Assert.Equal(false, engine.Execute("CheckSEDOL", new List<object> { "B0YBKJ8" }));
            // Here the check digit is unchanged but a body character differs, so a check digit
            // that no longer matches the body is rejected.
            Assert.Equal(false, engine.Execute("CheckSEDOL", new List<object> { "B0YBKA7" }));
        }

        [Fact]
        public void BuiltInRegexAndSplitRulesRunThroughTheEngine()
        {
            // No rules are added, yet regex and Split still resolve, because they are built in.
            // "regex" and "Regex" both reach the same rule, so the lookup ignores case.
            var engine = EngineFactory.Create();

            // The arguments are the pattern, the input and the replacement; the groups 12 and 34
            // are swapped.
            Assert.Equal("34-12", engine.Execute("regex", new List<object> { @"(\d+)-(\d+)", "12-34", "$2-$1" }));
            // Taking 1 as a zero-based start and 3 as a length gives "BCD" from "ABCDEF".
            Assert.Equal("BCD", engine.Execute("Split", new List<object> { "ABCDEF", 1, 3 }));
            var error = Assert.Throws<ArgumentException>(() => engine.Execute("Regex", new List<object> { "a", "b" }));
            Assert.Contains("three parameters", error.Message);
            // An unknown rule name raises ArgumentOutOfRangeException rather than returning null.
            Assert.Throws<ArgumentOutOfRangeException>(() => engine.Execute("NoSuchRule"));
        }

        [Fact]
        public void VariableParameterPassesTheVariablesValue()
        {
            var engine = EngineFactory.Create(EngineFactory.BuiltIn("Uppercase", ResultType.String));
            engine.LocalMemory.SetElement("code", ResultType.String, "abc");

            // The Variable entry is replaced by local memory's value for "code", so Uppercase
            // receives "abc".
            Assert.Equal("ABC", engine.Execute(Call("Uppercase", new RuleEntry(ParameterType.Variable, "code"))));
        }

        [Fact]
        public void DivideByZeroGivesNull()
        {
            var engine = EngineFactory.Create(new LogicRule("Ratio", ResultType.Number, RuleType.Divide, "Test"));

            // The arguments are strings, and dividing by zero gives null instead of throwing.
            Assert.Null(engine.Execute("Ratio", new List<object> { "1", "0" }));
        }

        [Fact]
        public void MedianOfOnlyBlanksGivesNull()
        {
            var engine = EngineFactory.Create(EngineFactory.BuiltIn("Median", ResultType.Number));

            // Both arguments are blank, so no number is left to take a median of, and the result
            // is null.
            Assert.Null(engine.Execute("Median", new List<object> { "", null }));
        }

        // The match of a bucket linked to a row of dfa and one of dfb: after the count over dfb cached it, the value is
        // read from dfb's row, as without the count.
        [Fact]
        public void UniqueValueAfterACountReadsTheListedSourcesRow()
        {
            using (var connection = new SqlConnection(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                // Tables are created only when missing, so a rerun reuses them. One new identifier
                // serves as the row id in dfa.row and dfb.row, as the bucket id and ac_id, and in
                // the mapping links from each schema's row entity. The batch returns it as a
                // bigint, hence the cast to long.
                var id = (long)new SqlCommand(@"EXEC mdm.add_schema N'dfa', 1 EXEC mdm.add_schema N'dfb', 1
                    CREATE TABLE #attributes (n int NOT NULL, attribute_name nvarchar(256) NOT NULL, data_type_id bigint NOT NULL, mandatory bit NOT NULL)
                    INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (0, N'name', 1, 0)
                    EXEC mdm.add_physical_entity N'dfa', N'row', N'row_id' EXEC mdm.add_physical_entity N'dfb', N'row', N'row_id'
                    IF OBJECT_ID(N'dfa.row') IS NULL CREATE TABLE dfa.row (row_id bigint NOT NULL, name nvarchar(20) NULL)
                    IF OBJECT_ID(N'dfb.row') IS NULL CREATE TABLE dfb.row (row_id bigint NOT NULL, name nvarchar(20) NULL)
                    DECLARE @id bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT
                    INSERT INTO dfa.row (row_id, name) VALUES (@id, 'a') INSERT INTO dfb.row (row_id, name) VALUES (@id, 'b')
                    INSERT INTO adm.mapping_link (source_entity_id, source_row_id, destination_entity_id, destination_row_id)
                        SELECT e.entity_id, @id, 0, @id FROM mdm.[_entity] e JOIN mdm.[_schema] s ON s.schema_id = e.schema_id
                        WHERE e.entity_name = N'row' AND s.schema_name IN (N'dfa', N'dfb') ORDER BY s.schema_name
                    INSERT INTO adm.match_no_hash (bucket_id, ac_id, parent_rule_id, rule_id, status_id) VALUES (@id, @id, 0, 0, 0)
                    SELECT @id", connection).ExecuteScalar();
                try
                {
                    var engine = EngineFactory.Create(EngineFactory.BuiltIn("CountRecordsInBucket", ResultType.Number), EngineFactory.BuiltIn("GetUniqueAttributeValue", ResultType.String));
                    // The bucket rules find the seeded row through the "CurrentRule" element, so
                    // its SourceRowId must be the seeded id.
                    engine.LocalMemory.SetElement("CurrentRule", ResultType.ExceptionData, new ExceptionBag { SourceRowId = id, SourceEntityId = 1 });

                    Assert.Equal(1, engine.Execute("CountRecordsInBucket", new List<object> { "dfb", "" }));
                    // The expected value is "b" from dfb's row, not "a" from dfa's, even after the
                    // count has run.
                    Assert.Equal("b", engine.Execute("GetUniqueAttributeValue", new List<object> { "dfb", "", "dfb.row.name" }));
                }
                finally
                {
                    // Only the rows keyed by the seeded id are removed. The schemas, entities and
                    // tables stay for the next run.
                    var delete = new SqlCommand(@"DELETE FROM adm.match_no_hash WHERE bucket_id = @id DELETE FROM adm.mapping_link WHERE destination_row_id = @id
                        DELETE FROM dfa.row WHERE row_id = @id DELETE FROM dfb.row WHERE row_id = @id", connection);
                    delete.Parameters.AddWithValue("@id", id);
                    delete.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Builds a rule-call entry whose nested entries become that rule's parameters.
        /// </summary>
        private static RuleEntry Call(string ruleName, params RuleEntry[] parameters)
        {
            var entry = new RuleEntry(ParameterType.Rule, ruleName, true);
            entry.Parameters.AddRange(parameters);
            return entry;
        }

        private static RuleEntry Static(string text)
        {
            return new RuleEntry(ParameterType.Static, text);
        }
    }
}
