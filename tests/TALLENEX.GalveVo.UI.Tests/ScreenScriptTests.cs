using System;
using TALLENEX.GalveVo.Service.Matching;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// Screens as a user clicks through them in headless Chromium: the page functions and client instance names their
    /// code-behind's script calls, which only the page's script shows.
    /// </summary>
    [Collection("UI site")]
    public class ScreenScriptTests
    {
        private readonly UiSiteFixture _site;

        public ScreenScriptTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// The matching manager: the entity's tree arrow shows its rules without loading the entity's row, a click on the
        /// rule shows its buckets, a bucket's "#" its detail, and a detail row's Action link (OpenMakeAndBreak) that row's
        /// make/break view with its source row.
        /// </summary>
        [Fact]
        public void MatchingDetailActionOpensTheRowsMakeAndBreak()
        {
            using (var feed = new MatchingReviewTests.Feed(_site.SignIn(), true))
            using (var chromium = new Chromium(_site))
            {
                Assert.True(MatchingManager.GenerateMatches(feed.Name, _site.UserName));
                chromium.SignIn();
                chromium.Go("pagACInvest.aspx?tabid=782");
                // The tree's rows by their text: the entity's, and the rule's (its cell marked vItem) once the entity is open.
                const string Row = "var row=function(t,rule){return Array.prototype.filter.call(document.querySelectorAll('[id$=_ruleTree] tr'),function(r){"
                                   + "return r.innerText.trim().endsWith(t)&&!!r.querySelector('[vItem]')==rule;})[0];};";
                chromium.Run(Row + "window.loads=[];var p=contentCBP.PerformCallback;contentCBP.PerformCallback=function(a){loads.push(a);return p.apply(this,arguments);};"
                             + "row(arguments[0],false).querySelector('a').click();", feed.Name);
                chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row(arguments[0],true);", feed.Rule.Item2));
                Assert.Equal(0L, Convert.ToInt64(chromium.Run("return loads.length;")));

                chromium.Run(Row + "row(arguments[0],true).click();", feed.Rule.Item2);
                const string Links = "var links=function(t){return Array.prototype.filter.call(document.querySelectorAll('[id$=_contentCBP] a'),function(a){return a.textContent.trim()==t;});};";
                chromium.WaitFor(() => Convert.ToInt32(chromium.Run(Links + "return links(arguments[0]).length;", feed.Bucket(0).ToString())) == 1);
                chromium.Run(Links + "links(arguments[0])[0].click();", feed.Bucket(0).ToString());
                chromium.WaitFor(() => Convert.ToInt32(chromium.Run(Links + "return links('Action').length;")) == 2);

                chromium.Run(Links + "links('Action')[0].click();");
                const string Content = "return document.querySelector('[id$=_contentCBP]').innerText;";
                chromium.WaitFor(() => ((string)chromium.Run(Content)).Contains("Alpha One"));
                Assert.Contains(feed.SourceRows[0].ToString(), (string)chromium.Run(Content));
            }
        }

        /// <summary>
        /// The matching manager's tree: an entity's add button opens the name box of a new rule, and Enter there
        /// (editor_KeyPress) hands the name to the tree's insert, which refuses a second rule without a scope for the
        /// entity and says why.
        /// </summary>
        [Fact]
        public void MatchingRuleTreeTakesTheRuleNamedInItsBox()
        {
            using (var feed = new MatchingReviewTests.Feed(_site.SignIn(), false))
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go("pagACInvest.aspx?tabid=782");
                chromium.Run("var n=arguments[0];Array.prototype.filter.call(document.querySelectorAll('[id$=_ruleTree] tr'),function(r){return r.innerText.trim().endsWith(n);})[0]"
                             + ".querySelector('[id*=btnAddVis_]').click();", feed.Name);
                const string Box = "document.querySelector('input[id*=txtVisName_EDT_][id$=_I]')";
                chromium.WaitFor(() => (bool)chromium.Run("return !!" + Box + "&&document.activeElement==" + Box + ";"));
                chromium.Run("var b=" + Box + ";b.value='Second rule';b.dispatchEvent(new KeyboardEvent('keypress',{keyCode:13,bubbles:true,cancelable:true}));");
                const string Tree = "return document.querySelector('[id$=_ruleTree]').innerText;";
                chromium.WaitFor(() => ((string)chromium.Run(Tree)).Contains("Cannot create a matching rule with 'None' scope because " + feed.Name + " entity:"));
            }
        }

        /// <summary>
        /// The 3D visualisation's tree: Add visualisation asks in its popup for the schema, the entity of that schema and a
        /// name, and lists the visualisation under the entity; the entity's add button opens the name box of another, and
        /// Enter there (editor_KeyPress) lists that one beside it.
        /// </summary>
        [Fact]
        public void VisualisationTreeAddsFromItsPopupAndFromTheEntitysBox()
        {
            var entity = TestModel.LdmEntity();
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go("pagACInvest.aspx?tabid=7000");
                const string Choose = "var choose=function(l,t){var f=document.getElementById(l.id+'_I');for(var i=0;i<f.options.length;i++)if(f.options[i].text.trim()==t)f.selectedIndex=i;"
                                      + "f.dispatchEvent(new Event('change'));};";
                chromium.Run(Choose + "document.querySelector('input[value=\"Add visualisation\"]').click();choose(cbxPopSchema,'LDM');");
                chromium.WaitFor(() => (bool)chromium.Run("return document.getElementById(lbPopEntity.id).innerText.indexOf(arguments[0])>=0;", entity.Item3));
                chromium.Run(Choose + "choose(lbPopEntity,arguments[0]);document.getElementById(txtPopVisualizationName.id+'_I').value='First view';"
                             + "document.querySelector('input[value=Add]').click();", entity.Item3);
                const string Tree = "return document.querySelector('[id$=_ldmTree]').innerText.replace(/\\s+/g,' ').trim();";
                chromium.WaitFor(() => ((string)chromium.Run(Tree)).Contains("LDM " + entity.Item3));
                Assert.Equal("none", chromium.Run("return document.getElementById(popAddSchemaEntity.id).style.display;"));

                const string Node = "var n='LDM '+arguments[0],node=Array.prototype.filter.call(document.querySelectorAll('[id$=_ldmTree] tr'),function(r){return r.innerText.trim().endsWith(n);})[0];";
                chromium.Run(Node + "node.querySelector('[id*=btnAddVis_]').click();", entity.Item3);
                const string Box = "document.querySelector('input[id*=txtVisName_EDT_][id$=_I]')";
                chromium.WaitFor(() => (bool)chromium.Run("return !!" + Box + "&&document.activeElement==" + Box + ";"));
                chromium.Run("var b=" + Box + ";b.value='Second view';b.dispatchEvent(new KeyboardEvent('keypress',{keyCode:13,bubbles:true,cancelable:true}));");
                chromium.WaitFor(() => !(bool)chromium.Run("return !!" + Box + ";"));
                chromium.Run(Node + "node.querySelector('a[onclick*=EXPAND]').click();", entity.Item3);
                chromium.WaitFor(() => ((string)chromium.Run(Tree)).Contains(" First view Second view"));
            }
        }

        /// <summary>
        /// A visualisation opened from the 3D visualisation's tree shows its design: the focus entity's attribute ticked and
        /// moved right (&gt;) becomes a column of the design, and moved back (&lt;) an attribute again.
        /// </summary>
        [Fact]
        public void VisualisationDesignMovesTheChosenAttribute()
        {
            var entity = TestModel.LdmEntity();
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go("pagACInvest.aspx?tabid=7000");
                chromium.Run("lhsCBP.PerformCallback('add~1|sch~LDM|ent~' + arguments[0] + '|name~Design view');", entity.Item3);
                const string Row = "var row=function(p,t){return Array.prototype.filter.call(document.querySelectorAll(p+' tr'),function(r){return (' '+r.innerText.replace(/\\s+/g,' ')+' ').indexOf(' '+t+' ')>=0;})[0];};";
                chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('[id$=_ldmTree]','LDM '+arguments[0]);", entity.Item3));
                chromium.Run(Row + "row('[id$=_ldmTree]','LDM '+arguments[0]).querySelector('a[onclick*=EXPAND]').click();", entity.Item3);
                chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('[id$=_ldmTree]','Design view');"));
                chromium.Run(Row + "row('[id$=_ldmTree]','Design view').lastElementChild.click();");

                const string Attributes = "'#'+grdAttributes.id", Design = "'#'+designGrid.id";
                chromium.WaitFor(() => (bool)chromium.Run(Row + "try{return !!row(" + Attributes + ",'isin');}catch(x){return false;}"));
                chromium.Run(Row + "row(" + Attributes + ",'isin').click();document.querySelector('input[value=\">\"]').click();");
                chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row(" + Design + ",'isin')&&!row(" + Attributes + ",'isin');"));
                chromium.Run(Row + "row(" + Design + ",'isin').click();document.querySelector('input[value=\"<\"]').click();");
                chromium.WaitFor(() => (bool)chromium.Run(Row + "return !row(" + Design + ",'isin')&&!!row(" + Attributes + ",'isin');"));
            }
        }
    }
}
