using System;
using System.Collections.Generic;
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
            var chain = new ConditionalRule("PriceBand");
            chain.BaseRule.RuleType = RuleType.ConditionalChain;
            var condition = new ConditionRuleCondition { Scope = 7 };
            condition.ConditionRule = Call("CompareNumber", new RuleEntry(ParameterType.Attribute, "ldm.src.sec.px"), Static(">"), Static("10"));
            condition.TrueReturnRule = Call("Uppercase", Static("high"));
            chain.Conditions.Add(condition);
            chain.DefaultReturnRule = Call("Uppercase", Static("low"));

            var stored = chain.AsLogicRule();
            var readBack = new ConditionalRule(stored);
            Assert.Equal(new List<long> { 7 }, readBack.Conditions[0].Scopes);
            Assert.Equal("ldm.src.sec.px", readBack.Conditions[0].ConditionRule.Parameters[0].Text);
            Assert.Equal(ParameterType.Attribute, readBack.Conditions[0].ConditionRule.Parameters[0].Type);

            var engine = EngineFactory.Create(
                stored,
                EngineFactory.BuiltIn("CompareNumber", ResultType.Logical),
                EngineFactory.BuiltIn("Uppercase", ResultType.String));
            engine.SetCurrentScope("7, 9");
            engine.LocalMemory.SetElement("ldm.src.sec", ResultType.Data, new Dictionary<string, string> { { "px", price } });

            Assert.Equal(expected, engine.Execute("PriceBand"));
        }

        [Theory]
        [InlineData(12, "HIGH")]
        [InlineData(8, "LOW")]
        public void ExpressionRuleEvaluatesItsIfThenElseScript(int price, string expected)
        {
            var band = new ExpressionRule("Band", ResultType.String);
            band.Script = "IF %1 * 2 > 20 THEN RULE.Uppercase(\"high\") ELSE \"LOW\" ENDIF";
            var engine = EngineFactory.Create(band.AsLogicRule(), EngineFactory.BuiltIn("Uppercase", ResultType.String));

            Assert.Equal(expected, engine.Execute("Band", new List<object> { price }));
        }

        [Fact]
        public void DateDiffGivesTheAbsoluteDifferenceInTheRequestedUnit()
        {
            var engine = EngineFactory.Create(EngineFactory.BuiltIn("ActualDateDiff", ResultType.Number));

            var days = engine.Execute("ActualDateDiff", new List<object> { new DateTime(2020, 1, 1, 12, 0, 0), new DateTime(2020, 1, 3), 0 });

            Assert.Equal(1.5d, days);
        }

        [Fact]
        public void ListFunctionsSplitOnCommasWithoutTrimming()
        {
            var engine = EngineFactory.Create(
                EngineFactory.BuiltIn("ListSize", ResultType.Number),
                EngineFactory.BuiltIn("InList", ResultType.Logical));

            Assert.Equal(3, engine.Execute("ListSize", new List<object> { "a,,b" }));
            Assert.Equal(true, engine.Execute("InList", new List<object> { "a,b", "b" }));
            Assert.Equal(false, engine.Execute("InList", new List<object> { "a, b", "b" }));
        }

        [Fact]
        public void CusipAndSedolCheckDigitsAreVerified()
        {
            var engine = EngineFactory.Create(
                EngineFactory.BuiltIn("CheckCusip", ResultType.Logical),
                EngineFactory.BuiltIn("CheckSEDOL", ResultType.Logical));

            Assert.Equal(true, engine.Execute("CheckCusip", new List<object> { " 037833100 " }));
            Assert.Equal(false, engine.Execute("CheckCusip", new List<object> { "037833101" }));
            Assert.Equal(true, engine.Execute("CheckSEDOL", new List<object> { "B0YBKJ7" }));
            Assert.Equal(false, engine.Execute("CheckSEDOL", new List<object> { "B0YBKJ8" }));
            Assert.Equal(false, engine.Execute("CheckSEDOL", new List<object> { "B0YBKA7" }));
        }

        [Fact]
        public void BuiltInRegexAndSplitRulesRunThroughTheEngine()
        {
            var engine = EngineFactory.Create();

            Assert.Equal("34-12", engine.Execute("regex", new List<object> { @"(\d+)-(\d+)", "12-34", "$2-$1" }));
            Assert.Equal("BCD", engine.Execute("Split", new List<object> { "ABCDEF", 1, 3 }));
            var error = Assert.Throws<ArgumentException>(() => engine.Execute("Regex", new List<object> { "a", "b" }));
            Assert.Contains("three parameters", error.Message);
            Assert.Throws<ArgumentOutOfRangeException>(() => engine.Execute("NoSuchRule"));
        }

        [Fact]
        public void VariableParameterPassesTheVariablesValue()
        {
            var engine = EngineFactory.Create(EngineFactory.BuiltIn("Uppercase", ResultType.String));
            engine.LocalMemory.SetElement("code", ResultType.String, "abc");

            Assert.Equal("ABC", engine.Execute(Call("Uppercase", new RuleEntry(ParameterType.Variable, "code"))));
        }

        [Fact]
        public void DivideByZeroGivesNull()
        {
            var engine = EngineFactory.Create(new LogicRule("Ratio", ResultType.Number, RuleType.Divide, "Test"));

            Assert.Null(engine.Execute("Ratio", new List<object> { "1", "0" }));
        }

        [Fact]
        public void MedianOfOnlyBlanksGivesNull()
        {
            var engine = EngineFactory.Create(EngineFactory.BuiltIn("Median", ResultType.Number));

            Assert.Null(engine.Execute("Median", new List<object> { "", null }));
        }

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
