/*
 * Tests the script front end: the Scanner's tokens, the preprocessor's %n substitution, DECLARE
 * and SET against local memory, rejection of malformed scripts, and an ExpressionRule's listing of
 * the functions and attributes its script uses.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using Xunit;

namespace TALLENEX.GalveVo.Framework.LogicEngine.Tests
{
    public class ScannerAndInterpreterTests
    {
        [Fact]
        public void ScannerSplitsAnExpressionWithVariablesAttributesAndQuotedText()
        {
            var scanner = new Scanner("if @Price >= 10.5 THEN _Split([ldm.src.sec.px], 0, 2) ELSE \"a\"\"b\" ENDIF");
            var tokens = new List<string>();
            // GetNextToken returns EToken.NONE at the end of the input, which ends the loop.
            for (var token = scanner.GetNextToken(); token != EToken.NONE; token = scanner.GetNextToken())
            {
                tokens.Add(token + ":" + scanner.TokenText);
            }

            // ">=" is scanned as GREATERTHAN then EQUAL, and "@Price" as AT then TEXT. A bracketed
            // attribute becomes one token without its brackets. A doubled quote inside quoted text
            // becomes a single quote. Keywords keep their original spelling in TokenText.
            Assert.Equal(
                new[]
                {
                    "IF:if", "AT:@", "TEXT:Price", "GREATERTHAN:>", "EQUAL:=", "NUMBER:10.5", "THEN:THEN",
                    "UNDERSCORE:_", "TEXT:Split", "OPENPAREN:(", "ATTRIBUTE:ldm.src.sec.px", "COMMA:,", "NUMBER:0",
                    "COMMA:,", "NUMBER:2", "CLOSEPAREN:)", "ELSE:ELSE", "QUOTEDTEXT:a\"b", "ENDIF:ENDIF"
                },
                tokens);
        }

        [Fact]
        public void PreprocessorReplacesTwoDigitPlaceholdersBeforeOneDigitOnes()
        {
            var values = new List<object> { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j" };

            // If %1 were replaced first, "%10" would become "a0". Replacing %10 first gives "j".
            var preprocessor = new InterpreterPreprocessor("%1 + %10", values);

            Assert.Equal("a + j", preprocessor.PreProcessedExpr);
        }

        [Fact]
        public void DeclareAndSetStoreADateVariableInLocalMemory()
        {
            var start = new DateTime(2020, 1, 31);
            var engine = EngineFactory.Create();
            engine.LocalMemory.SetElement("Start", ResultType.Date, start);

            // Variable names ignore case, since @Due, @due and DUE all reach one element. The
            // statement itself returns null.
            var result = engine.Interpreter.Execute("DECLARE @Due DATE SET @due = @START", ResultType.Date);

            Assert.Null(result);
            Assert.Equal(start, engine.LocalMemory.GetElement("DUE").AsDateTime());
            Assert.Equal(start, engine.Interpreter.Execute("@due", ResultType.Date));
        }

        [Theory]
        [InlineData("SET Price = 1")]
        [InlineData("[ldm.src.sec.px = 1")]
        public void MalformedScriptIsRejected(string script)
        {
            var engine = EngineFactory.Create();

            // The first script lacks the @ before its variable. The second leaves an attribute
            // bracket unclosed.
            Assert.Throws<InterpretationException>(() => engine.Interpreter.Execute(script, ResultType.Number));
        }

        [Fact]
        public void ExpressionRuleListsTheFunctionsAndAttributesItsScriptUses()
        {
            var rule = new ExpressionRule("Band", ResultType.String);
            rule.Script = "IF RULE.Lowercase([ldm.src.sec.name]) = \"x\" THEN _Concat([ldm.src.sec.px]) ENDIF";

            var contents = rule.GetRuleContents();

            // Function names are listed without their RULE. or _ prefix, and attributes without
            // brackets, in the order the script uses them.
            Assert.Equal(new[] { "Lowercase", "Concat" }, contents.FunctionNames);
            Assert.Equal(new[] { "ldm.src.sec.name", "ldm.src.sec.px" }, contents.AttributeNames);
        }

        [Fact]
        public void RegexRuleInAScriptGivesTheReplacedText()
        {
            var engine = EngineFactory.Create();

            // The argument order is pattern, input, replacement, so "b" in "abc" becomes "x".
            Assert.Equal("axc", engine.Interpreter.Execute("RULE.Regex(\"b\", \"abc\", \"x\")", ResultType.String));
        }
    }
}
