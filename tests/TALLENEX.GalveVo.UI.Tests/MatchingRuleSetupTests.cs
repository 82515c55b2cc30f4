using System;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// The matching manager's setup in headless Chromium: the first matching rule of an ldm entity, which its tree does
    /// not list before it has one; and the match keys of a rule opened on the Matching tab (780).
    /// </summary>
    [Collection("UI site")]
    public class MatchingRuleSetupTests
    {
        private const string Tree = "var row=function(t,rule){return Array.prototype.filter.call(document.querySelectorAll('[id$=_ruleTree] tr'),function(r){"
                                    + "return r.innerText.trim().endsWith(t)&&!!r.querySelector('[vItem]')==rule;})[0];};";
        internal const string Choose = MappingAdminBrowserTests.Choose;
        internal const string Link = "var link=function(t){return Array.prototype.filter.call(document.querySelectorAll('[id$=_grdMatchRules] a'),function(a){return a.textContent.trim()==t;})[0];};";
        private const string Content = "return document.querySelector('[id$=_contentCBP]').innerText;";

        private readonly UiSiteFixture _site;

        public MatchingRuleSetupTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// Add matching rule asks for the schema, the entity, its scope and a name, and the rule shows in the setup view and
        /// under its entity in the tree. On the tab opened again, a click on the entity's row (no rule active yet) loads
        /// nothing and fails nothing; its rule opens, takes a match key on isin with a quality, and is saved with it; opened
        /// again, the key's Edit changes its quality.
        /// </summary>
        [Fact]
        public void FirstMatchingRuleOfAnEntityIsAddedOpenedAndTakesAMatchKey()
        {
            var label = "mr" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var name = label + " rule";
            TestModel.CreateLdmEntity(_site.SignIn(), label, "isin");
            long rule = 0;
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    chromium.SignIn();
                    chromium.Go("pagACInvest.aspx?tabid=782");
                    rule = AddRule(chromium, label, name);
                    chromium.WaitFor(() => (bool)chromium.Run(Tree + "return !!row(arguments[0],false);", label));

                    chromium.Go("pagACInvest.aspx?tabid=782");
                    chromium.Run(Tree + "window.alerts=[];window.alert=function(m){alerts.push(m);};window.loads=0;var p=contentCBP.PerformCallback;contentCBP.PerformCallback=function(){loads++;return p.apply(this,arguments);};"
                                 + "row(arguments[0],false).click();", label);
                    chromium.WaitFor(() => (string)chromium.Run("return String(ruleTree.GetFocusedNodeKey());") != "");
                    chromium.Run(Tree + "row(arguments[0],false).querySelector('a').click();", label);
                    chromium.WaitFor(() => (bool)chromium.Run(Tree + "return !!row(arguments[0],true);", name));
                    Assert.Equal(0L, Convert.ToInt64(chromium.Run("return loads;")));
                    chromium.Run(Tree + "row(arguments[0],true).click();", name);
                    chromium.WaitFor(() => ((string)chromium.Run(Content)).Contains("Name: " + name));

                    chromium.Run(Link + "link('New').click();");
                    chromium.WaitFor(() => (bool)chromium.Run("return !!document.querySelector('input[id$=_btnDisplayAttributes_I]');"));
                    chromium.Run(Choose + Link + "document.querySelector('input[id$=_btnDisplayAttributes_I]').value='isin';choose(document.querySelector('[id$=_DXEditFormTable] select'),'Good Match');link('Update').click();");
                    chromium.WaitFor(() => !(bool)chromium.Run("return !!document.querySelector('input[id$=_btnDisplayAttributes_I]');"));
                    Assert.Matches("1\\s+isin\\s+Good Match", (string)chromium.Run("return document.querySelector('[id$=_grdMatchRules]').innerText;"));
                    chromium.Run("document.querySelector('input[value=Save]').click();");
                    chromium.WaitFor(() => Convert.ToInt64(Scalar("SELECT COUNT(*) FROM adm.rules r JOIN adm.child_rules c ON c.parent_rule_id = r.rule_id WHERE r.master_rule_id = @id AND r.enabled = 1 AND c.child_rule = @name", "@id", rule, "@name", name + " MatchRuleChild 1")) == 1);
                    Assert.Empty((object[])chromium.Run("return alerts;"));

                    // On the tab opened again, the saved key's Edit shows its attributes, and Update saves its new quality.
                    OpenRule(chromium, label, name);
                    chromium.Run("document.querySelector('input[value=\"Matching rule\"]').click();");
                    chromium.WaitFor(() => (bool)chromium.Run(Link + "return !!link('Edit');"));
                    chromium.Run(Link + "link('Edit').click();");
                    chromium.WaitFor(() => (string)chromium.Run("var b=document.querySelector('input[id*=_btnDisplayAttributes][id$=_I]');return b?b.value:'';") == "isin");
                    chromium.Run(Choose + Link + "choose(document.querySelector('[id$=_DXEditFormTable] select'),'Fair Match');link('Update').click();");
                    chromium.WaitFor(() => Convert.ToInt64(Scalar("SELECT COUNT(*) FROM adm.rules r JOIN adm.child_rules c ON c.parent_rule_id = r.rule_id WHERE r.rule_name = @name AND r.enabled = 1 AND c.child_rule = '2'", "@name", name + " MatchRuleChild 1")) == 1);
                }
                finally
                {
                    if (rule != 0)
                    {
                        MappingMatchingTests.DeleteRule(rule);
                    }
                }
            }
        }

        /// <summary>
        /// The tree's name box (an entity's add button, Enter) adds a rule of no scope where the entity has no rule left:
        /// here its saved rule is deleted after the save (as by another user), while the tree still lists the entity. The
        /// new rule is listed under the entity's row.
        /// </summary>
        [Fact]
        public void RuleNamedInTheTreesBoxIsListedUnderItsEntityWhenTheEntityHasNoRuleLeft()
        {
            var label = "mr" + Guid.NewGuid().ToString("N").Substring(0, 8);
            TestModel.CreateLdmEntity(_site.SignIn(), label, "isin");
            long rule = 0;
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    chromium.SignIn();
                    chromium.Go("pagACInvest.aspx?tabid=782");
                    rule = AddRule(chromium, label, label + " saved");
                    chromium.WaitFor(() => (bool)chromium.Run(Tree + "return !!row(arguments[0],false);", label));
                    chromium.Run("document.querySelector('[id$=_ruleTree]').setAttribute('data-old','1');document.querySelector('input[value=Save]').click();");
                    chromium.WaitFor(() => (bool)chromium.Run("var t=document.querySelector('[id$=_ruleTree]');return !!t&&!t.hasAttribute('data-old');"));
                    MappingMatchingTests.DeleteRule(rule);

                    chromium.Run(Tree + "row(arguments[0],false).querySelector('[id*=btnAddVis_]').click();", label);
                    const string Box = "document.querySelector('input[id*=txtVisName_EDT_][id$=_I]')";
                    chromium.WaitFor(() => (bool)chromium.Run("return !!" + Box + ";"));
                    chromium.Run("var b=" + Box + ";b.value=arguments[0];b.dispatchEvent(new KeyboardEvent('keypress',{keyCode:13,bubbles:true,cancelable:true}));", label + " boxed");
                    const string Error = "document.querySelector('[id$=_ruleTree] .dxtlError')";
                    chromium.WaitFor(() => (bool)chromium.Run(Tree + "return !!row(arguments[0],true)||alerts.length>0||!!" + Error + ";", label + " boxed"));
                    Assert.Equal("", chromium.Run("var e=" + Error + ";return e?e.textContent:'';"));
                    Assert.Empty((object[])chromium.Run("return alerts;"));
                    Assert.Matches(label + "\\s+" + label + " boxed", (string)chromium.Run("return document.querySelector('[id$=_ruleTree]').innerText;"));
                }
                finally
                {
                    if (rule != 0)
                    {
                        MappingMatchingTests.DeleteRule(rule);
                    }
                }
            }
        }

        /// <summary>
        /// On the Matching tab (780) the rule ticked in its list takes the keys isin (Good Match) and sec_name (Poor Match)
        /// with New; isin's Edit changes its quality to Fair Match, sec_name's Delete removes it, and Save saves the rule
        /// with isin alone. Ticked again on the tab opened anew, the rule lists isin with Fair Match and no sec_name.
        /// </summary>
        [Fact]
        public void MatchingTabAddsEditsAndDeletesTheMatchKeysOfTheTickedRule()
        {
            var label = "mt" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var name = label + " rule";
            TestModel.CreateLdmEntity(_site.SignIn(), label, "isin", "sec_name");
            const string Row = MappingAdminBrowserTests.Row;
            const string Command = Row + "var command=function(key,t){return Array.prototype.filter.call(row('[id$=_grdMatchRules]',key).querySelectorAll('a'),function(a){return a.textContent.trim()==t;})[0];};";
            const string Keys = "return document.querySelector('[id$=_grdMatchRules]').innerText;";
            const string Box = "return !!document.querySelector('input[id*=_btnDisplayAttributes][id$=_I]');";
            long rule = 0;
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    chromium.SignIn();
                    chromium.Go("pagACInvest.aspx?tabid=782");
                    rule = AddRule(chromium, label, name);
                    chromium.WaitFor(() => (bool)chromium.Run(Tree + "return !!row(arguments[0],false);", label));
                    Action open = () =>
                    {
                        chromium.Go("pagACInvest.aspx?tabid=780");
                        chromium.Run(Row + "row('[id$=_grdRuleList]',arguments[0]).querySelector('input[type=checkbox]').click();", name);
                        chromium.WaitFor(() => ((string)chromium.Run(Content)).Contains("Name: " + name));
                    };
                    open();
                    foreach (var key in new[] { new[] { "isin", "Good Match" }, new[] { "sec_name", "Poor Match" }, new[] { "isin", "Fair Match" } })
                    {
                        chromium.Run(Command + Link + (key[1] == "Fair Match" ? "command('isin','Edit').click();" : "link('New').click();"));
                        chromium.WaitFor(() => (bool)chromium.Run(Box));
                        chromium.Run(Choose + Link + "document.querySelector('input[id*=_btnDisplayAttributes][id$=_I]').value=arguments[0];choose(document.querySelector('[id$=_DXEditFormTable] select'),arguments[1]);link('Update').click();", key[0], key[1]);
                        chromium.WaitFor(() => !(bool)chromium.Run(Box));
                    }
                    chromium.Run(Command + "command('sec_name','Delete').click();");
                    chromium.WaitFor(() => !((string)chromium.Run(Keys)).Contains("sec_name"));
                    chromium.Run("document.querySelector('[id$=_contentCBP]').setAttribute('data-old','1');document.querySelector('input[value=Save]').click();");
                    chromium.WaitFor(() => (bool)chromium.Run("return !document.querySelector('[id$=_contentCBP]').hasAttribute('data-old');"));
                    Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM adm.rules r JOIN adm.child_rules c ON c.parent_rule_id = r.rule_id WHERE r.master_rule_id = @id AND r.enabled = 1 AND c.child_rule LIKE '% MatchRuleChild %'", "@id", rule)));

                    // Another tab first, so that the Matching tab keeps nothing of the rule in the session.
                    chromium.Go("pagACInvest.aspx?tabid=782");
                    chromium.WaitFor(() => (bool)chromium.Run(Tree + "return !!row(arguments[0],false);", label));
                    open();
                    Assert.Matches("1\\s+isin\\s+Fair Match", (string)chromium.Run(Keys));
                    Assert.DoesNotContain("sec_name", (string)chromium.Run(Keys));
                }
                finally
                {
                    if (rule != 0)
                    {
                        MappingMatchingTests.DeleteRule(rule);
                    }
                }
            }
        }

        /// <summary>
        /// A rule opened from the tree and renamed with Rename (its row becomes its name box, Enter ends the edit): an empty
        /// name is refused, a new one is listed under the entity, also on the tab opened again from its menu item (the rename
        /// is held in the session's rule list; the user has the administrators' role, whose menu has the item).
        /// </summary>
        [Fact]
        public void RuleRenamedInTheTreesBoxIsListedOnTheTabOpenedAgain()
        {
            var label = "mr" + Guid.NewGuid().ToString("N").Substring(0, 8);
            TestModel.CreateLdmEntity(_site.SignIn(), label, "isin");
            long rule = 0;
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    Scalar("INSERT INTO adm.ui_user_role (roleid, username) VALUES (1, @user)", "@user", _site.UserName);
                    chromium.SignIn();
                    chromium.Go("pagACInvest.aspx?tabid=782");
                    rule = AddRule(chromium, label, label + " rule");
                    OpenRule(chromium, label, label + " rule");

                    chromium.Run("document.querySelector('input[value=Rename]').click();");
                    const string Box = "document.querySelector('input[id*=txtVisName_EDT_][id$=_I]')";
                    const string Enter = "var b=" + Box + ";b.value=arguments[0];b.dispatchEvent(new KeyboardEvent('keypress',{keyCode:13,bubbles:true,cancelable:true}));";
                    chromium.WaitFor(() => (bool)chromium.Run("return !!" + Box + "&&document.activeElement==" + Box + ";"));
                    chromium.Run(Enter, "");
                    chromium.WaitFor(() => (bool)chromium.Run("var e=document.querySelector('[id$=_ruleTree] .dxtlError');return !!e&&e.textContent=='Matching rule name cannot be empty.';"));
                    chromium.Run(Enter, label + " renamed");
                    chromium.WaitFor(() => (bool)chromium.Run(Tree + "return !!row(arguments[0],true);", label + " renamed"));

                    chromium.Run("window.old=1;Array.prototype.filter.call(document.querySelectorAll('a'),function(a){return (a.getAttribute('onclick')||'').indexOf(\"name:'782'\")>=0;})[0].click();");
                    chromium.WaitFor(() => (bool)chromium.Run("return !window.old&&document.readyState=='complete'&&!!document.querySelector('[id$=_ruleTree]');"));
                    chromium.Run(Tree + "var a=row(arguments[0],false).querySelector('a');if(a.getAttribute('onclick').indexOf('EXPAND')>=0)a.click();", label);
                    chromium.WaitFor(() => (bool)chromium.Run(Tree + "return !!row(arguments[0],true);", label + " renamed"));
                }
                finally
                {
                    Scalar("DELETE FROM adm.ui_user_role WHERE username = @user", "@user", _site.UserName);
                    if (rule != 0)
                    {
                        MappingMatchingTests.DeleteRule(rule);
                    }
                }
            }
        }

        /// <summary>
        /// Of an entity's two rules, each of another scope tag (its tag rules give two), the second saved with the first's
        /// scope and a note is refused with the scope check's message, and its note is not saved.
        /// </summary>
        [Fact]
        public void RuleSavedWithTheScopeOfAnotherRuleOfItsEntityIsRefused()
        {
            var label = "ms" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var browser = _site.SignIn();
            var entity = TestModel.CreateLdmEntity(browser, label, "isin");
            const string Tags = "INSERT INTO adm.tag_type (tag_type_name, locked) VALUES (@name, 0) "
                                + "INSERT INTO adm.tag (tag_type_id, tag_label, tag_data) SELECT tag_type_id, @name + ' one', 'x' FROM adm.tag_type WHERE tag_type_name = @name "
                                + "INSERT INTO adm.tag (tag_type_id, tag_label, tag_data) SELECT tag_type_id, @name + ' two', 'x' FROM adm.tag_type WHERE tag_type_name = @name "
                                + "INSERT INTO adm.tag_rule (entity_name, where_clause, tag_id, active, rule_type_id, tag_rule_name) "
                                + "SELECT 'ldm.' + @name, '1 = 1', tag_id, 1, 33, tag_label FROM adm.tag WHERE tag_label LIKE @name + ' %'";
            Scalar(Tags, "@name", label);
            var one = Scalar("SELECT tag_id FROM adm.tag WHERE tag_label = @name", "@name", label + " one");
            var two = Scalar("SELECT tag_id FROM adm.tag WHERE tag_label = @name", "@name", label + " two");
            var rules = new System.Collections.Generic.List<long>();
            try
            {
                var schema = Scalar("SELECT schema_id FROM mdm.[_entity] WHERE entity_id = @id", "@id", entity);
                var page = browser.Get("pagACInvest.aspx?tabid=782");
                foreach (var rule in new[] { Tuple.Create(one, " one rule"), Tuple.Create(two, " two rule") })
                {
                    var added = browser.Callback("pagACInvest.aspx?tabid=782", page, "cbkAddMatchingRule", "sch~" + schema + "|ent~" + entity + "|scope~" + rule.Item1 + "|name~" + label + rule.Item2);
                    Assert.Contains("New Rule Id:|", added.Body);
                    rules.Add(Convert.ToInt64(Scalar("SELECT master_rule_id FROM adm.rules WHERE rule_name = @name AND enabled = 1", "@name", label + rule.Item2)));
                }

                using (var chromium = new Chromium(_site))
                {
                    chromium.SignIn();
                    OpenRule(chromium, label, label + " two rule");
                    chromium.Run(Choose + "choose(document.querySelector('select[id$=_cbxScope_I]'),arguments[0]);document.querySelector('input[id$=_txtMatchNotes_I]').value='refused';"
                                 + "document.querySelector('input[value=Save]').click();", label + " one");
                    chromium.WaitFor(() => ((string)chromium.Run("var m=document.querySelector('[id$=_treeMessage]');return m?m.innerText:'';")).Contains("is already set on Rule: " + label + " one rule"));
                }
                Assert.Equal(0L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM adm.rule_notes n JOIN adm.rules r ON r.rule_id = n.rule_id WHERE r.rule_name = @name AND n.note = 'refused'", "@name", label + " two rule")));
            }
            finally
            {
                rules.ForEach(MappingMatchingTests.DeleteRule);
                Scalar("DELETE FROM adm.tag_rule WHERE tag_rule_name LIKE @name + ' %' DELETE FROM adm.tag WHERE tag_label LIKE @name + ' %' DELETE FROM adm.tag_type WHERE tag_type_name = @name", "@name", label);
            }
        }

        /// <summary>
        /// Adds a rule of no scope named <paramref name="name"/> to the entity <paramref name="label"/> through Add matching
        /// rule (schema LDM), with the page's alerts collected in window.alerts; its master rule id once the setup view shows it.
        /// </summary>
        internal static long AddRule(Chromium chromium, string label, string name)
        {
            chromium.Run(Choose + "window.alerts=[];window.alert=function(m){alerts.push(m);};document.querySelector('input[value=\"Add matching rule\"]').click();choose(document.getElementById(cbxPopSchema.id+'_I'),'LDM');");
            chromium.WaitFor(() => (bool)chromium.Run("return document.getElementById(lbPopEntity.id).innerText.indexOf(arguments[0])>=0;", label));
            chromium.Run(Choose + "choose(document.getElementById(lbPopEntity.id+'_I'),arguments[0]);", label);
            chromium.WaitFor(() => (bool)chromium.Run("return document.getElementById(cbxNewScope.id).innerText.indexOf('None')>=0;"));
            chromium.Run(Choose + "choose(document.getElementById(cbxNewScope.id+'_I'),'None');document.getElementById(txtPopMatchRuleName.id+'_I').value=arguments[0];"
                         + "document.getElementById(popAddSchemaEntity.id).querySelector('input[value=Add]').click();", name);
            // The new rule's Add refreshes the tree's panel beside the setup view: the caller goes on once both have answered.
            chromium.WaitFor(() => ((string)chromium.Run(Content)).Contains("Name: " + name + " Scope: None") && !(bool)chromium.Run("return lhsCBP.InCallback();"));
            return Convert.ToInt64(Scalar("SELECT master_rule_id FROM adm.rules WHERE rule_name = @name AND enabled = 1", "@name", name));
        }

        /// <summary>Opens the tab anew and the rule <paramref name="name"/> of the entity <paramref name="label"/> from its tree.</summary>
        private static void OpenRule(Chromium chromium, string label, string name)
        {
            chromium.Go("pagACInvest.aspx?tabid=782");
            chromium.Run(Tree + "row(arguments[0],false).querySelector('a').click();", label);
            chromium.WaitFor(() => (bool)chromium.Run(Tree + "return !!row(arguments[0],true);", name));
            chromium.Run(Tree + "row(arguments[0],true).click();", name);
            chromium.WaitFor(() => ((string)chromium.Run(Content)).Contains("Name: " + name));
        }

        private static object Scalar(string sql, params object[] parameters)
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                return UiSiteFixture.Scalar(connection, sql, parameters);
            }
        }
    }
}
