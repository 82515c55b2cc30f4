/*
 * Tests the function builder popup. One test works through the Browser helper's callbacks (save
 * the script, load the test grid, run it). Three tests drive headless Chromium with injected
 * JavaScript and poll with WaitFor until the page or the database reaches the expected state.
 * AddFunction writes a function directly through LogicEngineAdmin, so each browser test starts
 * from a known script and parameter list. ClickIn and EnterTestValue hold the grid clicks these
 * tests share. Controls are found by id suffix ([id$=_name]) because the page prefixes the ids of
 * its controls.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.TM.Framework.DDL;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>The function builder's test run, which evaluates the function's script (the logic engine's JScript eval).</summary>
    [Collection("UI site")]
    public class JScriptTests
    {
        private readonly UiSiteFixture _site;

        public JScriptTests(UiSiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void FunctionBuilderTestRunEvaluatesTheSavedScript()
        {
            var browser = _site.SignIn();
            var name = "uitest_fn_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // CreateFunction returns the id that the popup's funcid query value takes.
            var id = RulesCompositionTests.CreateFunction(browser, name);

            // Opened with the function's id, the builder selects it in the function list.
            var popup = "pop_function_builder.aspx?funcid=" + id;
            var page = browser.Get(popup);
            Assert.Null(page.Failure);
            // Result type item 1 is Number.
            Assert.Null(browser.Callback(popup, page, "cbpFunctionBuilderDetails", "savefunction~1", new Dictionary<string, string>
            {
                { "txtFunctionName", name }, { "cboResultType", "1" }, { "funcTextArea", "IF 6 * 7 > 40 THEN 6 * 7 ELSE 0 ENDIF" },
            }).Failure);
            // Loads the test grid, as the Test button does in the browser tests, before run~1
            // executes the saved script.
            Assert.Null(browser.Callback(popup, page, "cbpTest", "loadtestgrid~").Failure);

            // 6 * 7 is 42 and 42 > 40, so the IF branch runs and the result is 42.
            Assert.Equal("42", RulesCompositionTests.Result(browser.Callback(popup, page, "cbkExecute", "run~1")));
        }

        /// <summary>In the browser: the builder's Test lists the function's parameters and Run shows the function's result.</summary>
        [Fact]
        public void FunctionBuilderTestAndRunButtonsListTheParametersAndShowTheResult()
        {
            // The script never reads parameter "unused". It exists only so the test grid has a row
            // to list, while Run still returns 42.
            var id = AddFunction("uitest_fn_" + Guid.NewGuid().ToString("N").Substring(0, 8), "6 * 7", "unused");
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go("pop_function_builder.aspx?funcid=" + id);
                // Test opens the test popup and fills grdTest; the wait passes once the
                // parameter's name shows in the grid.
                chromium.Run("document.querySelector('[id$=_btnTest]').click();");
                chromium.WaitFor(() => (bool)chromium.Run("return document.querySelector('[id$=_grdTest]').innerText.indexOf('unused')>=0;"));
                // The Run button has no id suffix to match, so it is found inside
                // popupTestFunction by its value or text.
                chromium.Run("Array.prototype.filter.call(document.getElementById('popupTestFunction').querySelectorAll('input,button'),function(b){return (b.value||b.textContent)=='Run';})[0].click();");
                chromium.WaitFor(() => (string)chromium.Run("return document.querySelector('[id$=_txtTestResult_I]').value;") == "42");
            }
        }

        /// <summary>In the browser: a click on a test row starts its edit, a value that is no number is refused, and Run passes the values entered.</summary>
        [Fact]
        public void FunctionBuilderTestRowsTakeTheValuesThatRunPasses()
        {
            // The script adds %1 and %2, which are parameters a and b; entering 2 and 40 gives 42.
            var id = AddFunction("uitest_fn_" + Guid.NewGuid().ToString("N").Substring(0, 8), "%1 + %2", "a", "b");
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go("pop_function_builder.aspx?funcid=" + id);
                chromium.Run("document.querySelector('[id$=_btnTest]').click();");
                chromium.WaitFor(() => (bool)chromium.Run("return document.querySelector('[id$=_grdTest]').innerText.indexOf('click to enter value')>=0;"));
                // "x" goes into row 0 (parameter a). The grid refuses it with its number message
                // and keeps the row in edit.
                EnterTestValue(chromium, 0, "x");
                chromium.WaitFor(() => (bool)chromium.Run("return document.querySelector('[id$=_grdTest]').innerText.indexOf('Value must be valid number or decimal')>=0;"));
                // -1 types into the row still in edit after the refusal, so 2 replaces x for
                // parameter a without another click.
                EnterTestValue(chromium, -1, "2");
                EnterTestValue(chromium, 1, "40");
                // rows[0] is the header row, so rows[2] is parameter b. The wait needs no open
                // edit form and b showing 40, so both values are committed before Run.
                chromium.WaitFor(() => (bool)chromium.Run("return !document.querySelector('[id$=_grdTest_DXEditFormTable]')&&document.querySelector('[id$=_grdTest_DXMainTable]').rows[2].cells[1].textContent=='40';"));
                chromium.Run("Array.prototype.filter.call(document.getElementById('popupTestFunction').querySelectorAll('input,button'),function(b){return (b.value||b.textContent)=='Run';})[0].click();");
                chromium.WaitFor(() => (string)chromium.Run("return document.querySelector('[id$=_txtTestResult_I]').value;") == "42");
            }
        }

        /// <summary>In the browser: parameters added in the grid (a nameless one refused, one deleted) are saved with the function.</summary>
        [Fact]
        public void FunctionBuilderParametersAreAddedAndDeletedInTheGridAndSaved()
        {
            // Saved with no parameters, so every row in the grid comes from the loop below.
            var id = AddFunction("uitest_fn_" + Guid.NewGuid().ToString("N").Substring(0, 8), "%1 + %2");
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go("pop_function_builder.aspx?funcid=" + id);
                // "" checks that a nameless parameter is refused. "a" is then typed into the same
                // edit form, which the refusal leaves open, so New is skipped for it. "x" is added
                // only to be deleted, and "b" comes last.
                foreach (var name in new[] { "", "a", "x", "b" })
                {
                    if (name != "a")
                    {
                        chromium.WaitFor(() => (bool)chromium.Run("return !document.querySelector('[id$=_grdFunctionParameters_DXEditFormTable]');"));
                        chromium.Run(ClickIn("grdFunctionParameters", "New"));
                    }
                    chromium.WaitFor(() => (bool)chromium.Run("return !!document.querySelector('[id$=_grdFunctionParameters_DXEditor3_I]');"));
                    // The name is passed as arguments[0], not spliced into the script text.
                    // Editor3 is set to '1', and the final check expects type Number for every
                    // parameter.
                    chromium.Run("document.querySelector('[id$=_grdFunctionParameters_DXEditor2_I]').value=arguments[0];"
                                 + "document.querySelector('[id$=_grdFunctionParameters_DXEditor3_I]').value='1';" + ClickIn("grdFunctionParameters", "Update"), name);
                    if (name == "")
                        chromium.WaitFor(() => (bool)chromium.Run("return document.querySelector('[id$=_grdFunctionParameters]').textContent.indexOf('Unable to commit changes - Name is  required')>=0;"));
                }
                // a, x and b plus the header row make 4 rows.
                chromium.WaitFor(() => (bool)chromium.Run("return !document.querySelector('[id$=_grdFunctionParameters_DXEditFormTable]')&&document.querySelector('[id$=_grdFunctionParameters_DXMainTable]').rows.length==4;"));
                // rows[2] is x, the second data row; its second link deletes it, which leaves 3
                // rows.
                chromium.Run("document.querySelector('[id$=_grdFunctionParameters_DXMainTable]').rows[2].querySelectorAll('a')[1].click();");
                chromium.WaitFor(() => Convert.ToInt32(chromium.Run("return document.querySelector('[id$=_grdFunctionParameters_DXMainTable]').rows.length;")) == 3);
                chromium.Run(ClickIn("mnuToolbarMain", "Save"));
                var engine = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
                // Save completes on the server after the click, so the stored parameters are
                // polled from the engine until they read "a:Number,b:Number", in that order.
                chromium.WaitFor(() => string.Join(",", engine.GetRuleByAlternateId(id).GetExpectedParameters().ConvertAll(p => p.Description + ":" + p.Type)) == "a:Number,b:Number");
            }
        }

        // Script that clicks the link of that text in the control.
        private static string ClickIn(string control, string text)
        {
            // text is placed inside single quotes in the script, so a text holding a single quote
            // would break it; the first link whose text matches exactly is clicked.
            return "Array.prototype.filter.call(document.querySelectorAll('[id$=_" + control + "] a'),function(a){return a.textContent=='" + text + "';})[0].click();";
        }

        // Clicks the test grid's row once no row is in edit (-1: the row in edit stays), types the value into its Value editor and clicks Update.
        private static void EnterTestValue(Chromium chromium, int row, string value)
        {
            // For row >= 0, the wait lets any open edit form close before the click; rows[1+row]
            // skips the header row.
            if (row >= 0)
            {
                chromium.WaitFor(() => (bool)chromium.Run("return !document.querySelector('[id$=_grdTest_DXEditFormTable]');"));
                chromium.Run("document.querySelector('[id$=_grdTest_DXMainTable]').rows[1+arguments[0]].click();", row);
            }
            // The Value editor exists only while a row is in edit, so its appearance shows that
            // the edit has started.
            chromium.WaitFor(() => (bool)chromium.Run("return !!document.querySelector('[id$=_grdTest_DXEditor1_I]');"));
            chromium.Run("document.querySelector('[id$=_grdTest_DXEditor1_I]').value=arguments[0];"
                         + "Array.prototype.filter.call(document.querySelectorAll('[id$=_grdTest] a'),function(a){return a.textContent=='Update';})[0].click();", value);
        }

        // A function of the function list with its script and Number parameters; its id.
        internal static int AddFunction(string name, string script, params string[] parameters)
        {
            var function = new ExpressionRule(name, ResultType.Number) { Script = script, Process = "Global", SubProcess = "Function" };
            function.BaseRule.Label = name;
            var expected = new List<IExpectedParameter>();
            // Positions count from 1 to match %1, %2 in the script; every parameter is Number, and
            // false is passed as the fourth argument.
            for (int i = 0; i < parameters.Length; i++)
            {
                expected.Add(new ExpectedParameter(parameters[i], i + 1, ResultType.Number, false));
            }
            function.SetExpectedParameters(expected);
            // AddRule is called with "uitest" as its second argument, and its return value is the
            // id that tests put in funcid.
            return new LogicEngineAdmin(DDLService.GetDefaultConnectionString()).AddRule(function.AsLogicRule(), "uitest");
        }
    }
}
