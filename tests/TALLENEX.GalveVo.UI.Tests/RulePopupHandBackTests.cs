/*
 * Checks, in headless Chromium, that the popups opened from a composition column's rule menu hand
 * their choice back to the column. OpenColumnRuleMenu builds the state both tests start from: a
 * new composition with the entity's attributes as columns, a right click on the first column's
 * Rule cell, and a click on the named menu item. Each test then works inside the popup's iframe,
 * waits for the popup's display to become "none", and reads the outcome from the parent page. One
 * test reads the rule id that c_hidCV holds after a fresh right click; the other reads the text of
 * the Rule links.
 */
using System;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// The function and rule popups that a composition column's rule menu opens hand their choice back to the column
    /// (CloseRuleSelection_COMP), in headless Chromium.
    /// </summary>
    [Collection("UI site")]
    public class RulePopupHandBackTests
    {
        /// <summary>
        /// Script expression for the action menu element. OpenColumnRuleMenu checks its display and
        /// clicks one of its links.
        /// </summary>
        private const string Menu = "document.getElementById(c_popActionMenu.id)";
        /// <summary>
        /// Joins the text of every Rule link in the composition grid with '|', e.g. "[R].uitest
        /// rule 1a2b3c4d|...".
        /// </summary>
        private const string Rules = "return Array.prototype.map.call(document.querySelectorAll('a[id*=_grdComposition_][id*=_Rule_]'),function(a){return a.textContent;}).join('|');";

        private readonly UiSiteFixture _site;

        public RulePopupHandBackTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>The function chosen in popSimpleRuleSelector becomes the column's rule: its rule menu then names the function.</summary>
        [Fact]
        public void CompositionColumnTakesTheFunctionChosenInTheSimpleRuleSelector()
        {
            // The name sorts first, so that the function is on the first page of the function list.
            var name = "a_uitest_fn_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The function is created over HTTP first. Its master rule id is what c_hidCV must
            // report at the end.
            var id = RulesCompositionTests.CreateFunction(_site.SignIn(), name);
            using (var chromium = new Chromium(_site))
            {
                OpenColumnRuleMenu(chromium, "Function");
                // f&&f.contentWindow leaves w undefined while the iframe is missing. Reading w's
                // members then throws, and the try in the waits catches it.
                const string Popup = "var f=document.getElementById(c_popSelectSimpleRule.id).querySelector('iframe'),w=f&&f.contentWindow;";
                // Waits until the popup's script has defined cbkSaveInSessionAndClose before
                // clicking anything in it.
                chromium.WaitFor(() => (bool)chromium.Run("try{" + Popup + "return !!w.cbkSaveInSessionAndClose;}catch(x){return false;}"));
                chromium.Run(Popup + "var n=arguments[0];Array.prototype.filter.call(w.document.querySelectorAll('[id$=_grdFunctions] a'),function(a){return a.textContent==n;})[0].click();", name);
                // The rule grid of the popup shows the function's name once the click on its link
                // has been processed. Only then is OK pressed.
                chromium.WaitFor(() => (string)chromium.Run(Popup + "var a=w.document.querySelector('[id*=_grdRule_] a');return a?a.textContent:'';") == name);
                chromium.Run(Popup + "w.document.querySelector('input[value=OK]').click();");

                chromium.WaitFor(() => (string)chromium.Run("return document.getElementById(c_popSelectSimpleRule.id).style.display;") == "none");
                // Clears selectedruleid before each right click, so a value left from earlier
                // can't satisfy the wait. String() makes the comparison with id.ToString() hold
                // even if the stored value is a number.
                chromium.WaitFor(() => (string)chromium.Run("c_hidCV.Set('selectedruleid','');" + RightClickRule + "return String(c_hidCV.Get('selectedruleid'));") == id.ToString());
            }
        }

        /// <summary>A conditional rule made and saved in popRuleSelection, then selected, becomes the column's rule ([R]. and its name).</summary>
        [Fact]
        public void CompositionColumnTakesTheConditionalRuleSavedAndSelectedInTheRuleSelection()
        {
            var name = "uitest rule " + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var chromium = new Chromium(_site))
            {
                OpenColumnRuleMenu(chromium, "Rule");
                const string Popup = "var f=document.getElementById(c_popRuleSelection.id).querySelector('iframe'),w=f&&f.contentWindow,d=w&&w.document;";
                // Waits for both the popup's cbkNewCondition object and its name box, because the
                // script below uses them at once.
                chromium.WaitFor(() => (bool)chromium.Run("try{" + Popup + "return !!w.cbkNewCondition&&!!d.querySelector('[id$=_txtNewName_I]');}catch(x){return false;}"));
                chromium.Run(Popup + "var m=function(t){return Array.prototype.filter.call(d.querySelectorAll('a'),function(a){return a.textContent==t;})[0];};m('New').click();"
                             + "d.querySelector('[id$=_txtNewName_I]').value=arguments[0];d.querySelector('input[value=Create]').click();", name);
                // txtRuleId reads "NEW" once the rule has been created but not saved.
                chromium.WaitFor(() => (bool)chromium.Run("try{" + Popup + "return d.querySelector('[id$=_txtRuleId_I]').value=='NEW';}catch(x){return false;}"));
                // Each entry is "link text:answer". Neither part contains another colon, so
                // Split(':') yields exactly two parts.
                foreach (var entry in new[] { "<< Select Condition >>:1 = 1", "<< Select Value >>:Approved" })
                {
                    var parts = entry.Split(':');
                    // Replaces the popup window's prompt with one that returns the answer, so no
                    // dialog blocks. It then fires a contextmenu event on the rule grid link whose
                    // text matches.
                    chromium.Run(Popup + "var t=arguments[0],v=arguments[1];w.prompt=function(){return v;};"
                                 + "Array.prototype.filter.call(d.querySelectorAll('[id*=_grdRule_] a'),function(a){return a.textContent==t;})[0]"
                                 + ".dispatchEvent(new MouseEvent('contextmenu',{bubbles:true,cancelable:true}));", parts[0], parts[1]);
                    chromium.WaitFor(() => ((string)chromium.Run(Popup + "return d.querySelector('[id$=_grdRule]').textContent;")).Contains(parts[1]));
                }
                chromium.Run(Popup + "Array.prototype.filter.call(d.querySelectorAll('a'),function(a){return a.textContent=='Save';})[0].click();");
                // After Save, txtRuleId must hold only digits (the saved id) and the popup must
                // have grdAllRules before Select is clicked.
                chromium.WaitFor(() => (bool)chromium.Run("try{" + Popup + "return /^\\d+$/.test(d.querySelector('[id$=_txtRuleId_I]').value)&&!!w.grdAllRules;}catch(x){return false;}"));
                chromium.Run(Popup + "Array.prototype.filter.call(d.querySelectorAll('a'),function(a){return a.textContent=='Select';})[0].click();");

                chromium.WaitFor(() => (string)chromium.Run("return document.getElementById(c_popRuleSelection.id).style.display;") == "none");
                // The trailing '|' makes the match end exactly at the name and requires at least
                // one more Rule link after the first.
                chromium.WaitFor(() => ((string)chromium.Run(Rules)).StartsWith("[R]." + name + "|", StringComparison.Ordinal));
            }
        }

        /// <summary>
        /// Fires a contextmenu event on the first Rule link of the composition grid, which is the
        /// first column's Rule cell.
        /// </summary>
        private const string RightClickRule = "var r=document.querySelector('a[id*=_grdComposition_][id*=_Rule_]');r.dispatchEvent(new MouseEvent('contextmenu',{bubbles:true,cancelable:true}));";

        // A new composition over mm_security with the entity's attributes as columns; the first column's rule menu (a right
        // click on its Rule cell) and its item.
        private static void OpenColumnRuleMenu(Chromium chromium, string item)
        {
            ClientScriptTests.OpenColumnPicker(chromium, TestModel.LdmEntity().Item2);
            ClientScriptTests.UseAllColumns(chromium);
            // Hides the picker before the grid is used. The wait then needs at least two Rule
            // links, since splitting an empty string gives one part.
            chromium.Run("c_popColumnPicker.Hide();");
            chromium.WaitFor(() => ((string)chromium.Run(Rules)).Split('|').Length > 1);

            chromium.Run(RightClickRule);
            // An empty inline display means the action menu has been shown.
            Assert.Equal("", chromium.Run("return " + Menu + ".style.display;"));
            chromium.Run("var t=arguments[0];Array.prototype.filter.call(" + Menu + ".querySelectorAll('a'),function(a){return a.textContent==t;})[0].click();", item);
        }
    }
}
