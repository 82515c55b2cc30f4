/*
 * Drives an ASP.NET user control for editing import matching rules: a master rule with a name,
 * keywords and notes, and an ordered list of child match rules shown in grdMatchRules. Client
 * callbacks send pipe-separated parameter strings that GetParameters turns into a dictionary, and
 * each callback handler acts on the keys it finds. The child rule list of the loaded master rule
 * is kept in Session["ImportMatchRules"] and is reassigned to the grid in Page_Init, so that grid
 * callbacks have data before their events run. Insert, update, delete and reorder handlers persist
 * through ImportMatchingRuleHelper, cancel the grid's own edit, then refresh the session list and
 * rebind. The source schema and entity are kept in the hidden field hidControl and copied into the
 * attribute data source's select parameters on each load.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web.Security;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxGridView.Export;
using System.Data;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.Web.ASPxTreeList;
using System.Web.UI.WebControls;
using TALLENEX.GalveVo.Service.Common;
using System.Linq.Expressions;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxTabControl;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxCallback;
using DevExpress.Web.ASPxPopupControl;
using TALLENEX.GalveVo.Service.Import;
using TALLENEX.GalveVo.Service.Import.LogicRules;
using TALLENEX.TM.Framework.DDL;
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlImportMatchKeys : BaseControl
    {
        private readonly string ConnectionString = DDLService.GetDefaultConnectionString();

        public override void InitControl()
        {
            // Clears the stored child rule list and the schema and entity, so the next Page_Init
            // and Page_Load find no data to restore.
            base.InitControl();
            Session["ImportMatchRules"] = null;
            hidControl.Set("schema", "");
            hidControl.Set("entity", "");

        }

        public long getSelectedRuleId()
        {
            // Returns 0 when no rule is loaded. Convert.ToInt64 throws FormatException if the text
            // is not numeric.
            long retRuleId = 0;
            if (txtRuleId.Text.Length > 0)
            {
                retRuleId = Convert.ToInt64(txtRuleId.Text);
            }
            return retRuleId;
        }

        public bool IsValidImportMatchRule()
        {
            // True only when a master rule id is present and at least one child rule row is
            // visible.
            if (txtRuleId.Text.Length > 0 && grdMatchRules.VisibleRowCount > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        protected void mnuToolbar_ItemClick(object source, DevExpress.Web.ASPxMenu.MenuItemEventArgs e)
        {
            ASPxGridViewExporter grdExporter = null;
            if (grdExporter == null)
                return;
            switch (e.Item.Name)
            {
                case "New":
                    break;
                case "Filter":
                    break;
                case "ColumnsChooser":
                    break;
            }
        }

        /// <summary>
        /// Splits on '|' into pairs and splits each pair on '=' or, if no '=' is present, on '~'.
        /// For example "remove=1|selectnewrule~42" gives {remove:1, selectnewrule:42}. Empty pieces
        /// are skipped.
        /// </summary>
        public static Dictionary<string, string> GetParameters(string parameterString)
        {
            Dictionary<string, string> kvps = new Dictionary<string, string>();

            string[] keyValuePairs = parameterString.Split('|');

            foreach (string keyValuePair in keyValuePairs)
            {
                if (string.IsNullOrEmpty(keyValuePair)) continue;
                string[] pair;
                if (keyValuePair.Contains("="))
                    pair = keyValuePair.Split('=');
                else
                    pair = keyValuePair.Split('~');

                // Only the first two parts are used, so "a=b=c" stores a→b. A piece with no
                // separator has no pair[1] and throws IndexOutOfRangeException. A repeated key
                // makes Dictionary.Add throw ArgumentException.
                kvps.Add(pair[0], pair[1]);
            }

            return kvps;
        }


        public void setSourceTableParams(string SourceSchema, string sourceTable)
        {
            // Ends any open edit row before the schema and entity that drive the attribute list
            // change.
            grdMatchRules.CancelEdit();
            hidControl.Set("schema", SourceSchema);
            hidControl.Set("entity", sourceTable);
        }



        protected void Page_Init(object sender, EventArgs e)
        {
            // Runs before the grid processes its callback, so paging, editing and row lookups work
            // against the list of the master rule loaded earlier.
            if (Session["ImportMatchRules"] != null)
                grdMatchRules.DataSource = (List<ImportMatchRule>)Session["ImportMatchRules"];


        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Each parameter is overwritten only when its hidden value is non-empty, so an empty
            // value leaves the previous default in place.
            if (hidControl.Contains("schema") && hidControl.Get("schema").ToString().Length > 0)
            {
                dsSourceAttributesForSelection.SelectParameters["schema"].DefaultValue = hidControl.Get("schema").ToString();
            }
            if (hidControl.Contains("entity") && hidControl.Get("entity").ToString().Length > 0)
            {
                dsSourceAttributesForSelection.SelectParameters["entity"].DefaultValue = hidControl.Get("entity").ToString();
            }
        }


        protected void cbpMatching_CallBack(object source, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
                return;
            var p = GetParameters(e.Parameter);

            // Both keys may be present in one callback. "remove" is handled first and deletes the
            // master rule of the current txtRuleId. Convert.ToInt32 throws if no rule is loaded.
            if (p.ContainsKey("remove"))
            {
                ImportMatchingRuleHelper ruleHelper = new ImportMatchingRuleHelper();
                ImportMatchingRule rule = ruleHelper.GetMatchingRuleByMasterRuleId(Convert.ToInt32(txtRuleId.Text));
                ruleHelper.DeleteRule(rule);
                txtRuleId.Text = "";
                ClearMatchingDetails();
                grdRuleList.DataBind();
            }
            // Clears the detail fields and the list selection without deleting anything.
            if (p.ContainsKey("unselect"))
            {
                txtRuleId.Text = "";
                ClearMatchingDetails();
                grdRuleList.Selection.UnselectAll();
                grdRuleList.DataBind();
            }

        }
        protected void grdRuleList_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            var p = GetParameters(e.Parameters);

            // Rebinds the rule list, then selects the row whose RuleId text equals the id sent.
            // When a match is found it also jumps to the last page.
            if (p.ContainsKey("newruleid"))
            {
                (sender as ASPxGridView).DataBind();
                (sender as ASPxGridView).Selection.UnselectAll();
                for (int i = 0; i < (sender as ASPxGridView).VisibleRowCount; i++)
                {
                	if ((sender as ASPxGridView).GetRowValues(i, "RuleId") != null)
                    {

                        if ((sender as ASPxGridView).GetRowValues(i, "RuleId").ToString() == p["newruleid"].ToString())
                        {
                            (sender as ASPxGridView).Selection.SelectRow(i);
                            (sender as ASPxGridView).PageIndex = (sender as ASPxGridView).PageCount - 1;
                        }
                    }
                }
            }

        }



        protected void cbpFinder_Callback(object source, CallbackEventArgsBase e)
        {
            var p = GetParameters(e.Parameter);

            if (p.ContainsKey("showhideresults"))
            {

            }

            if (p.ContainsKey("clearfilter"))
            {

            }
            if (p.ContainsKey("search"))
            {

            }
        }

        /// <summary>
        /// The callback result is AddRule's return value as text. It stays "-1" only when AddRule
        /// returns -1.
        /// </summary>
        protected void cbkNewRule_Callback(object source, CallbackEventArgs e)
        {
            ClearMatchingDetails();
            ImportMatchingRuleHelper ruleHelper = new ImportMatchingRuleHelper();
            int retVal = -1;
            ImportMatchingRule rule = new ImportMatchingRule(txtRuleName.Text);
            // Starts the new master rule with no child rules.
            rule.ImportMatchRules.Clear();
            retVal = ruleHelper.AddRule(rule);
            if (retVal != -1)
            {
                txtMatchNotes.Focus();
            }
            e.Result = retVal.ToString();

        }

        protected void cbkRefreshAttributes_CallBack(object source, CallbackEventArgsBase e)
        {
            // Shows the attribute text of the row being edited in cboAttributes, and clears it
            // when no row is in edit mode.
            if (grdMatchRules.EditingRowVisibleIndex > -1)
            {
                if (grdMatchRules.GetRowValues(grdMatchRules.EditingRowVisibleIndex, "AttributesAsText") != null)
                {
                    cboAttributes.Text = grdMatchRules.GetRowValues(grdMatchRules.EditingRowVisibleIndex, "AttributesAsText").ToString();
                }
            }
            else
            {
                cboAttributes.Text = string.Empty;
            }
        }

        /// <summary>
        /// Returns true to mean "skip this move". With no selection, or when the selection cannot
        /// move, it resets the session flag to "0". Otherwise the flag alternates: null becomes "1"
        /// and returns false, "1" becomes "0" and returns true, and "0" becomes "1" and returns
        /// false. Every second eligible callback therefore moves the selection.
        /// </summary>
        public bool IsDoubleCallbackFromBinding(int offset)
        {
            if (grdMatchRules.Selection.Count < 1)
            {
                Session["IsDoubleCallbackFromBindingHack"] = "0";
                return true;
            }
            if (!CanMoveSelection(offset))
            {
                Session["IsDoubleCallbackFromBindingHack"] = "0";
                return true;
            }
            if (Session["IsDoubleCallbackFromBindingHack"] == null)
            {
                Session["IsDoubleCallbackFromBindingHack"] = "1";
                return false;
            }

            bool retval = (Session["IsDoubleCallbackFromBindingHack"] as string) == "1";
            if (retval)
            {
                Session["IsDoubleCallbackFromBindingHack"] = "0";
            }
            else
            {
                Session["IsDoubleCallbackFromBindingHack"] = "1";
            }
            return retval;
        }

        protected void grdMatchRules_Callback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            int offset = 0;
            // Only "up" and "down" produce a nonzero offset. Any other parameter leaves the order
            // unchanged.
            if (e.Parameters == "up")
            {
                offset = -1;
            }
            if (e.Parameters == "down")
            {
                offset = 1;
            }
            if (offset != 0 && !IsDoubleCallbackFromBinding(offset))
            {
                MoveSelection(offset);
            }


        }

        protected void MoveSelection(int offset)
        {

            if (grdMatchRules.Selection.Count < 1)
            {
                return;
            }
            if (!CanMoveSelection(offset))
            {
                return;
            }
            // Throws NullReferenceException if no list is stored in the session. The sort by
            // Priority must give the same order as the grid rows, because selection is tested by
            // visible index.
            List<ImportMatchRule> newVals =
                (List<ImportMatchRule>)Session["ImportMatchRules"];
            newVals.Sort((x, y) => x.Priority.CompareTo(y.Priority));
            int count = newVals.Count;
            ImportMatchRule[] newOrder = new ImportMatchRule[count];
            for (int i = 0; i < count; i++)
            {
                // Selection is checked at i, and the target slot is i + offset. This mapping is
                // shared with CanMoveSelection.
                if (grdMatchRules.Selection.IsRowSelected(i))
                {
                    // Selected rows are placed first at their shifted slots. For example, with
                    // rows A,B,C,D, B selected and offset -1, newOrder becomes [B,null,null,null].
                    newOrder[i + offset] = newVals[i];
                }
            }
            // Unselected rows fill the remaining empty slots in their original order. Continuing
            // the example: A goes to slot 1, C to 2 and D to 3, giving B,A,C,D.
            int j = 0;
            for (int i = 0; i < count; i++)
            {
                if (grdMatchRules.Selection.IsRowSelected(i))
                {
                    continue;
                }
                while (newOrder[j] != null)
                {
                    j++;
                }
                newOrder[j] = newVals[i];
                j++;
            }
            ImportMatchingRuleHelper ruleHelper = new ImportMatchingRuleHelper();
            // Priorities are rewritten as 1..count in the new order and each rule is saved.
            // B,A,C,D becomes priorities 1,2,3,4.
            for (int i = 0; i < count; i++)
            {
                newOrder[i].Priority = i+1;
                ruleHelper.UpdateRule(newOrder[i]);
            }
            // The grid is bound to the reordered array, while the session still holds the sorted
            // list, whose items carry the new priorities.
            grdMatchRules.DataSource = newOrder;
            grdMatchRules.DataBind();

        }

        /// <summary>
        /// Finds the lowest and highest selected visible indexes and allows the move only if both
        /// stay within 0..VisibleRowCount-1 after adding the offset. With rows 0 and 2 selected
        /// among 3 rows, offset +1 is refused because 3 is out of range. Callers check for an empty
        /// selection before calling this.
        /// </summary>
        protected bool CanMoveSelection(int offset)
        {
            int minValue = Int32.MaxValue;
            int maxValue = Int32.MinValue;
            for (int i = 0; i < grdMatchRules.VisibleRowCount; i++)
            {
                if (grdMatchRules.Selection.IsRowSelected(i))
                {
                    if (i < minValue) minValue = i;
                    if (i > maxValue) maxValue = i;
                }

            }

            return (((minValue + offset) > -1) && ((maxValue + offset) < grdMatchRules.VisibleRowCount));
        }

        protected void cbpRefreshAttributeText_CallBack(object source, CallbackEventArgsBase e)
        {
            // The attribute editor lives in the AttributesAsText edit cell template, so it is
            // found only while a row is in edit mode.
            ASPxButtonEdit searchAttributes = (ASPxButtonEdit)grdMatchRules.FindEditRowCellTemplateControl(
                (GridViewDataColumn)grdMatchRules.Columns["AttributesAsText"], "btnDisplayAttributes");
            if (searchAttributes != null)
            {
                searchAttributes.Text = e.Parameter.ToString();
            }
        }

        protected void cbkAssignSourceTable_Callback(object source, CallbackEventArgs e)
        {
            // The result is "Ok" only when both schema and entity are non-empty. In that case they
            // are also copied into the attribute data source for this request.
            e.Result = "Error";
            if (hidControl.Contains("schema") && hidControl.Contains("entity") && hidControl.Get("schema").ToString().Length > 0 && hidControl.Get("entity").ToString().Length > 0)
            {
                dsSourceAttributesForSelection.SelectParameters["schema"].DefaultValue = hidControl.Get("schema").ToString();
                dsSourceAttributesForSelection.SelectParameters["entity"].DefaultValue = hidControl.Get("entity").ToString();
                e.Result = "Ok";
            }
        }
        /// <summary>
        /// Also clears the session list and binds the grid with no data source, so the next
        /// Page_Init restores nothing.
        /// </summary>
        public void ClearMatchingDetails()
        {
            txtRuleId.Text = string.Empty;
            txtMatchingName.Text = string.Empty;
            txtkeywords.Text = string.Empty;
            txtMatchNotes.Text = string.Empty;
            Session["ImportMatchRules"] = null;
            grdMatchRules.CancelEdit();
            grdMatchRules.DataSource = null;
            BindMatchRulesGrid();

        }

        protected void SaveMatchingHeaderDetails()
        {
            ImportMatchingRuleHelper rulesHelper = new ImportMatchingRuleHelper();
            // Keywords are stored as the text split on ';'. "a;b" gives ["a","b"], and an empty
            // box gives one empty string. LoadMatchingRuleDetails joins them back with ';'.
            if (txtRuleId.Text.Length > 0)
            {
                ImportMatchingRule matchRule = rulesHelper.GetMatchingRuleByMasterRuleId(Convert.ToInt32(txtRuleId.Text));
                matchRule.Keywords.Clear();
                matchRule.Keywords.AddRange(txtkeywords.Text.Split(';'));
                matchRule.Note = txtMatchNotes.Text;
                rulesHelper.UpdateRule(matchRule);
            }
            // The name is locked even when no rule id is set and nothing is saved.
            txtMatchingName.ReadOnly = true;

        }

        protected void cbpRuleDetail_CallBack(object source, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
                return;
            var p = GetParameters(e.Parameter);

            if (p.ContainsKey("selectedRule"))
            {

                // Reads the RuleId of the first selected row. key[0] throws if no row is selected.
                ASPxGridView masterRule = (ASPxGridView)pnlResults.FindControl("grdRuleList");
                if (masterRule != null)
                {
                    List<object> key = masterRule.GetSelectedFieldValues("RuleId");
                    LoadMatchingRuleDetails(Convert.ToInt64(key[0]));
                }
            }
            // "selectnewrule" carries the id directly, for example "selectnewrule=42".
            if (p.ContainsKey("selectnewrule"))
            {
                LoadMatchingRuleDetails(Convert.ToInt64(p["selectnewrule"]));
            }
            if (p.ContainsKey("save"))
            {
                SaveMatchingHeaderDetails();
            }
        }

        public void LoadMatchingRuleDetails(long matchRuleID)
        {
            var masterRule = (ASPxGridView)pnlResults.FindControl("grdRuleList");
            // The rule list is rebound and cleared first, so the only selection left is the row
            // matched below.
            masterRule.DataBind(); //On callback reload grid content
            masterRule.Selection.UnselectAll();

            // An id of 0 means "no rule" and clears the detail panel instead of loading.
            if (matchRuleID == 0)
            {
                ClearMatchingDetails();
                return;
            }

            for (int i = 0; i < masterRule.VisibleRowCount; i++)
            {
                if (masterRule.GetRowValues(i, "RuleId") != null)
                {

                    if (masterRule.GetRowValues(i, "RuleId").ToString() == matchRuleID.ToString())
                    {
                        masterRule.Selection.SelectRow(i);
                        masterRule.PageIndex = masterRule.PageCount - 1;
                    }
                }
            }


            ImportMatchingRuleHelper rulesHelper = new ImportMatchingRuleHelper();
            // The id is cast to int for the helper, so ids above Int32.MaxValue do not keep their
            // value.
            ImportMatchingRule matchRule = rulesHelper.GetMatchingRuleByMasterRuleId((int)matchRuleID);
            txtRuleId.Text = matchRuleID.ToString();
            txtMatchingName.Text = matchRule.Name.ToString();
            txtkeywords.Text = String.Join(";", matchRule.Keywords.ToArray());
            txtMatchNotes.Text = matchRule.Note.ToString();
            // The session and the grid get the same list, which later callbacks reuse through
            // Page_Init.
            Session["ImportMatchRules"] = matchRule.ImportMatchRules;
            grdMatchRules.DataSource = matchRule.ImportMatchRules;
            BindMatchRulesGrid();

        }

        private void BindMatchRulesGrid()
        {
            this.grdMatchRules.DataBind();
            // Expands any grouped rows after binding.
            grdMatchRules.ExpandAll();
        }

        protected void grdMatchRules_CellEditorInitialize(object sender, ASPxGridViewEditorEventArgs e)
        {
            if ((sender as ASPxGridView).IsNewRowEditing || (sender as ASPxGridView).IsEditing)
            {
                // In edit mode the Scope combo box is bound to dsScope, set to its first item and
                // made read-only. Scope is also forced to id 0 on save.
                switch (e.Column.Name)
                {
                    case "Scope":
                        ASPxComboBox scopeList = e.Editor as ASPxComboBox;
                        scopeList.DataSourceID = "dsScope";
                        scopeList.TextField = "RuleName";
                        scopeList.ValueField = "RuleID";
                        scopeList.ValueType = typeof(string);
                        scopeList.DataBind();
                        scopeList.SelectedIndex = 0;
                        scopeList.ReadOnly = true;
                        break;
                }
            }
        }

        protected void grdMatchRules_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
        {
            // Sets the Scope column's combo properties for every data row, so scope values shown
            // outside edit mode are resolved through dsScope as well.
            if (e.RowType != GridViewRowType.Data) return;
            GridViewDataComboBoxColumn column = (sender as ASPxGridView).Columns["Scope"] as GridViewDataComboBoxColumn;
            if (column != null)
            {
                column.PropertiesComboBox.DataSourceID = "dsScope";
                column.PropertiesComboBox.TextField = "RuleName";
                column.PropertiesComboBox.ValueField = "RuleID";
                column.PropertiesComboBox.ValueType = typeof(string);

            }

        }
        protected void grdMatchRules_ParseValue(object sender, DevExpress.Web.Data.ASPxParseValueEventArgs e)
        {

        }

        protected void grdMatchRules_RowUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e)
        {
            ImportMatchingRuleHelper rulesHelper = new ImportMatchingRuleHelper();

            // The priority is set to the row's zero-based visible index, while MoveSelection and
            // ResyncMatchRules number priorities from 1.
            int positionIndex = grdMatchRules.FindVisibleIndexByKeyValue(e.Keys[0]);
            ImportMatchRule mRule = rulesHelper.GetMatchRuleByMasterRuleId((int)e.Keys[0]);
            mRule.Scope = Rules.GetScopeById(0);
            ASPxButtonEdit searchAttributes = (ASPxButtonEdit)grdMatchRules.FindEditRowCellTemplateControl(
                (GridViewDataColumn)grdMatchRules.Columns["AttributesAsText"], "btnDisplayAttributes");
            if (searchAttributes != null)
            {
                // The attribute list is replaced, not merged, by the editor text split on ';'.
                mRule.Attributes.Clear();
                mRule.Attributes.AddRange(searchAttributes.Text.Split(';'));
            }

            mRule.Priority = positionIndex;

            ImportMatchingRule newRule = rulesHelper.GetMatchingRuleByMasterRuleId(Convert.ToInt32(txtRuleId.Text));
            mRule.Action = "1";
            rulesHelper.UpdateRule(mRule);
            // The helper has already saved the rule, so the grid's own update is cancelled. The
            // master rule is then reloaded to refresh both the grid and the session list.
            e.Cancel = true;
            (sender as ASPxGridView).CancelEdit();


            newRule = rulesHelper.GetMatchingRuleByMasterRuleId(Convert.ToInt32(txtRuleId.Text));
            grdMatchRules.DataSource = newRule.ImportMatchRules;
            Session["ImportMatchRules"] = newRule.ImportMatchRules;
            BindMatchRulesGrid();
        }

        protected void grdMatchRules_RowInserting(object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e)
        {
            var visibleRows = grdMatchRules.VisibleRowCount;
            // Adding the first child rule first saves the header fields and locks the name.
            if (visibleRows == 0)
            {
                SaveMatchingHeaderDetails();
            }
            ImportMatchingRuleHelper rulesHelper = new ImportMatchingRuleHelper();
            // The child's name is built from the master name and the current row count. For
            // example, "Customers" with 2 rows gives "Customers MatchRuleChild 2".
            ImportMatchRule mRule = new ImportMatchRule(txtMatchingName.Text + " MatchRuleChild " + visibleRows.ToString());
            mRule.Scope = Rules.GetScopeById(0);
            ASPxButtonEdit searchAttributes = (ASPxButtonEdit)grdMatchRules.FindEditRowCellTemplateControl(
                (GridViewDataColumn)grdMatchRules.Columns["AttributesAsText"], "btnDisplayAttributes");
            if (searchAttributes != null)
            {
                mRule.Attributes.Clear();
                mRule.Attributes.AddRange(searchAttributes.Text.Split(';'));
            }
            // An empty grid gives priority 1. Otherwise the priority equals the current visible
            // row count.
            if (visibleRows == 0)
            {
                mRule.Priority = 1;
            }
            else
            {
                mRule.Priority = visibleRows;
            }
            ImportMatchingRule newRule = rulesHelper.GetMatchingRuleByMasterRuleId(Convert.ToInt32(txtRuleId.Text));
            mRule.Action = "1";
            // The child is added on its own and then linked into the master rule's list, which is
            // saved with UpdateRule.
            rulesHelper.AddRule(mRule);
            newRule.ImportMatchRules.Add(mRule);
            rulesHelper.UpdateRule(newRule);

            e.Cancel = true;
            (sender as ASPxGridView).CancelEdit();


            grdMatchRules.DataSource = newRule.ImportMatchRules;
            Session["ImportMatchRules"] = newRule.ImportMatchRules;
            BindMatchRulesGrid();
        }

        protected void grdMatchRules_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
        {
            ImportMatchingRuleHelper rulesHelper = new ImportMatchingRuleHelper();
            ImportMatchingRule newRule = rulesHelper.GetMatchingRuleByMasterRuleId(Convert.ToInt32(txtRuleId.Text));

            int alternateId = (int)e.Keys[0];
            // Rows are keyed by AlternateId. If no child matches, the master rule is saved
            // unchanged.
            ImportMatchRule matchRule = newRule.ImportMatchRules.Where(m => m.AlternateId == alternateId).FirstOrDefault();
            if (matchRule != null)
                newRule.ImportMatchRules.Remove(matchRule);


            rulesHelper.UpdateMatchingRuleAndMatchRules(newRule);
            e.Cancel = true;
            (sender as ASPxGridView).CancelEdit();

            grdMatchRules.DataSource = newRule.ImportMatchRules;
            // The session must hold the updated list before ResyncMatchRules runs, because it
            // reads the session and renumbers the remaining rules.
            Session["ImportMatchRules"] = newRule.ImportMatchRules;

            ResyncMatchRules();
            BindMatchRulesGrid();
        }

        protected void grdMatchRules_InitNewRow(object sender, DevExpress.Web.Data.ASPxDataInitNewRowEventArgs e)
        {
            // Starts the new row with an empty priority. The real value is assigned in
            // RowInserting.
            e.NewValues["Priority"] = "";
        }

        /// <summary>
        /// Sorts the session list by Priority and renumbers it 1..n, saving each rule. For example,
        /// priorities 2,5,9 become 1,2,3. The sort is in place, so the grid's data source, which is
        /// the same list, shows the new order. Throws if the session holds no list.
        /// </summary>
        protected List<ImportMatchRule> ResyncMatchRules()
        {
            List<ImportMatchRule> newVals =
            (List<ImportMatchRule>)Session["ImportMatchRules"];
            newVals.Sort((x, y) => x.Priority.CompareTo(y.Priority));
            int count = newVals.Count;
            ImportMatchingRuleHelper rulesHelper = new ImportMatchingRuleHelper();
            for (int i = 0; i < count; i++)
            {
                newVals[i].Priority = i + 1;
                rulesHelper.UpdateRule(newVals[i]);

            }
            return newVals;
        }

        protected void grdMatchRules_RowValidating(object sender, DevExpress.Web.Data.ASPxDataValidationEventArgs e)
        {
            string errors = "";

            GridViewColumnCollection columns = (sender as ASPxGridView).Columns;
            ASPxButtonEdit searchAttributes = (ASPxButtonEdit)grdMatchRules.FindEditRowCellTemplateControl(
                (GridViewDataColumn)grdMatchRules.Columns["AttributesAsText"], "btnDisplayAttributes");
            // Blank or whitespace-only attribute text marks the AttributesAsText cell and adds to
            // the row error message. Setting RowError prevents the insert or update handlers from
            // running.
            if (searchAttributes != null && searchAttributes.Text.Trim().Length == 0)
            {
                e.Errors.Add(columns["AttributesAsText"], "");
                errors += "- Attribute(s) required ";
            }
            if (e.Errors.Count > 0)
            {
                e.RowError = "Unable to commit changes " + errors;
            }
        }

    }
}
