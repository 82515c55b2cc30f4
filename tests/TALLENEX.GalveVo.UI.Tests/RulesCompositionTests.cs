/*
 * Exercises the rule builder, rules management, function builder, rule popups and composition
 * screen. Most tests work without a browser: Browser loads a page and replays its callbacks and
 * postbacks with form fields, and Answer carries the body or a Failure. Result strips the header
 * from an ASPxCallback answer, and Scalar checks rows in the adm tables through its own
 * connection. BuildRule and CreateFunction make the rules and functions that tests here and
 * RulePopupHandBackTests start from. Tests that need a real page run in headless Chromium. Names
 * carry eight hex characters of a fresh Guid so they don't collide with rows from earlier runs,
 * and no test here deletes what it made.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>The rule screens (rule builder, rules management, function builder, rule popups) and the composition screen.</summary>
    [Collection("UI site")]
    public class RulesCompositionTests
    {
        /// <summary>
        /// The rule popup opened for process Delivery, subprocess Composition. BuildRule and the
        /// browser tests open it, sometimes with &amp;ruleid= appended.
        /// </summary>
        private const string RulePopup = "popRuleSelection.aspx?process=Delivery&subprocess=Composition";

        private readonly UiSiteFixture _site;

        public RulesCompositionTests(UiSiteFixture site)
        {
            _site = site;
        }

        // The text an ASPxCallback sends back to its CallbackComplete handler: ASP.NET puts "n|" and n characters of
        // event validation before it.
        internal static string Result(Answer answer)
        {
            // Checks there is no failure before parsing, so a failed call is reported as a failure
            // and not as a parse error.
            Assert.Null(answer.Failure);
            var bar = answer.Body.IndexOf('|');
            // Example: for "3|abc0", bar is 1 and the count is 3, so the substring starts at
            // 1+1+3=5 and the result is "0".
            return answer.Body.Substring(bar + 1 + int.Parse(answer.Body.Substring(0, bar)));
        }

        /// <summary>
        /// Opens a new connection for each call and binds one named parameter. It returns the first
        /// column of the first row, or null when there are no rows.
        /// </summary>
        private static object Scalar(string sql, string name, object value)
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue(name, value);
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Builds a conditional rule in the rule builder as its toolbar and rule grid do (new rule, IF and THEN set to fixed
        /// values, save) and returns its master rule id and label.
        /// </summary>
        private static int BuildRule(Browser browser, string label)
        {
            // The page is loaded first because every Callback below is sent from it.
            var page = browser.Get(RulePopup);
            Assert.Null(page.Failure);
            // setupNew starts a new rule named by txtNewName, and the callback must answer "0".
            Assert.Equal("0", Result(browser.Callback(RulePopup, page, "cbkNewCondition", "setupNew~1",
                new Dictionary<string, string> { { "txtNewName", label } })));
            // Loads the new, unsaved rule into the details panel. Its id box then holds "NEW".
            var details = browser.Callback(RulePopup, page, "cbpDetails", "selectnewrule~1");
            Assert.Null(details.Failure);
            Assert.Contains("value=\"NEW\"", details.Body);
            // Sets the IF of rule 0, subrule 0 to the text "1 = 1", and the panel's answer echoes
            // it. The TRUETHEN call that follows sets the returned value to "Approved" the same
            // way.
            Assert.Contains("1 = 1", browser.Callback(RulePopup, page, "cbpDetails",
                "reloadnewrule~1|proc~IF|ruleid~0|subruleid~0|subrulevalue~1 = 1|elseDefault~False|ruleType~L").Body);
            Assert.Contains("Approved", browser.Callback(RulePopup, page, "cbpDetails",
                "reloadnewrule~1|proc~TRUETHEN|ruleid~0|subruleid~0|subrulevalue~Approved|elseDefault~False|ruleType~L").Body);
            // saveNew answers with the new master rule id. int.Parse throws if the answer is
            // anything else.
            var saved = Result(browser.Callback(RulePopup, page, "cbkNewCondition", "saveNew~1",
                new Dictionary<string, string> { { "txtRuleId", "NEW" }, { "txtRuleDetail", label } }));
            return int.Parse(saved);
        }

        [Fact]
        public void RuleBuilderSavesANewConditionalRuleWithItsConditionAndReturnValue()
        {
            var browser = _site.SignIn();
            var label = "uitest rule " + Guid.NewGuid().ToString("N").Substring(0, 8);

            var masterId = BuildRule(browser, label);

            Assert.True(masterId > 0);
            // The saved rule must be enabled, of rule_type 0, in process Delivery, and labelled as
            // given.
            Assert.Equal(label, Scalar("SELECT label FROM adm.rules WHERE master_rule_id = @id AND enabled = 1 AND rule_type = 0 AND process = 'Delivery'", "@id", masterId));
            // Exactly one child rule of the saved rule returns "Approved".
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM adm.child_rules c JOIN adm.rules r ON r.rule_id = c.parent_rule_id WHERE r.master_rule_id = @id AND c.child_rule = 'Approved'", "@id", masterId)));

            // Opened again with the rule's id, the builder shows the saved rule.
            var reopened = browser.Get(RulePopup + "&ruleid=" + masterId);
            Assert.Null(reopened.Failure);
            Assert.Contains("1 = 1", reopened.Body);
            // The reopened builder holds the master rule id as the value of a field.
            Assert.Contains("value=\"" + masterId + "\"", reopened.Body);
        }

        [Fact]
        public void RulesManagementFindsASavedRuleAndPreviewsItsConditions()
        {
            var browser = _site.SignIn();
            var label = "uitest rule " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var masterId = BuildRule(browser, label);

            const string tab = "pagACInvest.aspx?tabid=980";
            var page = browser.Get(tab);
            Assert.Null(page.Failure);
            // The search callback answers with the first page of matching rules.
            var found = browser.Callback(tab, page, "cbpFinder", "search~1");
            Assert.Null(found.Failure);
            // The database may hold more rules than a page of the grid shows: the rule is on one of its pages.
            for (var pageIndex = 1; !found.Body.Contains(label) && pageIndex < 50; pageIndex++)
            {
                // PAGE|n asks for page n. The loop stops at the first answer holding the label or
                // after pages 1 to 49, and the Contains below fails if the label was never found.
                found = browser.Callback(tab, page, "grdAllRules", "PAGE|" + pageIndex);
                Assert.Null(found.Failure);
            }
            Assert.Contains(label, found.Body);

            // The rule grid's custom callback, SelectByMasterId, previews the saved rule. The
            // preview must show its condition and its returned value.
            var preview = browser.Callback(tab, page, "grdRule", "CALLBACK|SelectByMasterId~" + masterId);
            Assert.Null(preview.Failure);
            Assert.Contains("1 = 1", preview.Body);
            Assert.Contains("Approved", preview.Body);
        }

        // A new function made in the function builder (cbkNewFunction); returns its master rule id.
        internal static int CreateFunction(Browser browser, string name)
        {
            // Callbacks are sent from the loaded page. cbkNewFunction answers with the new
            // function's master rule id, which int.Parse turns into the return value.
            const string popup = "pop_function_builder.aspx?funcid=ALL";
            var page = browser.Get(popup);
            Assert.Null(page.Failure);
            return int.Parse(Result(browser.Callback(popup, page, "cbkNewFunction", "new~1",
                new Dictionary<string, string> { { "txtNewFunctionName", name } })));
        }

        [Fact]
        public void FunctionBuilderCreatesAFunctionAndSavesItsExpressionAndResultType()
        {
            var browser = _site.SignIn();
            const string popup = "pop_function_builder.aspx?funcid=ALL";
            var name = "uitest_fn_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var page = browser.Get(popup);
            Assert.Null(page.Failure);

            var id = CreateFunction(browser, name);
            // Loads the new function into the details panel. Its name box must hold the name.
            var details = browser.Callback(popup, page, "cbpFunctionBuilderDetails", "selectnewfunction~" + id);
            Assert.Null(details.Failure);
            Assert.Contains("value=\"" + name + "\"", details.Body);

            // Result type item 1 is Number.
            var saved = browser.Callback(popup, page, "cbpFunctionBuilderDetails", "savefunction~1", new Dictionary<string, string>
            {
                { "txtFunctionName", name }, { "cboResultType", "1" }, { "memoDescription", "adds one" }, { "funcTextArea", "@p1 + 1" },
            });
            Assert.Null(saved.Failure);
            // The expression must be stored as data of the function's enabled rule_type 8 row in
            // process Global, with result_type 3 after choosing combo item 1.
            Assert.Equal("@p1 + 1", Scalar("SELECT data FROM adm.rules WHERE master_rule_id = @id AND enabled = 1 AND rule_type = 8 AND result_type = 3 AND process = 'Global'", "@id", id));
        }

        [Fact]
        public void ExceptionDetailShowsTheRulesExceptionActionAndAddsAnAttribute()
        {
            // existval carries semicolon-separated fields. The asserts below find its message and
            // its attribute on the page.
            const string popup = "popExceptionDetail.aspx?par=0&rule=0&rt=E&exist=1&existval=Price%20missing;5;;ldm.security.isin&else=False&proc=TRUEACTION";
            // This Browser is not signed in: the popup is loaded without SignIn.
            var browser = new Browser(_site);
            var page = browser.Get(popup);

            Assert.Null(page.Failure);
            // The severity list has "Error" selected; the pattern allows whitespace around the
            // text.
            Assert.Matches("selected=\"selected\">\\s*Error\\s*<", page.Body);
            Assert.Contains(">Price missing</textarea>", page.Body);
            Assert.Contains("ldm.security.isin", page.Body);
            // additem adds an attribute to the list, and the refreshed panel must show it.
            var added = browser.Callback(popup, page, "cbpAttRefresh", "additem~ldm.security.name");
            Assert.Null(added.Failure);
            Assert.Contains("ldm.security.name", added.Body);
        }

        [Fact]
        public void ExceptionDetailKeepsOneSeverityListOnAPostBack()
        {
            const string popup = "popExceptionDetail.aspx?par=0&rule=0&rt=E&exist=1&existval=Price%20missing;5;;ldm.security.isin&else=False&proc=TRUEACTION";
            var browser = new Browser(_site);
            var page = browser.Get(popup);
            Assert.Null(page.Failure);

            // Posts the page back with cboSeverity as the event target and an empty argument.
            var posted = browser.PostBack(popup, page, "cboSeverity", "", new Dictionary<string, string>());
            Assert.Null(posted.Failure);
            // The "Error" option appears exactly once in the posted-back page, so the severity
            // list has not been filled a second time.
            Assert.Equal(1, System.Text.RegularExpressions.Regex.Matches(posted.Body, ">\\s*Error\\s*</option>").Count);
        }

        [Fact]
        public void FunctionBuilderPutsACommaBeforeARepeatedArgument()
        {
            var browser = _site.SignIn();
            const string popup = "pop_function_builder.aspx?funcid=ALL";
            var page = browser.Get(popup);
            var id = CreateFunction(browser, "uitest_fn_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // Writes two CRLF-separated parameter lines, for a and for b, straight into the
                // function's row. The builder then reads them as the function's parameters.
                UiSiteFixture.Execute(connection, "UPDATE adm.rules SET expected_parameter_string = @p WHERE master_rule_id = @id", "@p", "a|1|1|0\r\nb|2|1|1", "@id", id);
            }

            // With paramCount 2, the full text must end "(a, b, b)": b is repeated, and a comma
            // and a space separate every argument.
            Assert.EndsWith("(a, b, b)", Result(browser.Callback(popup, page, "cbkGetRuleFullText", "ruleid~" + id + "|paramCount~2")));
        }

        [Fact]
        public void FixedValueEntryOffersTheValueBoxAndNamesTheOpenersReturnMethod()
        {
            // Loaded without signing in. The query string names the opener's popup and return
            // method.
            var page = new Browser(_site).Get("popRuleFixedValueEntry.aspx?colID=1&CVID=0&rulescope=simple&proc=MAP&coltype=fixedvalue&parentPopup=c_popRuleSelection&returnJSMethod=CloseRuleSelection_MAP");

            Assert.Null(page.Failure);
            Assert.Contains("id=\"txtFixedValue\"", page.Body);
            // The markup sets the popup's client properties to the parent's CloseRuleSelection_MAP
            // and the parent window's c_popRuleSelection.
            Assert.Contains("s.cpParentReturnMethod=CloseRuleSelection_MAP;s.cpParentPopup=window.parent.c_popRuleSelection;", page.Body);
        }

        [Fact]
        public void CompositionScreenDefinesANewCompositionAndOpensIt()
        {
            var browser = _site.SignIn();
            const string tab = "pagACInvest.aspx?tabid=700";
            var name = "uitestcomp" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var page = browser.Get(tab);
            Assert.Null(page.Failure);

            // cbkNewComposition answers with the new composition's master rule id.
            var id = int.Parse(Result(browser.Callback(tab, page, "cbkNewComposition", "new~1",
                new Dictionary<string, string> { { "txtNewName", name } })));
            // The composition must be stored as an enabled rule_type 17 row in process Delivery,
            // named as given.
            Assert.Equal(name, Scalar("SELECT rule_name FROM adm.rules WHERE master_rule_id = @id AND enabled = 1 AND rule_type = 17 AND process = 'Delivery'", "@id", id));

            var opened = browser.Callback(tab, page, "cbpRuleDetail", "selectnewrule~" + id);
            Assert.Null(opened.Failure);
            Assert.Contains("value=\"" + name + "\"", opened.Body);
            // The rule list's custom callback with newruleid must list the new composition by
            // name.
            var list = browser.Callback(tab, page, "grdRuleList", "CUSTOM|newruleid~" + id);
            Assert.Null(list.Failure);
            Assert.Contains(name, list.Body);
        }

        /// <summary>
        /// Picks two attributes of an LDM entity as columns of a new composition (popColumnPicker), then moves the second
        /// up in the column order (popColumnSelection). Needs an LDM entity with two attributes besides its key.
        /// </summary>
        [Fact]
        public void ColumnPickerAddsColumnsAndColumnSelectionReordersThem()
        {
            var browser = _site.SignIn();
            const string tab = "pagACInvest.aspx?tabid=700";
            var page = browser.Get(tab);
            var id = int.Parse(Result(browser.Callback(tab, page, "cbkNewComposition", "new~1",
                new Dictionary<string, string> { { "txtNewName", "uitestcomp" + Guid.NewGuid().ToString("N").Substring(0, 8) } })));
            Assert.Null(browser.Callback(tab, page, "cbpRuleDetail", "selectnewrule~" + id).Failure);
            // Item1 of the entity tuple is the id the column picker takes as focusid.
            var entityId = TestModel.LdmEntity().Item1;

            var picker = "popColumnPicker.aspx?cvid=" + id + "&focusid=" + entityId + "&focustext=LDM&defaultdatasource=";
            var attributes = browser.Get(picker);
            Assert.Null(attributes.Failure);
            // Takes the numeric keys from the picker's script, where the quotes are HTML-encoded
            // as &#39;.
            var keys = System.Text.RegularExpressions.Regex.Matches(attributes.Body, "var k=&#39;(\\d+)&#39;");
            Assert.True(keys.Count >= 2, "the entity offers fewer than two attributes");
            // The label cells are the cells followed by a cell starting with "ldm.". The first two
            // labels are expected to belong to the first two keys.
            var labels = System.Text.RegularExpressions.Regex.Matches(attributes.Body, "<td>([^<]+)</td><td>ldm\\.");
            // Sends the grid's selection state as JSON, e.g. {"s":["12","15"],"f":-1}, so the
            // first two attributes are chosen. cbkUseColumns must answer "0".
            Assert.Equal("0", Result(browser.Callback(picker, attributes, "cbkUseColumns", "use~1", new Dictionary<string, string>
            {
                { "grdColumnPicker", "{\"s\":[\"" + keys[0].Groups[1].Value + "\",\"" + keys[1].Groups[1].Value + "\"],\"f\":-1}" },
            })));

            var order = "popColumnSelection.aspx?cvid=" + id;
            var columns = browser.Get(order);
            Assert.Null(columns.Failure);
            // The column order lists the first picked attribute at position 1.
            Assert.Matches("<td>1</td><td>" + labels[0].Groups[1].Value + "</td>", columns.Body);
            // Selects row key "2" and sends the grid's custom "up" command. Afterwards, position 1
            // must hold the second label.
            var moved = browser.Callback(order, columns, "grdColumnOrder", "CUSTOM|up",
                new Dictionary<string, string> { { "grdColumnOrder", "{\"s\":[\"2\"],\"f\":-1}" } });
            Assert.Null(moved.Failure);
            Assert.Matches("<td>1</td><td>" + labels[1].Groups[1].Value + "</td>", moved.Body);
        }

        [Fact]
        public void SimpleRuleSelectorPicksAFunctionForTheColumnRule()
        {
            var browser = _site.SignIn();
            var name = "uitest_fn_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var id = CreateFunction(browser, name).ToString();
            const string popup = "popSimpleRuleSelector.aspx?colID=1&CVID=0&rulescope=simple&proc=MAP&coltype=function&parentPopup=c_popRuleSelection&returnJSMethod=CloseRuleSelection_MAP";
            var page = browser.Get(popup);
            Assert.Null(page.Failure);
            // The selector page lists the new function by name.
            Assert.Contains(name, page.Body);

            var found = browser.Callback(popup, page, "cbpFunctionFinder", "ruleid~" + id);
            Assert.Null(found.Failure);
            // The finder's answer carries the grid's selection state with the function's id. The
            // quotes are HTML-encoded in the body.
            Assert.Contains("{&quot;s&quot;:[&quot;" + id + "&quot;]", found.Body);
            // SELRULE takes the function selected in grdFunctions into the rule grid, which must
            // then show a link named after it.
            var chosen = browser.Callback(popup, page, "grdRule", "CALLBACK|proc~SELRULE",
                new Dictionary<string, string> { { "grdFunctions", "{\"s\":[\"" + id + "\"],\"f\":-1}" } });
            Assert.Null(chosen.Failure);
            Assert.Contains(">" + name + "</a>", chosen.Body);
        }

        /// <summary>
        /// In the browser: a parameter of the function chosen in the simple rule selector takes an LDM attribute from the entry
        /// options (its right click, LDM attribute, a search in the attribute list).
        /// </summary>
        [Fact]
        public void SimpleRuleSelectorParameterTakesAnLdmAttributeFromTheEntryOptions()
        {
            // The return value of LdmEntity is not used here.
            TestModel.LdmEntity();
            // The name sorts first, so that the function is on the first page of the function list.
            var name = "a_uitest_fn_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            JScriptTests.AddFunction(name, "%1", "value");
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go("popSimpleRuleSelector.aspx?colID=1&CVID=0&rulescope=simple&proc=MAP&coltype=function&parentPopup=c_popRuleSelection&returnJSMethod=CloseRuleSelection_MAP");
                chromium.Run("var n=arguments[0];Array.prototype.filter.call(document.querySelectorAll('[id$=_grdFunctions] a'),function(a){return a.textContent==n;})[0].click();", name);
                // The second link of the rule grid, which the test treats as the function's
                // parameter.
                const string Parameter = "document.querySelectorAll('[id*=_grdRule_] a')[1]";
                chromium.WaitFor(() => (bool)chromium.Run("return !!" + Parameter + ";"));
                // Fires a contextmenu event on the parameter link, then clicks the link whose text
                // is exactly "LDM attribute".
                chromium.Run(Parameter + ".dispatchEvent(new MouseEvent('contextmenu',{bubbles:true,cancelable:true}));"
                             + "Array.prototype.filter.call(document.querySelectorAll('a'),function(a){return a.textContent=='LDM attribute';})[0].click();");
                const string Options = "document.getElementById('popRuleEntryOptions')";
                // Waits until the entry options popup is shown and its text mentions ldm.
                chromium.WaitFor(() => (bool)chromium.Run("var o=" + Options + ";return o.style.display==''&&o.innerText.indexOf('ldm')>=0;"));
                chromium.Run("var o=" + Options + ";o.querySelector('[id$=_bedDestination_I]').value='isin';o.querySelector('input[value=Search]').click();");
                // Returns false until the search results hold ldm.mm_security.isin. It then
                // selects that option and fires change, as a user's pick would.
                chromium.WaitFor(() => (bool)chromium.Run("var l=document.querySelector('select[id$=_lstDestination_I]');for(var i=0;i<l.options.length;i++)if(l.options[i].text=='ldm.mm_security.isin'){l.selectedIndex=i;l.dispatchEvent(new Event('change'));return true;}return false;"));
                // Picking the attribute must set the parameter link's title to it.
                chromium.WaitFor(() => (string)chromium.Run("var a=" + Parameter + ";return a?a.title:'';") == "ldm.mm_security.isin");
            }
        }

        /// <summary>
        /// In the browser: a new condition's Add after and Remove links show their images, so they have a size and a user's
        /// click reaches them. Add after adds an If row, and Remove takes it away.
        /// </summary>
        [Fact]
        public void NewConditionsAddAfterAndRemoveLinksAreImagesThatAClickReaches()
        {
            const string AddAfter = "a[title='Add If-Then-Return After Current Condition']";
            const string Remove = "a[title='Remove If - Then Condition']";
            // Finds the link given as arguments[0] and the img inside it. i is undefined when
            // either is missing.
            const string Image = "var a=document.querySelector(arguments[0]),i=a&&a.querySelector('img');";
            const string Rows = "return document.querySelectorAll(arguments[0]).length;";
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go(RulePopup);
                chromium.Run("Array.prototype.filter.call(document.querySelectorAll('a'),function(a){return a.textContent=='New';})[0].click();"
                             + "document.querySelector('[id$=_txtNewName_I]').value=arguments[0];document.querySelector('input[value=Create]').click();",
                             "uitest cond " + Guid.NewGuid().ToString("N").Substring(0, 8));
                foreach (var link in new[] { AddAfter, Remove })
                {
                    // Waits for the image to finish loading before measuring it, since an unloaded
                    // image has no natural width yet.
                    chromium.WaitFor(() => (bool)chromium.Run(Image + "return !!i&&i.complete;", link));
                    // A naturalWidth above 0 means the image really loaded. An offsetWidth above 0
                    // means the link takes up space on the page.
                    Assert.True((bool)chromium.Run(Image + "return i.naturalWidth>0&&a.offsetWidth>0;", link), link);
                }
                chromium.Click(AddAfter);
                // Each condition row has one Remove link, so counting them counts rows: 2 after
                // Add after, 1 after Remove.
                chromium.WaitFor(() => Convert.ToInt32(chromium.Run(Rows, Remove)) == 2);
                chromium.Click(Remove);
                chromium.WaitFor(() => Convert.ToInt32(chromium.Run(Rows, Remove)) == 1);
            }
        }

        /// <summary>
        /// In the browser: a rule changed in the rule builder is saved (Save the changes: Yes) before a rule of the list opens.
        /// </summary>
        [Fact]
        public void RuleBuilderSavesTheChangedRuleBeforeARuleOfTheListOpens()
        {
            // The rule is built over HTTP and then opened in the browser by its master rule id.
            var id = BuildRule(_site.SignIn(), "uitest rule " + Guid.NewGuid().ToString("N").Substring(0, 8));
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go(RulePopup + "&ruleid=" + id);
                const string Rule = "document.querySelector('[id$=_grdRule]').innerText";
                // Stubs prompt to answer "2 = 2" and right-clicks the "1 = 1" condition, changing
                // it without a dialog.
                chromium.Run("window.prompt=function(){return '2 = 2';};Array.prototype.filter.call(document.querySelectorAll('[id*=_grdRule_] a'),function(a){return a.textContent=='1 = 1';})[0]"
                             + ".dispatchEvent(new MouseEvent('contextmenu',{bubbles:true,cancelable:true}));");
                chromium.WaitFor(() => (bool)chromium.Run("return " + Rule + ".indexOf('2 = 2')>=0;"));
                // window.shown marks the current page. A full reload drops it, so !window.shown
                // below shows that the page has been loaded again. The click opens the same rule
                // from the list.
                chromium.Run("window.shown=true;document.querySelector('[id$=_grdAllRules] a[onclick=\"openRule(" + id + ");\"]').click();");
                // Answers Yes in saveWarnpopup.
                chromium.Run("Array.prototype.filter.call(document.getElementById('saveWarnpopup').querySelectorAll('input,button'),function(b){return (b.value||b.textContent)=='Yes';})[0].click();");
                // The reloaded rule still shows "2 = 2", so the change was saved before the rule
                // was opened again.
                chromium.WaitFor(() => (bool)chromium.Run("return !window.shown&&!!document.querySelector('[id$=_grdRule]')&&" + Rule + ".indexOf('2 = 2')>=0;"));
            }
        }

        /// <summary>
        /// In the browser: the rules opened on rules management are added to the recently used, which the rule builder lists.
        /// </summary>
        [Fact]
        public void RulesOpenedOnRulesManagementAreListedAsRecentlyUsed()
        {
            var browser = _site.SignIn();
            BuildRule(browser, "uitest rule " + Guid.NewGuid().ToString("N").Substring(0, 8));
            // Two rules are built so that the search lists at least two to open.
            BuildRule(browser, "uitest rule " + Guid.NewGuid().ToString("N").Substring(0, 8));
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go("pagACInvest.aspx?tabid=980");
                chromium.Run("document.querySelector('input[value=Search]').click();");
                const string Links = "document.querySelectorAll('[id$=_grdAllRules] a[onclick*=SelectByMasterId]')";
                chromium.WaitFor(() => Convert.ToInt32(chromium.Run("return " + Links + ".length;")) > 1);
                // Opens the first two rules listed, one after the other.
                chromium.Run(Links + "[0].click();" + Links + "[1].click();");
                // The rule builder as the user's session opens it next, read without leaving the page.
                const string Recent = "var x=new XMLHttpRequest();x.open('GET','" + RulePopup + "',false);x.send();"
                                      + "var l=new DOMParser().parseFromString(x.responseText,'text/html').querySelector('select[id$=_lstRecentFunctions_I]');return l?l.options.length:-1;";
                chromium.WaitFor(() => Convert.ToInt32(chromium.Run(Recent)) == 2);
            }
        }

        [Fact]
        public void RunCompositionQueuesACompositionWorker()
        {
            var browser = _site.SignIn();
            const string tab = "pagACInvest.aspx?tabid=700";
            var name = "uitestcomp" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var page = browser.Get(tab);
            // The id stays a string because it goes straight into the callback argument and the
            // form.
            var id = Result(browser.Callback(tab, page, "cbkNewComposition", "new~1", new Dictionary<string, string> { { "txtNewName", name } }));
            Assert.Null(browser.Callback(tab, page, "cbpRuleDetail", "selectnewrule~" + id).Failure);

            // The form as the user leaves it: the composition opened (its id in lblRuleId), a focus entity chosen.
            var form = new Dictionary<string, string>
            {
                { "lblRuleId", id }, { "txtName", name }, { "cboFocus", "0" }, { "cboDefaultDS", "0" }, { "cboDataSource", "src" },
                { "cboDefaultSourceQuality", "1" }, { "cboOtherSourcesQuality", "2" }, { "txtRunNote", "run by the UI tests" },
            };
            // The first run must answer "0".
            Assert.Equal("0", Result(browser.Callback(tab, page, "cbkRunComposition", "runcomp~" + id, form)));

            // The first run leaves a worker row named after the composition, in state Waiting,
            // with current activity Composition.
            Assert.Equal("Waiting", Scalar("SELECT state FROM adm.workers WHERE worker_name = @name AND current_activity = 'Composition'", "@name", name));
            // Running again while that worker is still waiting must answer "-2".
            Assert.Equal("-2", Result(browser.Callback(tab, page, "cbkRunComposition", "runcomp~" + id, form)));
        }

        /// <summary>Looks an LDM attribute up by the text of its label in the attribute popup. Needs an LDM entity with an attribute.</summary>
        [Fact]
        public void AttributeSelectionFindsAnLdmAttributeByItsLabel()
        {
            string entity, attribute, label;
            // Takes the entity's attribute with the highest attribute_id, together with its
            // entity's name and its label.
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var command = new SqlCommand("SELECT TOP 1 e.entity_name, a.attribute_name, a.attribute_label FROM mdm.[_attribute] a "
                + "JOIN mdm.[_attribute_group] g ON g.attribute_group_id = a.attribute_group_id JOIN mdm.[_entity] e ON e.entity_id = g.entity_id "
                + "WHERE e.entity_id = @id ORDER BY a.attribute_id DESC", connection))
            {
                command.Parameters.AddWithValue("@id", TestModel.LdmEntity().Item1);
                using (var reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read(), "the ldm schema holds no attribute");
                    entity = reader.GetString(0);
                    attribute = reader.GetString(1);
                    label = reader.GetString(2);
                }
            }
            // The label is escaped because it travels inside colText as ldm.x.<label>.
            var popup = "popRuleAttributeSelection.aspx?proc=MAP&colID=&coltype=ldm&CVID=0&rulescope=attribute&colText=ldm.x." + Uri.EscapeDataString(label)
                + "&parentPopup=c_popRuleSelection&returnJSMethod=CloseRuleSelection_MAP";
            var browser = _site.SignIn();
            var page = browser.Get(popup);

            Assert.Null(page.Failure);
            // Regex.Escape keeps the dots of ldm.<entity>.<attribute> literal. Whitespace is
            // allowed around the option text.
            var option = ">\\s*" + System.Text.RegularExpressions.Regex.Escape("ldm." + entity + "." + attribute) + "\\s*</option>";
            Assert.Matches(option, page.Body);
            // Searching with the lowercased label must still list the attribute.
            var searched = browser.Callback(popup, page, "lstDestination", "desttxt~" + label.ToLowerInvariant());
            Assert.Null(searched.Failure);
            Assert.Matches(option, searched.Body);
        }
    }
}
