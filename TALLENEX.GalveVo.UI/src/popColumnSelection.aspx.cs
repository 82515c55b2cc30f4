/*
 * Backs a popup where the user reorders, removes, adds and marks the columns of the composition
 * rule held in `SessionCommon.CompositionRule`. Grid callbacks "up" and "down" shift the selected
 * rows by one place and then re-select them by label. The "makeprimary" callback flags one column
 * as part of the record name, and that column is drawn red and bold. The callback panel handles
 * "remove", "selectall" and "clearall". `MoveSelection` and `MakePrimaryColumn` edit the session
 * rule's columns directly and then rebind the grid, while the composition view id is kept in the
 * hidden field and passed to the data source on updates.
 */
#region Using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;

using DevExpress.Web.ASPxGridView;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.Framework;

#endregion

namespace TALLENEX.GalveVo.UI
{
    public partial class popColumnSelection : BasePage
    {
 
        /// <summary>
        /// The id is stored only on the first request; the hidden field carries it through later
        /// postbacks and callbacks, where `dsColumns_Updating` reads it back as "CompViewId".
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            if (!this.Page.IsPostBack && Request.QueryString["cvid"] != null)
            {
                hdnControl.Set("CompViewId", Request.QueryString["cvid"].ToString());
            }

        }

        protected void grdColumnOrder_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            List<object> selection = null;

            // "up" and "down" run the same steps with offset -1 or +1. The selected labels are
            // captured before the move because `MoveSelection` rebinds the grid and rows change
            // position. The selection is then cleared and every visible row whose RuleLabel
            // matches a saved label, ignoring case, is selected again. For example, "City"
            // selected at row 2 moves up to row 1 and is selected there.
            if (e.Parameters == "up")
            {
                selection = ((ASPxGridView)sender).GetSelectedFieldValues(new string[] { "RuleLabel" });
                
                this.MoveSelection(-1);

                ((ASPxGridView)sender).Selection.UnselectAll();

                for (int i = 0; i < ((ASPxGridView)sender).VisibleRowCount; i++)
                {
                    foreach (string s in selection)
                    {
                        // Rows with no RuleLabel value are skipped before the case-insensitive
                        // comparison.
                        if (((ASPxGridView)sender).GetRowValues(i, new string[] { "RuleLabel" }) != null)
                        {
                            if (((ASPxGridView)sender).GetRowValues(i, new string[] { "RuleLabel" }).ToString().ToLower() == s.ToLower())
                            {
                                ((ASPxGridView)sender).Selection.SelectRow(i);
                            }
                        }
                    }
                }

            }
            else if (e.Parameters == "down")
            {
                selection = ((ASPxGridView)sender).GetSelectedFieldValues(new string[] { "RuleLabel" });
                
                this.MoveSelection(+1);

                ((ASPxGridView)sender).Selection.UnselectAll();

                for (int i = 0; i < ((ASPxGridView)sender).VisibleRowCount; i++)
                {
                    foreach (string s in selection)
                    {
                        if (((ASPxGridView)sender).GetRowValues(i, new string[] { "RuleLabel" }) != null)
                        {
                            if (((ASPxGridView)sender).GetRowValues(i, new string[] { "RuleLabel" }).ToString().ToLower() == s.ToLower())
                            {
                                ((ASPxGridView)sender).Selection.SelectRow(i);
                            }
                        }
                    }
                }

            }
            else if (e.Parameters == "makeprimary")
            {
                // RuleOrder values of the selected rows are passed, but `MakePrimaryColumn` keeps
                // only the last one in the list.
                selection = ((ASPxGridView)sender).GetSelectedFieldValues(new string[] { "RuleOrder" });

                this.MakePrimaryColumn(selection);

            }
        }

        protected void cbpMain_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            // "remove" is handled first and independently of the selection keys; if both
            // "selectall" and "clearall" are sent, only "selectall" takes effect.
            var callParams = CallbackHelper.GetParameters(e.Parameter);

            if (callParams.ContainsKey("remove"))
            {
                var selection = grdColumnOrder.GetSelectedFieldValues(new string[] { "RuleOrder" });

                // Nothing is deleted when no row is selected. After deleting by RuleOrder, the
                // data source is re-read and the grid rebound, and the selection is cleared
                // because the old row indexes no longer point at the same columns.
                if (selection.Count > 0)
                {
                    Rules.DeleteCVColumn(selection);
                    dsColumns.Select();
                    grdColumnOrder.DataBind();
                    grdColumnOrder.Selection.UnselectAll();
                }
            }

            if (callParams.ContainsKey("selectall"))
            {
                grdColumnOrder.Selection.SelectAll();
            }
            else if (callParams.ContainsKey("clearall"))
            {
                grdColumnOrder.Selection.UnselectAll();
            }      
        }

        /// <summary>
        /// The loop leaves `ruleOrder` at the last value in the list, or 0 if the list is empty.
        /// Every column whose ColumnOrder equals it gets IsPartOfRecordName true and all others
        /// false, so with an empty selection only a column ordered 0 would stay flagged. The grid
        /// is rebound so `grdColumnOrder_HtmlDataCellPrepared` redraws the highlight.
        /// </summary>
        protected void MakePrimaryColumn(List<object> RuleOrders)
        {
            int ruleOrder = 0;
            foreach (int o in RuleOrders)
            {
                ruleOrder = o;
            }

            int compId = Convert.ToInt32(hdnControl.Get("CompViewId"));
            CompositionRule rule = SessionCommon.CompositionRule;

            foreach (CompositionRuleColumn ruleColumn in rule.Columns)
            {
                if (ruleColumn.ColumnOrder != ruleOrder)
                {
                    ruleColumn.IsPartOfRecordName = false;
                }
                else
                {
                    ruleColumn.IsPartOfRecordName = true;
                }
            }

            grdColumnOrder.DataBind();
        }

        /// <summary>
        /// Rebuilds the column order with the selected block shifted by `offset`. Grid row i is
        /// paired with the i-th column after sorting by ColumnOrder. Trace with columns A,B,C,D,
        /// rows 1 and 2 selected and offset -1: B goes to slot 0 and C to slot 1; the unselected A
        /// and D fill the free slots 2 and 3, giving B,C,A,D. ColumnOrder is then renumbered 1 to 4
        /// and the list is written back to the session rule.
        /// </summary>
        protected void MoveSelection(int offset)
        {            
            if (grdColumnOrder.Selection.Count < 1)
                return;

            if (!this.CanMoveSelection(offset))
                return;

            int compId = Convert.ToInt32(hdnControl.Get("CompViewId"));
            CompositionRule rule = SessionCommon.CompositionRule;
            List<CompositionRuleColumn> ordered = rule.Columns;
            
            ordered.Sort((x,y) => x.ColumnOrder.CompareTo(y.ColumnOrder));

            int items = ordered.Count;
            CompositionRuleColumn[] absoluteOrdered = new CompositionRuleColumn[items];

            // Selected columns go to their index plus offset; `CanMoveSelection` has already
            // checked that these slots stay inside the array.
            for (int i = 0; i < items; i++)
            {
                if(grdColumnOrder.Selection.IsRowSelected(i))
                    absoluteOrdered[i + offset] = ordered[i];
            }

            // `z` skips slots already taken by selected columns, so the unselected columns fill
            // the gaps in their original relative order.
            int z = 0;
            for( int i =0; i < items; i++)
            {
                if (grdColumnOrder.Selection.IsRowSelected(i))
                    continue;
                
                while (absoluteOrdered[z] != null)
                    z++;
                absoluteOrdered[z] = ordered[i];
                z++;
            }

            // Renumbering makes ColumnOrder contiguous and 1-based after every move.
            for (int i = 0; i < items; i++)
            {
                absoluteOrdered[i].ColumnOrder = i + 1;
            }
            ordered.Clear();
            ordered.AddRange(absoluteOrdered);
            SessionCommon.CompositionRule.Columns = ordered;

            grdColumnOrder.DataBind();

        }

        /// <summary>
        /// Finds the lowest and highest selected visible row index and allows the move only if both
        /// stay within the grid after adding `offset`. For example, with 5 rows and rows 3 and 4
        /// selected, +1 gives 5, which is not below 5, so the move is refused. `MoveSelection`
        /// calls it only when at least one row is selected.
        /// </summary>
        private bool CanMoveSelection(int offset)
        {
            int min = int.MaxValue;
            int max = int.MinValue;

            for (int i = 0; i < grdColumnOrder.VisibleRowCount; i++)
            {
                if (grdColumnOrder.Selection.IsRowSelected(i))
                {
                    if (i < min)
                        min = i;

                    if (i > max)
                        max = i;
                }
            }

            return ((min + offset > -1) && (max + offset < grdColumnOrder.VisibleRowCount));
        }

        /// <summary>
        /// Each failed check marks the RuleLabel cell with an empty error and appends text to
        /// `errStr`. The combined text becomes the row error, so both messages can appear together.
        /// The duplicate check compares exact, case-sensitive Name values of the session rule's
        /// columns.
        /// </summary>
        protected void grdColumnOrder_RowValidating(object sender, DevExpress.Web.Data.ASPxDataValidationEventArgs e)
        {

            String errStr = "";

            ASPxGridView grdColumnOrder = sender as ASPxGridView;

            GridViewColumnCollection columns = grdColumnOrder.Columns;

            if (e.NewValues["RuleLabel"] == null)
            {

                e.Errors.Add(columns["RuleLabel"], "");

                errStr = errStr + "- Label required ";
            }

            CompositionRule rule = SessionCommon.CompositionRule;
            string colName = (string)e.NewValues["RuleLabel"];

            if (rule.Columns.Exists(a => a.Name == colName))
            {
                e.Errors.Add(columns["RuleLabel"], "");

                errStr = errStr + "- Label already exists ";
            }

            if (e.Errors.Count > 0)
                e.RowError = "Unable to commit changes " + errStr;
        }

        /// <summary>
        /// A new row starts with RuleOrder one past the visible count; for example, 3 rows give 4,
        /// appending it at the end.
        /// </summary>
        protected void grdColumnOrder_InitNewRow(object sender, DevExpress.Web.Data.ASPxDataInitNewRowEventArgs e)
        {
            e.NewValues["RuleOrder"] = grdColumnOrder.VisibleRowCount + 1;
        }

        protected void dsColumns_Inserting(Object sender, ObjectDataSourceMethodEventArgs e)
        {
            // The insert sets RuleOrder again the same way, replacing whatever value the editor
            // sent.
            e.InputParameters["RuleOrder"] = grdColumnOrder.VisibleRowCount + 1;
        }

        protected void dsColumns_Updating(Object sender, ObjectDataSourceMethodEventArgs e)
        {

            IDictionary input = e.InputParameters;
            // `Convert.ToInt32` turns a missing hidden value into 0.
            input["compRuleID"] = Convert.ToInt32(hdnControl.Get("CompViewId"));

        }

        /// <summary>
        /// Only RuleLabel cells are styled; the value must parse as a Boolean, and true marks the
        /// column flagged by `MakePrimaryColumn`.
        /// </summary>
        protected void grdColumnOrder_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
        {
            if (e.DataColumn != null && e.DataColumn.FieldName == "RuleLabel")
            {
                if (Boolean.Parse(e.GetValue("IsPartOfRecordName").ToString()))
                {
                    e.Cell.ForeColor = System.Drawing.Color.Red;
                    e.Cell.Font.Bold = true;
                }
            }
        }
    }
}
