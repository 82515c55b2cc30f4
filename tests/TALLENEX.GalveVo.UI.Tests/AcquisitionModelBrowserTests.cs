/*
 * Drives the acquisition and model screens in headless Chromium and checks what each click sends,
 * by reading the page back or querying the database. Each test signs in and opens a tab by its
 * tabid. It then runs script built on the choose and row helpers shared with the mapping tests,
 * and waits on a page condition after every step that calls back to the server. Rows a test adds
 * carry a fresh random name and are removed in finally, so a failed run leaves no data behind.
 */
using System;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>The acquisition and model screens in headless Chromium: what their clicks send.</summary>
    [Collection("UI site")]
    public class AcquisitionModelBrowserTests
    {
        /// <summary>
        /// These are script prefixes that define the choose and row functions the snippets below
        /// call, and they are prepended to each script that uses them.
        /// </summary>
        private const string Choose = MappingAdminBrowserTests.Choose;
        private const string Row = MappingAdminBrowserTests.Row;

        /// <summary>
        /// This is the site shared through the "UI site" collection, and it is handed to every
        /// Chromium instance.
        /// </summary>
        private readonly UiSiteFixture _site;

        public AcquisitionModelBrowserTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>Extended attributes (tab 2001): a double click on a field's row previews its id, label and name.</summary>
        [Fact]
        public void ExtendedAttributeRowPreviewsTheField()
        {
            // Item1 is the entity's id for the database query, Item2 its name in the entity list,
            // and Item3 the attribute group picked under it.
            var entity = TestModel.LdmEntity();
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go("pagACInvest.aspx?tabid=2001");
                chromium.Run(Choose + "choose(document.querySelector('select[id$=_SchemaCombo_I]'),'ldm');");
                // Each choice reloads the next list by callback, so schema, entity and group are
                // picked in that order, each only after the previous panel shows the expected
                // text.
                chromium.WaitFor(() => (bool)chromium.Run("return document.getElementById(extAttrEntityPanel.id).innerText.indexOf(arguments[0])>=0;", entity.Item2));
                chromium.Run(Choose + "choose(document.querySelector('select[id$=_EntityCombo_I]'),arguments[0]);", entity.Item2);
                chromium.WaitFor(() => (bool)chromium.Run("return document.getElementById(extAttrGroupPanel.id).innerText.indexOf(arguments[0])>=0;", entity.Item3));
                chromium.Run(Choose + "choose(document.querySelector('select[id$=_AttrGroupCombo_I]'),arguments[0]);", entity.Item3);
                // The grid must hold the security_name row before that row can be double clicked.
                chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('[id$=_AttributeGridView]','security_name');"));

                chromium.Run(Row + "row('[id$=_AttributeGridView]','security_name').dispatchEvent(new MouseEvent('dblclick',{bubbles:true}));");
                string field;
                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    // The id is cast to text so that + joins it to the label instead of trying to
                    // add the two.
                    field = (string)UiSiteFixture.Scalar(connection, "SELECT CAST(a.attribute_id AS nvarchar(20)) + ' ' + a.attribute_label FROM mdm.[_attribute] a JOIN mdm.[_attribute_group] g ON g.attribute_group_id = a.attribute_group_id "
                        + "WHERE g.entity_id = @entity AND a.attribute_name = 'security_name'", "@entity", entity.Item1);
                }
                // innerText puts the id, label and name on separate lines. Turning newlines into
                // spaces lets them compare as one string; for example "42\nName\nsecurity_name"
                // becomes "42 Name security_name".
                chromium.WaitFor(() => ((string)chromium.Run("return document.getElementById(extAttrPreviewPanel.id).innerText;")).Replace("\n", " ").Trim() == field + " security_name");
                // The preview popup must also be shown, not just filled.
                Assert.NotEqual("none", chromium.Run("return document.getElementById(extAttrPreviewPopup.id).style.display;"));
            }
        }

        /// <summary>
        /// Lookups (tab 1100): a CSV file uploaded in a lookup's detail row replaces its values, which the value grid then lists;
        /// a file saved with a UTF-8 byte-order mark is taken like one without.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("\\uFEFF")]
        public void LookupValuesUploadedFromACsvFileAreListed(string byteOrderMark)
        {
            // Eight hex digits of a new Guid keep each run's lookup name unique.
            var name = "Lookup " + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var chromium = new Chromium(_site))
            {
                // The lookup starts with one value, EUR with Euro, which the value grid must list
                // before the upload.
                var lookup = ModelTests.AddLdmLookup(connection, name, "EUR", "Euro");
                try
                {
                    chromium.SignIn();
                    chromium.Go("pagACInvest.aspx?tabid=1100");
                    // The link in the lookup's row opens its detail row, which holds the value
                    // grid.
                    chromium.Run(Row + "row('[id$=_Gv]',arguments[0]).querySelector('a').click();", name);
                    // lkpValGv exists only once the detail has loaded, hence the check for it
                    // before its text is read.
                    chromium.WaitFor(() => (bool)chromium.Run("return !!window.lkpValGv&&document.getElementById(lkpValGv.id).innerText.indexOf('Euro')>=0;"));
                    // A FileList can only be built through a DataTransfer, which then sets the
                    // input's files. The byteOrderMark argument is an escape inside the script's
                    // string, so it puts U+FEFF before the header, and File stores the text as
                    // UTF-8.
                    chromium.Run(Row + "row('[id$=_Gv]',arguments[0]).click();var t=new DataTransfer();t.items.add(new File(['" + byteOrderMark + "Code,Text\\nEUR,Euro\\nCHF,Swiss franc\\n'],'values.csv'));"
                                 + "document.querySelector('input[type=file]').files=t.files;document.querySelector('input[value=Upload]').click();", name);

                    // Swiss franc can only come from the file, so its appearance marks the upload
                    // as done.
                    chromium.WaitFor(() => (bool)chromium.Run("return document.getElementById(lkpValGv.id).innerText.indexOf('Swiss franc')>=0;"));
                    // The file has two data rows after its header. Two stored values match them,
                    // whereas keeping the seeded EUR beside them would give three.
                    Assert.Equal(2, Convert.ToInt32(UiSiteFixture.Scalar(connection, "SELECT COUNT(*) FROM mdm.[_lookup_value] WHERE attributeLookupId = @lookup", "@lookup", lookup)));
                }
                finally
                {
                    // This removes the lookup and its values even when an assert fails.
                    ModelTests.DeleteLookup(connection, lookup);
                }
            }
        }

        /// <summary>
        /// The Match Keys tab of Acquisition (ctlImportMatchKeys): an edited key's box button opens the picker with the key's
        /// attributes; unticking the rule in the list clears its details, and Delete Rule takes the ticked rule off the list.
        /// </summary>
        [Fact]
        public void ImportMatchRuleKeyPickerUnselectAndDelete()
        {
            // This is the key box's input, whose id holds _btnDisplayAttributes and ends in _I.
            const string Box = "document.querySelector('input[id*=_btnDisplayAttributes][id$=_I]')";
            // link finds the anchor under a selector whose trimmed text matches exactly.
            const string Link = "var link=function(sel,t){return Array.prototype.filter.call(document.querySelectorAll(sel+' a'),function(a){return a.textContent.trim()==t;})[0];};";
            // click presses the input with that value that is rendered (it has a non-null
            // offsetParent), which skips hidden copies of the same button.
            const string Click = "var click=function(v){Array.prototype.filter.call(document.querySelectorAll('input'),function(b){return b.value==v&&b.offsetParent;})[0].click();};";
            // The key grid posts back: its page's controls work once the new page has loaded.
            const string Loaded = "return document.readyState=='complete'&&";
            // This clicks the checkbox in the named rule's row, toggling whether that rule is
            // ticked.
            const string Tick = Row + "row('[id$=_grdRuleList]',arguments[0]).querySelector('input[type=checkbox]').click();";
            var name = "uimk" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    chromium.SignIn();
                    chromium.Go("pagACInvest.aspx?tabid=800");
                    // Opens the Match Keys tab, then creates a rule with the test's name through
                    // the New Rule dialog.
                    chromium.Run(Link + Click + "link('[id$=_pgcMain]','Match Keys').click();click('New Rule');document.querySelector('input[id$=_txtRuleName_I]').value=arguments[0];click('OK');", name);
                    // The new rule's OK sends the list's callback and the details' own: the key grid's postback waits for both.
                    chromium.WaitFor(() => (bool)chromium.Run("return document.querySelector('input[id$=_txtMatchingName_I]').value==arguments[0]&&!cbpRuleDetail.InCallback()&&!grdRuleList.InCallback();", name));
                    // New in the key grid posts back, so the box is only looked for once the new
                    // page has loaded.
                    chromium.Run(Link + "link('[id$=_grdMatchRules]','New').click();");
                    chromium.WaitFor(() => (bool)chromium.Run(Loaded + "!!" + Box + ";"));
                    // Types both keys as one semicolon-separated value and saves the step. The
                    // Edit link appears once the saved row is drawn.
                    chromium.Run(Link + Box + ".value='isin;currency';link('[id$=_grdMatchRules]','Update').click();");
                    chromium.WaitFor(() => (bool)chromium.Run(Link + Loaded + "!!link('[id$=_grdMatchRules]','Edit');"));
                    chromium.Run(Link + "link('[id$=_grdMatchRules]','Edit').click();");
                    chromium.WaitFor(() => (bool)chromium.Run(Loaded + "!!" + Box + ";"));
                    // The button next to the box opens the picker, which must show the key's
                    // attributes.
                    chromium.Run(Box + ".parentNode.querySelector('input[type=button]').click();");
                    chromium.WaitFor(() => (bool)chromium.Run("return document.querySelector('input[id$=_cboAttributes_I]').value=='isin;currency';"));

                    // The new rule starts ticked, so the first tick must empty its details. The
                    // second tick brings them back and leaves the rule ticked for Delete Rule.
                    chromium.Run(Tick, name);
                    chromium.WaitFor(() => (bool)chromium.Run("return document.querySelector('input[id$=_txtMatchingName_I]').value=='';"));
                    chromium.Run(Tick, name);
                    chromium.WaitFor(() => (bool)chromium.Run("return document.querySelector('input[id$=_txtMatchingName_I]').value==arguments[0];", name));
                    chromium.Run(Click + "click('Delete Rule');");
                    chromium.WaitFor(() => (bool)chromium.Run(Row + "return !row('[id$=_grdRuleList]',arguments[0]);", name));
                    // Only enabled rows are counted, so the check holds whether Delete Rule
                    // removes the rule or disables it.
                    Assert.Equal(0L, AcquisitionTests.Scalar(connection, "SELECT COUNT(*) FROM adm.rules WHERE rule_name = @name AND process = 'ImportMatching' AND enabled = 1", name));
                }
                finally
                {
                    // Removes the rule and its keys whatever the outcome.
                    AcquisitionTests.DeleteImportMatchRules(connection, name);
                }
            }
        }

        /// <summary>
        /// Acquisition (tab 800): a new definition's name becomes its staging and source table names, and with a format of
        /// type XML (0) the scope clause is hidden.
        /// </summary>
        [Fact]
        public void DefinitionNameFillsStagingAndSourceTablesAndAnXmlFormatHidesTheScopeClause()
        {
            // Template for a text box whose id ends in _<field>_I, where {0} takes the field name.
            const string Field = "document.querySelector('input[id$=_{0}_I]')";
            var name = "uistg" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var chromium = new Chromium(_site))
            {
                // The format is seeded under the test's name so that the format list offers it.
                AcquisitionTests.Execute(connection, "INSERT INTO adm.File_format (description, file_type_Id, file_format_visibility) VALUES (@name, 0, 1)", name);
                try
                {
                    chromium.SignIn();
                    chromium.Go("pagACInvest.aspx?tabid=800");
                    chromium.Run("document.querySelector('input[value=New]').click();");
                    // The default filter *.* shows that the New form has loaded.
                    chromium.WaitFor(() => (bool)chromium.Run("return document.querySelector('input[id$=_txtFIDFileFilter_I]').value=='*.*';"));
                    // The format's callback answers first (the panel is drawn anew), then the name is typed.
                    chromium.Run(Choose + "document.getElementById(cbpResetStagingAndSource.id).old=1;choose(document.querySelector('select[id$=_cboFIDFileFormats_I]'),arguments[0]);", name);
                    // The mark set before the callback is gone once the panel element is replaced,
                    // which shows the callback has answered.
                    chromium.WaitFor(() => (bool)chromium.Run("return !document.getElementById(cbpResetStagingAndSource.id).old;"));
                    // Setting value alone raises no event, so a change event is sent to run the
                    // handler that fills the table names.
                    chromium.Run("var t=" + string.Format(Field, "txtFIDName") + ";t.value=arguments[0];t.dispatchEvent(new Event('change'));", name);

                    chromium.WaitFor(() => (bool)chromium.Run("return " + string.Format(Field, "txtFIDStageTableName") + ".value==arguments[0]&&" + string.Format(Field, "txtFIDSourceTableName") + ".value==arguments[0];", name));
                    // The scope clause box must not be on the page at all.
                    Assert.False((bool)chromium.Run("return !!" + string.Format(Field, "txtScopeRule") + ";"));
                }
                finally
                {
                    // Removes the seeded format even if the test failed.
                    AcquisitionTests.Execute(connection, "DELETE FROM adm.File_format WHERE description = @name", name);
                }
            }
        }
    }
}
