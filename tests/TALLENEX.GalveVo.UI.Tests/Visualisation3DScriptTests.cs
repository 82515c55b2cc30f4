/*
 * Drives the 3D visualisation and data input form pages in a headless Chromium by running
 * JavaScript snippets in the page and polling with WaitFor until the page reaches the expected
 * state. Each test signs in and opens or adds an entry, through Open on tab 7000 or directly on
 * the data input form tab 8000. It then clicks grid rows found by the Row script and presses the
 * transfer, search, output and save buttons. Entities, relationships, mapping links and import
 * definitions are written first over a direct database connection, so the pages have data to
 * browse. Names carry eight characters of a fresh GUID, so runs do not meet each other's entries.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// The 3D visualisation's Save, the related entities' transfer buttons, the search view's buttons and the browse view's lists,
    /// and the data input forms (ctl3DSecurityInput), clicked in headless Chromium.
    /// </summary>
    [Collection("UI site")]
    public class Visualisation3DScriptTests
    {
        /// <summary>
        /// Script prefix defining row(p,t), the first tr under selector p whose text contains t as
        /// whole words; the text has whitespace runs collapsed to one space and a space added at
        /// each end. For example a row reading "isin  String" becomes " isin String ", which
        /// contains " isin ", while a row "isin_code" does not. When no row matches, row returns
        /// undefined. Snippets prepend it and call row within the same Run.
        /// </summary>
        private const string Row = "var row=function(p,t){return Array.prototype.filter.call(document.querySelectorAll(p+' tr'),function(r){return (' '+r.innerText.replace(/\\s+/g,' ')+' ').indexOf(' '+t+' ')>=0;})[0];};";

        /// <summary>
        /// Site fixture shared across the "UI site" collection; it supplies sign-ins and is handed
        /// to each Chromium.
        /// </summary>
        private readonly UiSiteFixture _site;

        public Visualisation3DScriptTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// A visualisation given the focus entity's attribute and saved with Save says so, and opened again on a fresh
        /// page it shows that attribute among its columns.
        /// </summary>
        [Fact]
        public void SavedVisualisationReopensWithItsColumn()
        {
            var entity = TestModel.LdmEntity();
            // Eight hex characters of a fresh GUID keep the name unique, so the tree lookup by
            // name cannot hit an entry of an earlier run.
            var name = "Saved " + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                // Added and opened here; the second Open passes false, so the entry it finds there
                // has to be the one stored by Save.
                Open(chromium, entity.Item3, name, true);
                // grdAttributes is a page-level client object that exists only once the design has
                // rendered; until then the reference throws, and the catch turns that into false
                // so WaitFor keeps polling.
                chromium.WaitFor(() => (bool)chromium.Run(Row + "try{return !!row('#'+grdAttributes.id,'isin');}catch(x){return false;}"));
                // The row is clicked first so the transfer has a selection; the first '>' input on
                // the page is the one that moves it into designGrid.
                chromium.Run(Row + "row('#'+grdAttributes.id,'isin').click();document.querySelector('input[value=\">\"]').click();");
                chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('#'+designGrid.id,'isin');"));
                // window.alert is replaced by a collector before Save is clicked, so the
                // confirmation does not block the headless page and its text can be read back.
                chromium.Run("window.alerts=[];window.alert=function(m){alerts.push(m);};document.querySelector('input[value=Save]').click();");
                chromium.WaitFor(() => ((object[])chromium.Run("return alerts;")).Length > 0);
                Assert.Equal("The current visualization was saved successfully.", ((object[])chromium.Run("return alerts;"))[0]);

                // A fresh load of the tab with add false: the column can only come back from what
                // Save stored.
                Open(chromium, entity.Item3, name, false);
                chromium.WaitFor(() => (bool)chromium.Run("var g=document.querySelector('[id$=_searchGrid]');return !!g&&g.innerText.indexOf('isin')>=0;"));
                // Switches to the Design view with a direct callback once the search grid lists
                // isin.
                chromium.Run("contentCBP.PerformCallback('view~Design');");
                chromium.WaitFor(() => (bool)chromium.Run(Row + "try{return !!row('#'+designGrid.id,'isin');}catch(x){return false;}"));
            }
        }

        /// <summary>
        /// A related entity (an entity whose attribute refers to the focus entity) chosen in the design shows its
        /// attributes; one ticked and moved right (&gt;) becomes a column of the related design, and moved back (&lt;) an
        /// attribute again. With all attributes chosen (&gt;&gt;) and the focus entity's row mapped from mm_src searched, the
        /// browse view's source list takes the row away for another source and back for mm_src, and the related entity
        /// chosen in its list shows the related row of the row clicked.
        /// </summary>
        [Fact]
        public void RelatedEntitysAttributeMovesIntoTheDesignAndItsRowBrowses()
        {
            var browser = _site.SignIn();
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The parent gets an isin attribute and the child a parent_code attribute, which the
            // relationship below links to the parent.
            var parent = TestModel.CreateLdmEntity(browser, "rel parent " + suffix, "isin");
            var child = TestModel.CreateLdmEntity(_site.SignIn(), "rel child " + suffix, "parent_code");
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // Registers a relationship whose parent is the parent entity and whose child
                // attribute is the child's parent_code, found through its attribute group; this
                // makes the child a related entity of the parent.
                UiSiteFixture.Execute(connection, "DECLARE @id bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT "
                    + "INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@id, 5) "
                    + "INSERT INTO mdm.[_relationship] (relationship_id, relationship_name, relationship_label, parent_entity_id, child_attribute_id) "
                    + "SELECT @id, 'rel_' + @suffix, 'rel_' + @suffix, @parent, a.attribute_id FROM mdm.[_attribute] a JOIN mdm.[_attribute_group] g ON g.attribute_group_id = a.attribute_group_id "
                    + "WHERE g.entity_id = @child AND a.attribute_name = 'parent_code'", "@suffix", suffix, "@parent", parent, "@child", child);
                // Identifier for the parent row, kept so the mapping link can point at it.
                var row = Convert.ToInt64(UiSiteFixture.Scalar(connection, "DECLARE @id bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT SELECT @id"));
                // Parent row with reference P<suffix> and isin XS<suffix>; the insert procedure
                // carries the entity's underscored name.
                UiSiteFixture.Execute(connection, "EXEC ldm.rel_parent_" + suffix + "_insert @row, @reference, 'XS" + suffix + "'", "@row", row, "@reference", "P" + suffix);
                // Links source row 1 of the source entity to the parent row; the search from
                // mm_src reaches the row only through this link.
                UiSiteFixture.Execute(connection, "INSERT INTO adm.mapping_link (source_entity_id, source_row_id, destination_entity_id, destination_row_id) VALUES (@source, 1, @entity, @row)",
                    "@source", TestModel.SourceEntity(), "@entity", parent, "@row", row);
                // Child row whose parent_code holds the parent's reference P<suffix>; the browse
                // view's related grid must later show its reference C<suffix>.
                UiSiteFixture.Execute(connection, "DECLARE @id bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT EXEC ldm.rel_child_" + suffix + "_insert @id, @reference, @parent",
                    "@reference", "C" + suffix, "@parent", "P" + suffix);
                // Another source schema, from which no row is mapped.
                UiSiteFixture.Execute(connection, "DECLARE @id bigint, @type bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT EXEC mdm.get_next_identifier NULL, @type OUTPUT "
                    + "INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@id, 1) "
                    + "INSERT INTO mdm.[_schema] (schema_id, schema_name, schema_label, repository_id) SELECT @id, @name, @name, repository_id FROM mdm.[_repository] WHERE repository_name = 'GalveVo' "
                    + "INSERT INTO mdm.[_schema_schema_type] (schema_schema_type_id, schema_id, schema_type_id) VALUES (@type, @id, 3)", "@name", "src_" + suffix);
            }

            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                Open(chromium, "rel_parent_" + suffix, "Related view", true);
                var related = "rel_child_" + suffix;
                // arguments[0] is the extra value handed to Run, here the related entity's name,
                // so the name needs no quoting inside the script.
                chromium.WaitFor(() => (bool)chromium.Run(Row + "try{return !!row('#'+grdRelatedEntities.id,arguments[0]);}catch(x){return false;}", related));
                chromium.Run(Row + "row('#'+grdRelatedEntities.id,arguments[0]).click();", related);
                chromium.WaitFor(() => (bool)chromium.Run(Row + "try{return !!row('#'+grdRelatedAttributes.id,'parent_code');}catch(x){return false;}"));
                // The click is scoped to relatedDesignTransferCBP because the page also holds the
                // focus design's transfer buttons with the same values.
                chromium.Run(Row + "row('#'+grdRelatedAttributes.id,'parent_code').click();document.getElementById(relatedDesignTransferCBP.id).querySelector('input[value=\">\"]').click();");
                // Waits for both sides: the attribute present in the related design and gone from
                // the available list.
                chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('#'+relatedDesignGrid.id,'parent_code')&&!row('#'+grdRelatedAttributes.id,'parent_code');"));
                chromium.Run(Row + "row('#'+relatedDesignGrid.id,'parent_code').click();document.getElementById(relatedDesignTransferCBP.id).querySelector('input[value=\"<\"]').click();");
                // After '<' the reverse must hold: gone from the related design and back among the
                // related attributes.
                chromium.WaitFor(() => (bool)chromium.Run(Row + "return !row('#'+relatedDesignGrid.id,'parent_code')&&!!row('#'+grdRelatedAttributes.id,'parent_code');"));

                // '>>' in each transfer panel moves every attribute, so the design gets its isin
                // column and the search view an isin criterion box.
                chromium.Run("document.getElementById(relatedDesignTransferCBP.id).querySelector('input[value=\">>\"]').click();");
                chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('#'+relatedDesignGrid.id,'parent_code');"));
                chromium.Run("document.getElementById(designTransferCBP.id).querySelector('input[value=\">>\"]').click();");
                chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('#'+designGrid.id,'isin');"));
                // MatchingRuleSetupTests.Choose is a script prefix defining choose, called with a
                // combo's input element and the text of the item to pick.
                chromium.Run(MatchingRuleSetupTests.Choose + "choose(document.querySelector('[id$=_ddeSwitchViews_I]'),'Search');");
                chromium.WaitFor(() => (bool)chromium.Run("return !!document.querySelector('[id$=_searchGrid] input[name$=isin]');"));
                // Types XS<suffix> into the isin criterion and picks mm_src as the default source
                // before clicking Search.
                chromium.Run(MatchingRuleSetupTests.Choose + "document.querySelector('[id$=_searchGrid] input[name$=isin]').value=arguments[0];choose(document.getElementById(ddeDefaultSrc.id+'_I'),'mm_src');"
                             + "document.querySelector('[id$=_searchRP] input[value=Search]').click();", "XS" + suffix);
                // Browsed is true once the focus entity grid's text contains arguments[0]; it is
                // polled in both directions below.
                const string Browsed = "var g=document.querySelector('[id$=_gvwFocusEntityGrid]');return !!g&&g.innerText.indexOf(arguments[0])>=0;";
                chromium.WaitFor(() => (bool)chromium.Run(Browsed, "XS" + suffix));
                // src_<suffix> has no mapped row, so switching the browse view to it must take the
                // row away; switching back to mm_src must bring it back.
                chromium.Run(MatchingRuleSetupTests.Choose + "choose(document.querySelector('[id$=_ddeSwitchSrc_I]'),arguments[0]);", "src_" + suffix);
                chromium.WaitFor(() => !(bool)chromium.Run(Browsed, "XS" + suffix));
                chromium.Run(MatchingRuleSetupTests.Choose + "choose(document.querySelector('[id$=_ddeSwitchSrc_I]'),'mm_src');");
                chromium.WaitFor(() => (bool)chromium.Run(Browsed, "XS" + suffix));
                // Clicks the parent row to make it current, then picks the related entity; the
                // related grid must then show the child's reference.
                chromium.Run(Row + MatchingRuleSetupTests.Choose + "row('[id$=_gvwFocusEntityGrid]',arguments[0]).click();choose(document.querySelector('[id$=_lbxRelEntities_I]'),arguments[1]);", "XS" + suffix, related);
                chromium.WaitFor(() => (bool)chromium.Run("var g=document.querySelector('[id$=_gvwRelatedEntityGrid]');return !!g&&g.innerText.indexOf(arguments[0])>=0;", "C" + suffix));
            }
        }

        /// <summary>
        /// An ldm entity's row mapped from a row of the source mm_src: in the search view of its visualisation, given its
        /// fields, Add row gives a row for the isin, and Search from mm_src browses the row.
        /// </summary>
        [Fact]
        public void SearchViewsButtonsBrowseTheMappedRow()
        {
            var browser = _site.SignIn();
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            var entity = TestModel.CreateLdmEntity(browser, "search entity " + suffix, "isin");
            // Random nine-digit number after XS, for example XS123456789; the range keeps it at
            // nine digits.
            var isin = "XS" + new Random().Next(100000000, 999999999);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                var row = Convert.ToInt64(UiSiteFixture.Scalar(connection, "DECLARE @id bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT SELECT @id"));
                UiSiteFixture.Execute(connection, "EXEC ldm.search_entity_" + suffix + "_insert @row, NULL, @isin", "@row", row, "@isin", isin);
                // Links source row 1 to the new row, so a search from mm_src can reach it.
                UiSiteFixture.Execute(connection, "INSERT INTO adm.mapping_link (source_entity_id, source_row_id, destination_entity_id, destination_row_id) VALUES (@source, 1, @entity, @row)",
                    "@source", TestModel.SourceEntity(), "@entity", entity, "@row", row);
            }

            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                Open(chromium, "search_entity_" + suffix, "Search view", true);
                chromium.WaitFor(() => (bool)chromium.Run(Row + "try{return !!row('#'+grdAttributes.id,'isin');}catch(x){return false;}"));
                // Unscoped, the first '>>' on the page is the focus design's, moving every
                // attribute including isin.
                chromium.Run("document.querySelector('input[value=\">>\"]').click();");
                chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('#'+designGrid.id,'isin');"));
                chromium.Run("contentCBP.PerformCallback('view~Search');");
                // One isin criterion input per search row: one before Add row, two after.
                const string Boxes = "document.querySelectorAll('[id$=_searchGrid] input[name$=isin]')";
                chromium.WaitFor(() => (bool)chromium.Run("return " + Boxes + ".length==1;"));
                chromium.Run("document.querySelector('[id$=_searchRP] input[value=\"Add row\"]').click();");
                chromium.WaitFor(() => (bool)chromium.Run("return " + Boxes + ".length==2;"));
                // The isin goes into the added second row, leaving the first empty. The source
                // select is set by matching option text, and a change event is dispatched because
                // setting selectedIndex alone raises none.
                chromium.Run("var b=" + Boxes + ",f=document.getElementById(ddeDefaultSrc.id+'_I');b[1].value=arguments[0];"
                             + "for(var i=0;i<f.options.length;i++)if(f.options[i].text.trim()=='mm_src')f.selectedIndex=i;f.dispatchEvent(new Event('change'));"
                             + "document.querySelector('[id$=_searchRP] input[value=Search]').click();", isin);
                chromium.WaitFor(() => (bool)chromium.Run("var g=document.querySelector('[id$=_gvwFocusEntityGrid]');return !!g&&g.innerText.indexOf(arguments[0])>=0;", isin));
            }
        }

        /// <summary>
        /// A data input form (ctl3DSecurityInput) added for an entity with a yes/no field with Add data input form, given the
        /// entity's attributes (&gt;&gt;) and an import definition of a folder: in its data entry a row typed and kept by Add
        /// row and a second row with Yes chosen are written by Output to a file of that folder.
        /// </summary>
        [Fact]
        public void DataInputFormsRowsAreWrittenToItsImportDefinitionsFolder()
        {
            var name = "input_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The second field spec passed to CreateLdmEntity gives the entity its flag field,
            // whose select offers Yes in the data entry.
            var entity = name + "_flags";
            TestModel.CreateLdmEntity(_site.SignIn(), entity, "isin", "flag:3");
            // Temporary folder named after the form; Output must write its file here.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name)).FullName;
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // SCOPE_IDENTITY returns the new location's id, used by the import definition and
                // by the cleanup.
                var location = UiSiteFixture.Scalar(connection, "INSERT INTO adm.File_location (location_name, enabled) VALUES (@folder, 1) SELECT CAST(SCOPE_IDENTITY() AS bigint)", "@folder", folder);
                // Import definition named like the form, reading rows_*.txt from the folder; the
                // focus entity combo later picks it by that name.
                UiSiteFixture.Execute(connection, "INSERT INTO adm.File_Import_Definition (file_import_definition, file_name_filter, file_location_id, enabled) VALUES (@name, 'rows_*.txt', @location, 1)",
                    "@name", name, "@location", location);
                // The finally removes both rows and the folder whether the browser steps pass or
                // throw.
                try
                {
                    using (var chromium = new Chromium(_site))
                    {
                        chromium.SignIn();
                        chromium.Go("pagACInvest.aspx?tabid=8000");
                        // Opens the popup and picks LDM as its schema; the entity list fills
                        // afterwards, hence the wait for the entity's name.
                        chromium.Run(MatchingRuleSetupTests.Choose + "document.querySelector('input[value=\"Add data input form\"]').click();choose(document.getElementById(cbxPopSchema.id+'_I'),'LDM');");
                        chromium.WaitFor(() => (bool)chromium.Run("return document.getElementById(lbPopEntity.id).innerText.indexOf(arguments[0])>=0;", entity));
                        // Chooses the entity, names the form like the import definition, and adds
                        // it with the popup's Add.
                        chromium.Run(MatchingRuleSetupTests.Choose + "choose(document.getElementById(lbPopEntity.id+'_I'),arguments[0]);document.getElementById(txtPopVisualizationName.id+'_I').value=arguments[1];"
                                     + "document.getElementById(popAddSchemaEntity.id).querySelector('input[value=Add]').click();", entity, name);
                        chromium.WaitFor(() => (bool)chromium.Run(Row + "try{return !!row('#'+grdAttributes.id,'isin');}catch(x){return false;}"));
                        chromium.Run("document.querySelector('input[value=\">>\"]').click();");
                        chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('#'+designGrid.id,'isin');"));
                        // The data-old marker is set on the combo before choosing; the next wait
                        // takes its disappearance, when the combo's element is rendered anew, as
                        // the end of the choice's round trip.
                        chromium.Run(MatchingRuleSetupTests.Choose + "document.getElementById(cbxFocusEntFid.id).setAttribute('data-old','1');choose(document.getElementById(cbxFocusEntFid.id+'_I'),arguments[0]);", name);
                        chromium.WaitFor(() => (bool)chromium.Run("return !document.getElementById(cbxFocusEntFid.id).hasAttribute('data-old');"));
                        // The Data Entry link has no id to select by, so it is found by its
                        // trimmed text.
                        chromium.Run("Array.prototype.filter.call(document.querySelectorAll('a'),function(a){return a.innerText.trim()=='Data Entry';})[0].click();");
                        const string Boxes = "document.querySelectorAll('[id$=_focusInputGrid] input[name$=isin]')";
                        chromium.WaitFor(() => (bool)chromium.Run("return " + Boxes + ".length==1;"));
                        // First row gets XS0001 and is kept by Add row, which must then show a
                        // second isin box.
                        chromium.Run(Boxes + "[0].value='XS0001';document.querySelector('[id$=_dataEntryViewRP] input[value=\"Add row\"]').click();");
                        chromium.WaitFor(() => (bool)chromium.Run("return " + Boxes + ".length==2;"));
                        // Second row gets XS0002 and Yes in its own flag select (index 1), then
                        // Output writes both rows.
                        chromium.Run(MatchingRuleSetupTests.Choose + Boxes + "[1].value='XS0002';choose(document.querySelectorAll('[id$=_focusInputGrid] select[name$=flag]')[1],'Yes');"
                                     + "document.querySelector('input[value=Output]').click();");
                        // Output writes asynchronously; polls until a rows_*.txt file in the
                        // folder holds XS0002.
                        chromium.WaitFor(() => Directory.GetFiles(folder, "rows_*.txt").Any(f => File.ReadAllText(f).Contains("XS0002")));
                        // Expects a line naming isin, then a line with XS0001, then one with True,
                        // a tab and XS0002, so Yes is written as True ahead of the isin on that
                        // line.
                        Assert.Matches("isin.*\\n.*XS0001.*\\n.*True\\tXS0002", File.ReadAllText(Directory.GetFiles(folder)[0]));
                    }
                }
                finally
                {
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.File_Import_Definition WHERE file_import_definition = @name", "@name", name);
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.File_location WHERE location_id = @location", "@location", location);
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// A visualisation added to the LDM tree and opened, renamed with Rename (its row becomes its name box, Enter ends the
        /// edit), opens again under its new name; saved, it is listed under that name on the tab opened again.
        /// </summary>
        [Fact]
        public void RenamedVisualisationIsSavedUnderItsNewName()
        {
            var entity = TestModel.LdmEntity().Item3;
            var name = "Named " + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                Open(chromium, entity, name, true);
                // Rename also saves; Open with add false then has to find the tree row under the
                // new name.
                Rename(chromium, name, name + " renamed", "The current visualization was saved successfully.");
                Open(chromium, entity, name + " renamed", false);
            }
        }

        /// <summary>
        /// A data input form added (Add data input form's callback), renamed with Rename, opens again under its new name;
        /// saved, it is listed under that name on the tab opened again.
        /// </summary>
        [Fact]
        public void RenamedDataInputFormIsSavedUnderItsNewName()
        {
            var entity = TestModel.LdmEntity().Item3;
            var name = "Form " + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go("pagACInvest.aspx?tabid=8000");
                // Adds the form by calling lhsCBP's callback directly, without the sch part that
                // Open sends on tab 7000.
                chromium.Run("lhsCBP.PerformCallback('add~1|ent~' + arguments[0] + '|name~' + arguments[1]);", entity, name);
                Rename(chromium, name, name + " renamed", "The current security input form was saved successfully.");
                // Reloads the tab and expands the entity's LDM node; the wait passes only if the
                // form is listed under its new name.
                chromium.Go("pagACInvest.aspx?tabid=8000");
                chromium.Run(Row + "row('[id$=_ldmTree]','LDM '+arguments[0]).querySelector('a[onclick*=EXPAND]').click();", entity);
                chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('[id$=_ldmTree]',arguments[0]);", name + " renamed"));
            }
        }

        // Renames the LDM tree's opened (focused) entry with Rename, its name box and Enter; once it opens again under the
        // new name, Save (which says so) stores it.
        private static void Rename(Chromium chromium, string name, string renamed, string saved)
        {
            // The content panel shows "Name: " followed by the open entry's name; polling it tells
            // when the panel holds the entry, before and after the rename.
            const string Content = "return document.querySelector('[id$=_contentCBP]').innerText;";
            chromium.WaitFor(() => ((string)chromium.Run(Content)).Contains("Name: " + name));
            chromium.Run("document.querySelector('[id$=_btnRenameEntity]').click();");
            // The name box appears inside the tree row in edit mode; the wait needs it both
            // present and focused before typing.
            const string Box = "document.querySelector('[id$=_ldmTree] input[id*=txtVisName_EDT_][id$=_I]')";
            chromium.WaitFor(() => (bool)chromium.Run("return !!" + Box + "&&document.activeElement==" + Box + ";"));
            // Enter is sent as a bubbling keypress with keyCode 13 on the box, which ends the
            // edit.
            chromium.Run("var b=" + Box + ";b.value=arguments[0];b.dispatchEvent(new KeyboardEvent('keypress',{keyCode:13,bubbles:true,cancelable:true}));", renamed);
            chromium.WaitFor(() => ((string)chromium.Run(Content)).Contains("Name: " + renamed));
            // Same alert capture as in the tests, with Save scoped to the content panel.
            chromium.Run("window.alerts=[];window.alert=function(m){alerts.push(m);};document.querySelector('[id$=_contentCBP] input[value=Save]').click();");
            chromium.WaitFor(() => ((object[])chromium.Run("return alerts;")).Length > 0);
            Assert.Equal(saved, ((object[])chromium.Run("return alerts;"))[0]);
        }

        // Opens the 3D visualisation tab and the entity's visualisation of that name from its tree (added first when add).
        private static void Open(Chromium chromium, string entity, string name, bool add)
        {
            // Each call loads the tab afresh.
            chromium.Go("pagACInvest.aspx?tabid=7000");
            if (add)
            {
                // Adds the entry under the LDM schema through lhsCBP's callback; entity and name
                // travel as script arguments.
                chromium.Run("lhsCBP.PerformCallback('add~1|sch~LDM|ent~' + arguments[0] + '|name~' + arguments[1]);", entity, name);
            }
            // An entity's tree row reads "LDM " and its name; its entries appear only after its
            // EXPAND link is clicked.
            chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('[id$=_ldmTree]','LDM '+arguments[0]);", entity));
            chromium.Run(Row + "row('[id$=_ldmTree]','LDM '+arguments[0]).querySelector('a[onclick*=EXPAND]').click();", entity);
            chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('[id$=_ldmTree]',arguments[0]);", name));
            // Clicking the row's last cell opens the entry.
            chromium.Run(Row + "row('[id$=_ldmTree]',arguments[0]).lastElementChild.click();", name);
        }
    }
}
