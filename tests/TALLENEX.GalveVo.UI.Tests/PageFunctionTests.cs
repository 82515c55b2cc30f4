/*
 * Drives pages of the UI site in headless Chromium. Each test signs in, opens a page, runs script
 * against the page's client-side objects, and polls with WaitFor until the page reaches the
 * expected state. Tests that need data insert exception, work item or role rows straight into the
 * database and delete them in a finally block, so the rows go even when an assertion fails. The
 * last test first defines a composition over plain HTTP callbacks with Browser, so the
 * distribution screen's composition list has a row to tick.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// The page functions that the code-behind's script calls (and the markup defines), run in headless Chromium, and the
    /// exception detail and callback panels as a user sees them.
    /// </summary>
    [Collection("UI site")]
    public class PageFunctionTests
    {
        /// <summary>
        /// The fixture shared through the "UI site" collection. The tests hand it to Chromium, sign
        /// in with it and read its UserName.
        /// </summary>
        private readonly UiSiteFixture _site;

        public PageFunctionTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// The fixed value typed in the rule popup that the override's action menu opens comes back through
        /// CloseDataSelection_OVD: the data box shows it and the override keeps the rule made of it.
        /// </summary>
        [Fact]
        public void OverrideTakesBackTheFixedValueOfTheRulePopup()
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // Inserts the exception entry that the override popup opens by its exid.
                // Convert.ToInt64 takes the value that SCOPE_IDENTITY returns, which arrives as a
                // decimal rather than a long.
                var exception = Convert.ToInt64(UiSiteFixture.Scalar(connection, "INSERT INTO adm.exception_entry (activity_id, exception_type_id, exception_severity_id, source_row_id, "
                    + "exception_message, composition_name, composition_column_name, composition_view_id, output_value, date_raised, last_updated_date, last_updated_user) "
                    + "VALUES (5, 1, 1, 7, 'price out of range', 'uitest', 'Price', 4711, '12.5', getdate(), getdate(), 'uitest'); SELECT SCOPE_IDENTITY()"));
                // Random.Next excludes its upper bound, so this gives something like "483112.25".
                // A value fresh to this run means the box and the rule row can only match if they
                // took this entry.
                var value = new Random().Next(100000, 999999) + ".25";
                // The finally removes the inserted entry even when a wait times out or an assert
                // fails. Only the exception entry is deleted here.
                try
                {
                    using (var chromium = new Chromium(_site))
                    {
                        chromium.SignIn();
                        chromium.Go("popManualException.aspx?ovd=1&defPopupName=c_popOverride&exid=" + exception);
                        // Clicks the button of the override data box, then the action menu item
                        // whose text is exactly "Fixed value". If no item matches, filter(...)[0]
                        // is undefined and the script throws.
                        chromium.Run("document.querySelector('[id$=_bteOvdInfoData] input[type=button]').click();"
                                     + "Array.prototype.filter.call(document.getElementById(c_popActionMenu.id).querySelectorAll('a'),function(a){return a.textContent=='Fixed value';})[0].click();");
                        // Script prefix that reaches into the iframe of the rule popup and its
                        // txtFixedValue box. Both the wait and the entry below reuse it.
                        const string Entry = "var w=document.getElementById(c_popRuleSelection.id).querySelector('iframe').contentWindow,t=w.document.getElementById('txtFixedValue');";
                        // The try/catch turns the errors thrown while the iframe or its document
                        // is still loading into false. WaitFor then keeps polling until the box
                        // and hdnControl both exist.
                        chromium.WaitFor(() => (bool)chromium.Run("try{" + Entry + "return !!t&&!!w.hdnControl;}catch(x){return false;}"));
                        // The value travels as arguments[0] rather than being spliced into the
                        // script, so its characters need no quoting.
                        chromium.Run(Entry + "t.value=arguments[0];w.document.querySelector('input[value=OK]').click();", value);

                        // The test waits for hBteOvdData to contain ruleId, which shows that the
                        // hand-back has run, before it reads anything back.
                        chromium.WaitFor(() => (bool)chromium.Run("return hBteOvdData.Contains('ruleId');"));
                        Assert.Equal(value, chromium.Run("return bteOvdInfoData.GetText();"));
                        Assert.Equal("none", chromium.Run("return document.getElementById(c_popRuleSelection.id).style.display;"));
                        // The rule id stored in the hidden field is then looked up in adm.rules.
                        // The rule's name must equal the typed value.
                        var rule = Convert.ToInt32(chromium.Run("return hBteOvdData.Get('ruleId');"));
                        Assert.Equal(value, UiSiteFixture.Scalar(connection, "SELECT rule_name FROM adm.rules WHERE master_rule_id = @id", "@id", rule));
                    }
                }
                finally
                {
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.exception_entry WHERE exception_entry_id = @id", "@id", exception);
                }
            }
        }
        /// <summary>
        /// The exception detail of a work item shows its boxes captioned by the fields they hold, and its state toolbar with the
        /// transitions of the user's role beside them (not in the hidden message popup).
        /// </summary>
        [Fact]
        public void ExceptionDetailCaptionsItsBoxesAndShowsItsStateToolbar()
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // The empty comment is inserted on purpose: it should show as the "Comment=" entry
                // that the loop below expects.
                var exception = Convert.ToInt64(UiSiteFixture.Scalar(connection, "INSERT INTO adm.exception_entry (activity_id, exception_type_id, exception_severity_id, exception_message, "
                    + "composition_name, composition_column_name, output_value, date_raised, comment) VALUES (5, 1, 3, 'price out of range', 'Bonds', 'price', '12.5', getdate(), ''); SELECT SCOPE_IDENTITY()"));
                // The work item's object_id is the exception just inserted. The page URL below
                // passes the same pair as itemId and objectId.
                var workItem = Convert.ToInt64(UiSiteFixture.Scalar(connection, "INSERT INTO adm.workitem (context_id, object_id, current_state_id, note, activity_id, date_created, message, "
                    + "last_updated_date, last_updated_user, identifier, error_message) VALUES (1, @object, 1, '', 5, getdate(), 'Manual exception', getdate(), 'uitest', '', ''); SELECT SCOPE_IDENTITY()",
                    "@object", exception));
                // Puts the signed-in user in role 1 for the state toolbar. The finally deletes
                // every ui_user_role row of that user name.
                UiSiteFixture.Execute(connection, "INSERT INTO adm.ui_user_role (roleid, username) VALUES (1, @user)", "@user", _site.UserName);
                try
                {
                    using (var chromium = new Chromium(_site))
                    {
                        chromium.SignIn();
                        chromium.Go(string.Format("popProcessMgmtWorkItemDetail.aspx?itemId={0}&objectId={1}&contextId=1&activityId=5&defPopup=c_popWorkItem&endCb=endWorkItem&cEndCb=endOverride", workItem, exception));
                        // Pairs each label with the value of the box its htmlFor points at,
                        // keeping only boxes with an offsetParent, that is, boxes actually
                        // rendered. Boxes inside the hidden message popup have no offsetParent and
                        // are skipped. The result looks like "Composition name=Bonds|Column
                        // name=price|...".
                        const string Shown = "return Array.prototype.filter.call(document.querySelectorAll('label'),function(l){var b=document.getElementById(l.htmlFor);return b&&b.offsetParent;})"
                                             + ".map(function(l){return l.textContent+'='+document.getElementById(l.htmlFor).value;}).join('|');";
                        // The composition name appears once the boxes are filled. The split below
                        // then compares whole entries, so "Comment=" only matches an empty comment
                        // box.
                        chromium.WaitFor(() => ((string)chromium.Run(Shown)).Contains("Composition name=Bonds"));
                        var boxes = ((string)chromium.Run(Shown)).Split('|');
                        foreach (var box in new[] { "Column name=price", "Output value=12.5", "Overwrite value=12.5", "Exception message=price out of range", "Comment=" })
                        {
                            Assert.Contains(box, boxes);
                        }
                        // Looks for the button whose id contains _btnSubmit_102_. It must exist
                        // and also be rendered (non-null offsetParent), not just be present in
                        // hidden markup.
                        Assert.True((bool)chromium.Run("var b=document.querySelector('[id*=_btnSubmit_102_]');return !!b&&b.offsetParent!=null;"), "The Submit transition is not shown.");
                    }
                }
                finally
                {
                    // Rows are removed in the reverse order of their insertion.
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.ui_user_role WHERE username = @user", "@user", _site.UserName);
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.workitem WHERE workitem_id = @id", "@id", workItem);
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.exception_entry WHERE exception_entry_id = @id", "@id", exception);
                }
            }
        }
        /// <summary>
        /// A data input form named in the tree (ctl3DSecurityInput): the entity's add button opens the name box of a new
        /// node, and Enter there (editor_KeyPress) adds the form under the entity, beside the one lhsCBP's add made.
        /// </summary>
        [Fact]
        public void DataInputTreeAddsTheFormNamedInItsBox()
        {
            // Item3 of the returned tuple is what the lhsCBP callback takes as its ent~ value.
            var entity = TestModel.LdmEntity();
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go("pagACInvest.aspx?tabid=8000");
                // The first form is added directly through the lhsCBP callback, so only the second
                // form goes through the tree's own add button and name box.
                chromium.Run("lhsCBP.PerformCallback('add~1|ent~' + arguments[0] + '|name~First form');", entity.Item3);
                // Collapses all whitespace in the tree's text to single spaces. This lets node
                // order be checked as one string, e.g. "... First form Second form".
                const string Tree = "return document.querySelector('[id$=_ldmTree]').innerText.replace(/\\s+/g,' ').trim();";
                chromium.WaitFor(() => ((string)chromium.Run(Tree)).EndsWith("First form", StringComparison.Ordinal));

                // Clicks the first btnAddVis_ button found inside the tree.
                chromium.Run("document.querySelector('[id*=_ldmTree_] [id*=btnAddVis_]').click();");
                const string Box = "document.querySelector('input[id*=txtVisName_EDT_][id$=_I]')";
                // Waits until the name box exists and also has focus, because the keypress below
                // is dispatched to that box.
                chromium.WaitFor(() => (bool)chromium.Run("return !!" + Box + "&&document.activeElement==" + Box + ";"));
                // Sets the name, then dispatches a bubbling, cancelable keypress with keyCode 13
                // (Enter) to the box.
                chromium.Run("var b=" + Box + ";b.value='Second form';b.dispatchEvent(new KeyboardEvent('keypress',{keyCode:13,bubbles:true,cancelable:true}));");
                chromium.WaitFor(() => ((string)chromium.Run(Tree)).EndsWith("First form Second form", StringComparison.Ordinal));
                // Once the form has been added, the name box is no longer in the page.
                Assert.False((bool)chromium.Run("return !!" + Box + ";"));
            }
        }
        /// <summary>
        /// A new distribution's composition: ticking a composition in the list shows it as the chosen one (cbpComposition,
        /// compselect), and Clear takes it away (compclear).
        /// </summary>
        [Fact]
        public void DistributionShowsTheCompositionTickedInItsList()
        {
            // The HTTP-level Browser signs in separately from the Chromium session below. The
            // composition it creates is shared through the database.
            var browser = _site.SignIn();
            var page = browser.Get("pagACInvest.aspx?tabid=700");
            // Creating a composition guarantees the distribution's composition list has at least
            // one row. The eight hex characters of a fresh Guid keep the name unique.
            RulesCompositionTests.Result(browser.Callback("pagACInvest.aspx?tabid=700", page, "cbkNewComposition", "new~1",
                new Dictionary<string, string> { { "txtNewName", "uitestdist" + Guid.NewGuid().ToString("N").Substring(0, 8) } }));
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go("pagACInvest.aspx?tabid=400");
                // Opens the form of a new distribution through the cbpDistribution callback.
                chromium.Run("cbpDistribution.PerformCallback('newfdd~1');");
                // Keeps only grid rows that hold a checkbox, so header and pager rows are not
                // counted or ticked.
                const string Rows = "Array.prototype.filter.call(document.querySelectorAll('[id$=_grdCompositions] tr'),function(r){return !!r.querySelector('input[type=checkbox]');})";
                chromium.WaitFor(() => Convert.ToInt32(chromium.Run("return " + Rows + ".length;")) > 0);
                // Ticks the first row and returns its trimmed text. The chosen-composition box
                // must then show exactly that text.
                var chosen = (string)chromium.Run("var r=" + Rows + "[0];r.querySelector('input[type=checkbox]').click();return r.innerText.trim();");
                const string Current = "return document.querySelector('[id$=_txtCurrentComposition_I]').value;";
                chromium.WaitFor(() => (string)chromium.Run(Current) == chosen);
                chromium.Run("document.querySelector('[id$=_cbpComposition] input[value=Clear]').click();");
                // After Clear, the box must be the empty string.
                chromium.WaitFor(() => (string)chromium.Run(Current) == string.Empty);
            }
        }
    }
}
