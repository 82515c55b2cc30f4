/*
 * Builds the server-side controls for one rule row of a DevExpress grid. InstantiateIn reads the
 * bound item's fields into a fresh RuleBuilder. It then lays out either an If / Then / Return
 * block, with an operator combo and add-before, add-after and delete links, or an Else / Return
 * block. ProcessRuleEntry draws a condition or return entry as a coloured hyperlink and passes
 * that entry's parameters to ProcessRuleChildEntries, which recurses to draw nested parameters
 * inline with commas and parentheses. ProcessActionEntry draws the row's action. Every link gets a
 * client Init script that binds a right-click handler calling the page's ruleclick function with
 * the row's ParentId, RulePosition, an element kind and a running position from
 * IncrementalEntryposition, so the order of the Process calls decides the numbers sent.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DataTypes = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Grid row template: each InstantiateIn call builds one rule row from the bound data item, as
    /// either an If / Then / Return block or, when ElseDefault is true, the closing Else / Return
    /// block. The public fields and IncrementalEntryposition are overwritten on every call, so one
    /// instance carries the state of whichever row was built last.
    /// </summary>
    public class RuleBuilderTemplate : ITemplate
    {
        ASPxGridView gridView;
        /// <summary>
        /// Replaced by a new builder at the start of each InstantiateIn and filled from the data
        /// item there. ProcessActionEntry reads the row's actions from it. The TRUETHEN and
        /// FALSETHEN menu calls read the return rules from it. It must therefore be filled before
        /// any Process method runs for the row.
        /// </summary>
        RuleBuilder condRuleCond;
        /// <summary>
        /// ElseDefault, ParentId and RulePosition are overwritten from the bound item on every
        /// InstantiateIn. They are written as literals into every client handler the row emits.
        /// ElseDefault is formatted as 'True' or 'False'.
        /// </summary>
        public bool ElseDefault;
        public int ParentId;
        public int RulePosition;
        /// <summary>
        /// Running position counter shared by the Process methods. ProcessRuleChildEntries sets it
        /// to the position it is given and adds one per parameter. ProcessActionEntry adds one per
        /// action. InstantiateIn never resets it, so a row can start from whatever value the
        /// instance held after the previous row, or from 0 on a new instance.
        /// </summary>
        private int IncrementalEntryposition;
         
        public RuleBuilderTemplate(ASPxGridView gridView)
        {
            this.gridView = gridView;
        }

        public void InstantiateIn(Control container)
        {
            // A new builder for each row keeps entries from one row out of the next. Only the
            // fields assigned below come from the data item.
            condRuleCond = new RuleBuilder();

            // The container must be a GridViewDataItemTemplateContainer: with any other type the
            // as-cast gives null and the DataItem access throws. The casts unbox directly, so each
            // named field must exist and hold exactly the cast type; a null ElseDefault, or a long
            // where an int is expected, throws here. ElseDefault is read first because it chooses
            // the layout built below.
            ElseDefault = (bool)DataBinder.Eval(((container as GridViewDataItemTemplateContainer).DataItem), "ElseDefault");
            ParentId = (int)DataBinder.Eval(((container as GridViewDataItemTemplateContainer).DataItem), "ParentId");
            // RulePosition is taken from the item's RuleId field.
            RulePosition = (int)DataBinder.Eval(((container as GridViewDataItemTemplateContainer).DataItem), "RuleId");

            // ConditionRule and TrueReturnRule must be non-null and have non-null Text and
            // Parameters, because the drawing code reads them directly. FirstTrueAction may be
            // null, and is then drawn as a "<< Select Action >>" prompt.
            condRuleCond.FirstTrueAction = (ConditionRuleAction)DataBinder.Eval(((container as GridViewDataItemTemplateContainer).DataItem), "FirstTrueAction");
            condRuleCond.FirstFalseAction = (ConditionRuleAction)DataBinder.Eval(((container as GridViewDataItemTemplateContainer).DataItem), "FirstFalseAction");
            condRuleCond.ConditionRule = (RuleEntry)DataBinder.Eval(((container as GridViewDataItemTemplateContainer).DataItem), "ConditionRule");
            condRuleCond.TrueReturnRule = (RuleEntry)DataBinder.Eval(((container as GridViewDataItemTemplateContainer).DataItem), "TrueReturnRule");
            condRuleCond.FalseReturnRule = (RuleEntry)DataBinder.Eval(((container as GridViewDataItemTemplateContainer).DataItem), "FalseReturnRule");
            condRuleCond.Operator = (ConditionOperator)DataBinder.Eval(((container as GridViewDataItemTemplateContainer).DataItem), "Operator");
            // Scopes are cleared on the fresh builder so nothing about scope is taken into this
            // row.
            condRuleCond.Scopes.Clear();

            // This single-space literal fills the spacer row placed after each If block; the Else
            // layout does not add it anywhere.
            Literal lblSpace = new Literal();
            lblSpace.ID = "lblSpace";
            lblSpace.Text = " ";

            // One empty style object is applied to all four tables. The visible settings come from
            // the CellSpacing and inline style entries set after each ApplyStyle.
            TableItemStyle style = new TableItemStyle();

            // The container gets stacked tables rather than one table of rows. tabCondition holds
            // the If row, tabThen the Then row, tabElse the Return row and tabEntry the blank
            // spacer.
            Table tabAction = new Table();           
            tabAction.ApplyStyle(style);
            tabAction.CellSpacing = 2;
            tabAction.Style.Add("Align", "left");
            tabAction.Style.Add("Valign", "top");
            tabAction.Style.Add("Border", "2");

            // Cells for both layouts are created up front. Each branch below adds only the cells
            // it needs to rows.
            TableRow rowAction = new TableRow();
            TableCell cellIfLabel = new TableCell();
            TableCell cellIfAction = new TableCell();
            TableCell cellIfParams = new TableCell();
            TableCell cellScopeLabel = new TableCell();
            TableCell cellcboIs = new TableCell();

            Table tabCondition = new Table();
            tabCondition.ApplyStyle(style);
            tabCondition.CellSpacing = 2;
            tabCondition.Style.Add("Align", "left");
            tabCondition.Style.Add("Valign", "top");
            tabCondition.Style.Add("Border", "2");

            Table tabThen = new Table();
            tabThen.ApplyStyle(style);
            tabThen.CellSpacing = 2;
            tabThen.Style.Add("Align", "left");
            tabThen.Style.Add("Valign", "top");
            tabThen.Style.Add("Border", "2");

            TableRow rowCondition = new TableRow();
            TableCell cellActionLabel = new TableCell();
            TableCell cellTrueAction = new TableCell();

            Table tabElse = new Table();
            tabElse.ApplyStyle(style);
            tabElse.CellSpacing = 2;
            tabElse.Style.Add("Align", "left");
            tabElse.Style.Add("Valign", "top");
            tabElse.Style.Add("Border", "2");

            TableRow rowThen = new TableRow();
            TableCell cellThenLabel = new TableCell();
            TableCell cellTrueParams = new TableCell();
            TableCell cellAddBefore = new TableCell();
            TableCell cellAddAfter = new TableCell();
            TableCell cellRemove = new TableCell();

            Table tabEntry = new Table();
            tabEntry.ApplyStyle(style);
            tabEntry.CellSpacing = 2;
            tabEntry.Style.Add("Align", "left");
            tabEntry.Style.Add("Valign", "top");
            tabEntry.Style.Add("Border", "2");

            TableRow rowBlank = new TableRow();
            TableCell cellBlank = new TableCell();
            
            // This is the layout for ordinary rows: If with the condition and operator, Then with
            // the action, and Return with the value plus the row editing links.
            if (!this.ElseDefault)
            {
                //Scope Condition and Label
                Literal lblScope = new Literal();
                lblScope.ID = "lblScope";
                lblScope.Text = "Applies To: ";                
                cellScopeLabel.Controls.Add(lblScope);

                ASPxHyperLink hyperScope = new ASPxHyperLink();
                hyperScope.Style.Add("cursor", "pointer");
                hyperScope.ID = "hypScope";
                hyperScope.Text = "<.. All Records..>";
                hyperScope.Font.Name = "Verdana;";
                hyperScope.Font.Underline = false;
                hyperScope.ForeColor = System.Drawing.Color.Orange;
                hyperScope.Height = Unit.Pixel(14);
                cellScopeLabel.Controls.Add(hyperScope);
                cellScopeLabel.HorizontalAlign = HorizontalAlign.Right;

                // The label and its cell are both 70 px wide, as are the Then and Return label
                // cells, so the three label columns line up across the separate tables.
                ASPxLabel lblIf = new ASPxLabel();
                lblIf.ID = "lblIf";
                lblIf.Text = "If:";
                lblIf.Font.Bold = true;
                lblIf.Width = Unit.Pixel(70);
                cellIfLabel.Controls.Add(lblIf);
                cellIfLabel.Font.Bold = true;
                cellIfLabel.Width = Unit.Pixel(70);

                //Condition Rule
                ProcessRuleEntry(condRuleCond.ConditionRule, "IF", ParentId, RulePosition, ElseDefault, cellIfAction);

                // By this point ProcessRuleEntry has filled cellIfAction with the condition link
                // and its inline parameters. When the condition has parameters, that walk also
                // sets IncrementalEntryposition, and the Then action's position below depends on
                // it.
                cellIfAction.HorizontalAlign = HorizontalAlign.Left;

                // The width steps by text length: 1–30 gives 50%, 31–80 gives 70%, 81–100 gives
                // 75%, 101–120 gives 80%, and anything else, including an empty rule, gives 100%.
                int _rulelength = Convert.ToInt32(condRuleCond.ConditionRule.ToString().Length);

                //Set the cell width based on the length of the rule text
                if (_rulelength > 0 && _rulelength < 31)
                {
                    cellIfAction.Width = Unit.Percentage(50);
                }
                else
                {
                    if (_rulelength > 30 && _rulelength < 81)
                        cellIfAction.Width = Unit.Percentage(70);
                    else
                    {
                        if (_rulelength > 80 && _rulelength < 101)
                            cellIfAction.Width = Unit.Percentage(75);
                        else
                        {
                            if (_rulelength > 100 && _rulelength < 121)
                                cellIfAction.Width = Unit.Percentage(80);
                            else
                            {
                                cellIfAction.Width = Unit.Percentage(100);
                            }
                        }
                    }
                }               

                // The operator picker is a borderless bold combo. Its items are loaded from the
                // Rules type and its selection change is reported to the client.
                ASPxComboBox cboEntry = new ASPxComboBox();
                cboEntry.ID = "cboIs";
                cboEntry.Font.Name = "Verdana;";
                cboEntry.Height = Unit.Pixel(10);
                cboEntry.Width = Unit.Pixel(75);
                cboEntry.Font.Bold = true;
                cboEntry.Border.BorderStyle = BorderStyle.None;

                // ObjectDataSource resolves the named type and calls its GetConditionOperators
                // method when DataBind runs. Each returned item must expose Key and Value: Key
                // becomes the combo item value and Value the shown text.
                System.Web.UI.WebControls.ObjectDataSource _DataSource = new System.Web.UI.WebControls.ObjectDataSource("TALLENEX.GalveVo.UI.Rules", "GetConditionOperators");
                cboEntry.DataSource = _DataSource;
                cboEntry.TextField = "Value";
                cboEntry.ValueField = "Key";
                // DataBind must run before the selection step below, because FindByValue searches
                // the items it loads.
                cboEntry.DataBind();

                // The row's ParentId and RulePosition are baked into the client handler, so the
                // client-side ChangeRuleOperator knows which rule to update without a postback.
                string onChangeClientSideFunction = "function (s, e) { ChangeRuleOperator(" + ParentId + "," + RulePosition + ", s.GetSelectedItem().value);}";
                cboEntry.ClientSideEvents.SelectedIndexChanged = onChangeClientSideFunction;
                cellcboIs.Controls.Add(cboEntry);

                // If the stored operator's integer value has no matching combo item, the first
                // item is selected instead.
                if (cboEntry.Items.FindByValue(((int)condRuleCond.Operator).ToString()) != null)
                {
                    // The lookup runs a second time here to read the index of the matched item.
                    cboEntry.SelectedIndex = cboEntry.Items.FindByValue(((int)condRuleCond.Operator).ToString()).Index;
                }
                else
                {
                    cboEntry.SelectedIndex = 0;
                }
                cellcboIs.HorizontalAlign = HorizontalAlign.Right;
                cellcboIs.Width = Unit.Pixel(90);

                // The If row has three cells: the bold label, the condition text and the operator
                // combo, which is right-aligned at 90 px.
                rowAction.Cells.Add(cellIfLabel);
                rowAction.Cells.Add(cellIfAction);
                rowAction.Cells.Add(cellcboIs);

                tabCondition.Rows.Add(rowAction);

                // The Then row holds the action link. Its cell takes the remaining width at 100%.
                ASPxLabel lblAction = new ASPxLabel();
                lblAction.ID = "lblAction";
                lblAction.Text = "Then:";
                lblAction.Width = Unit.Pixel(70);

                cellActionLabel.Font.Bold = true;
                cellActionLabel.Controls.Add(lblAction);

                //Then TrueAction
                ProcessActionEntry(condRuleCond.FirstTrueAction, "TRUEACTION", ParentId, RulePosition, ElseDefault, cellTrueAction);

                // ProcessActionEntry, called just above, reads FirstTrueAction from condRuleCond
                // and adds one to the shared counter. For example, when the condition has two
                // plain parameters, the IF walk leaves the counter at 2 and the Then action is
                // sent position 3. When the condition has no parameters, the number carries on
                // from the instance's earlier value.
                cellActionLabel.Width = Unit.Pixel(70);
                cellActionLabel.HorizontalAlign = HorizontalAlign.Left;

                cellTrueAction.HorizontalAlign = HorizontalAlign.Left;
                cellTrueAction.Width = Unit.Percentage(100);

                rowCondition.Cells.Add(cellActionLabel);
                rowCondition.Cells.Add(cellTrueAction);

                tabThen.Rows.Add(rowCondition);

                // This is the Return row label. The row also gets the three editing links after
                // the value cell.
                ASPxLabel lblThen = new ASPxLabel();
                lblThen.ID = "lblThen";
                lblThen.Text = "Return:";
                lblThen.Width = Unit.Pixel(70);
                lblThen.Font.Bold = true;

                cellThenLabel.Font.Bold = true;
                cellThenLabel.Controls.Add(lblThen);

                //Then Action
                ProcessRuleEntry(condRuleCond.TrueReturnRule, "TRUETHEN", ParentId, RulePosition, ElseDefault, cellTrueParams);

                // Parameters of the return value restart the position counter, because
                // ProcessRuleEntry passes 0 to ProcessRuleChildEntries, which assigns it.
                cellThenLabel.HorizontalAlign = HorizontalAlign.Left;
                cellThenLabel.Width = Unit.Pixel(70);

                cellTrueParams.Width = Unit.Percentage(100);
                cellTrueParams.HorizontalAlign = HorizontalAlign.Left;
                rowThen.Cells.Add(cellThenLabel);
                rowThen.Cells.Add(cellTrueParams);

                // The add-before, add-after and delete links each call a client function with this
                // row's ParentId and RulePosition. The two add cells are 75 px wide and the delete
                // cell is 15 px.
                ASPxHyperLink plusBefore = new ASPxHyperLink();
                plusBefore.ImageUrl = "~/images/row_add_before.png";
                // The trailing 0 is passed unchanged to the client functions AddNewRuleBefore,
                // AddNewRuleAfter and DeleteRule.
                plusBefore.ClientSideEvents.Click = "function (s, e) { AddNewRuleBefore(" + ParentId + "," + RulePosition + ",0);}";
                plusBefore.Style.Add("cursor", "pointer");
                plusBefore.ToolTip = "Add If-Then-Return Before Current Condition"; ;

                cellAddBefore.Controls.Add(plusBefore);
                cellAddBefore.Width = Unit.Pixel(75);
                cellAddBefore.HorizontalAlign = HorizontalAlign.Right;
                rowThen.Cells.Add(cellAddBefore);

                ASPxHyperLink plusAfter = new ASPxHyperLink();
                plusAfter.ImageUrl = "~/images/row_add_after.png";
                plusAfter.ClientSideEvents.Click = "function (s, e) { AddNewRuleAfter(" + ParentId + "," + RulePosition + ",0);}";
                plusAfter.Style.Add("cursor", "pointer");
                plusAfter.ToolTip = "Add If-Then-Return After Current Condition"; ;

                cellAddAfter.Controls.Add(plusAfter);
                cellAddAfter.Width = Unit.Pixel(75);
                cellAddAfter.HorizontalAlign = HorizontalAlign.Right;
                rowThen.Cells.Add(cellAddAfter);

                ASPxHyperLink cmdDelete = new ASPxHyperLink();
                cmdDelete.ImageUrl = "~/images/row_delete.png";
                cmdDelete.ClientSideEvents.Click = "function (s, e) { DeleteRule(" + ParentId + "," + RulePosition + ",0);}";
                cmdDelete.ToolTip = "Remove If - Then Condition"; ;
                cmdDelete.Style.Add("cursor", "pointer");

                cellRemove.Controls.Add(cmdDelete);
                cellRemove.Width = Unit.Pixel(15);
                cellRemove.HorizontalAlign = HorizontalAlign.Right;
                rowThen.Cells.Add(cellRemove);

                // In this layout the Return row, editing links included, goes into the table named
                // tabElse.
                tabElse.Rows.Add(rowThen);

                //Blank Row
                cellBlank.Controls.Add(lblSpace);

                // The spacer table holds one cell with the single-space literal. It is added only
                // in this layout.
                rowBlank.Cells.Add(cellBlank);

                tabEntry.Rows.Add(rowBlank);

                // The order of addition is the order on the page: If, Then, Return, spacer.
                container.Controls.Add(tabCondition);
                container.Controls.Add(tabThen);
                container.Controls.Add(tabElse);
                container.Controls.Add(tabEntry);
            }
            else
            {
                //This is the ELSE System Default Rule

                Literal lblBlankCondition = new Literal();
                // The Else row has no condition. Its first table holds only this empty literal and
                // an empty spanning cell, so it renders as a blank row above the Else action.
                lblBlankCondition.Text = "";

                cellIfLabel.Controls.Add(lblBlankCondition);

                // The Else label stands where Then does in the other layout. The same
                // cellActionLabel and cellTrueAction cells carry the default action.
                ASPxLabel lblAction = new ASPxLabel();
                lblAction.ID = "lblAction";
                lblAction.Text = "Else:";
                lblAction.Font.Bold = true;

                cellActionLabel.Font.Bold = true;
                cellActionLabel.Controls.Add(lblAction);

                //Then TrueAction : 
                ProcessActionEntry(condRuleCond.FirstTrueAction, "TRUEACTION", ParentId, RulePosition, ElseDefault, cellTrueAction);

                // The Else action is still drawn with TRUEACTION from FirstTrueAction. This layout
                // creates no operator combo, no scope link and no add or delete links.
                ASPxLabel lblThen = new ASPxLabel();
                lblThen.ID = "lblThen";
                lblThen.Text = "Return:";
                lblThen.Font.Bold = true;

                cellThenLabel.Font.Bold = true;
                cellThenLabel.Controls.Add(lblThen);

                //Then Action
                ProcessRuleEntry(condRuleCond.TrueReturnRule, "TRUETHEN", ParentId, RulePosition, ElseDefault, cellTrueParams);

                // In the Else layout, these column spans make the label plus content cells of each
                // row cover the same width across the three tables.
                cellIfParams.ColumnSpan = 4;

                // The empty If cell is 90 px wide in this layout, while the action and return
                // label cells stay at 70 px.
                cellIfLabel.Width = Unit.Pixel(90);
                rowAction.Cells.Add(cellIfLabel);
                rowAction.Cells.Add(cellIfParams);

                //Action Label 
                cellActionLabel.Width = Unit.Pixel(70);
                cellActionLabel.HorizontalAlign = HorizontalAlign.Left;

                //Action Params
                cellTrueAction.HorizontalAlign = HorizontalAlign.Left;
                cellTrueAction.ColumnSpan = 3;
                rowCondition.Cells.Add(cellActionLabel);
                rowCondition.Cells.Add(cellTrueAction);

                cellThenLabel.Width = Unit.Pixel(70);
                cellThenLabel.HorizontalAlign = HorizontalAlign.Left;
                cellTrueParams.HorizontalAlign = HorizontalAlign.Left;
                cellTrueParams.ColumnSpan = 2;

                rowThen.Cells.Add(cellThenLabel);
                rowThen.Cells.Add(cellTrueParams);

                // Only three tables are added. No spacer row follows the Else block.
                tabCondition.Rows.Add(rowAction);
                tabThen.Rows.Add(rowCondition);
                tabElse.Rows.Add(rowThen);

                container.Controls.Add(tabCondition);
                container.Controls.Add(tabThen);
                container.Controls.Add(tabElse);                
            }
        }

        /// <summary>
        /// Draws one rule entry as a hyperlink in tabCellParams, then its parameters inline after
        /// it. entryElement selects the kind sent to ruleclick: "IF", "TRUETHEN", or any other
        /// value treated as FALSETHEN. The menu call has 0 in both the index and the position
        /// slots, because the top-level entry is outside the parameter walk that numbers positions.
        /// </summary>
        protected void ProcessRuleEntry(RuleEntry Entry, string entryElement, int ParentId, int RulePosition, bool ElseDefault, TableCell tabCellParams)
        {
            // Add the conditions linking params to each action define in the td control
            ASPxHyperLink rule = new ASPxHyperLink();

            // The split is only compared by its first element. lableToValidate[0] differs from
            // Entry.Text exactly when the text contains a '.', so every later "lableToValidate[0]
            // != ...Text" check means "the text is a dotted name".
            string[] lableToValidate = Entry.Text.Split(new char[] { '.' });

            // The literal two-quote text is cleared here, after the split above, so a '' entry
            // takes the "no dot" path and is later shown as "<..null..>".
            if (Entry.Text == "''")
                Entry.Text = "";
            // parameterName holds the full label looked up in the branches below, so the display
            // step can reuse it.
            string parameterName = string.Empty;
            StringBuilder rulefocusevent = new StringBuilder();
            // The script uses jQuery's $ and bind, so the page must load jQuery. It finds the
            // element by using the control's client name as its id.
            rulefocusevent.Append("$('#'+s.name).bind('contextmenu', function(evt) {");
            rulefocusevent.Append(" if (evt.preventDefault) {evt.preventDefault();evt.stopPropagation();}");
            // The arguments go in this order: kind, ParentId, RulePosition, type name, rule id,
            // label, 0, ElseDefault, 0. For example, with ParentId 5, RulePosition 2 and a Rule
            // entry with id 17 and text Total, the script holds ruleclick('IF',5,2,'Rule',
            // 17,'Total',0,'False',0,evt).
            if (entryElement == "IF")
            {
                if ((Entry.Type == DataTypes.ParameterType.Attribute || Entry.Type == DataTypes.ParameterType.Property) &&
                     lableToValidate[0] != Entry.Text)
                {
                    // For a dotted attribute or property name the menu gets the full label from
                    // MetadataHelper instead of the stored text.
                    parameterName = MetadataHelper.GetFullAttributeLabel(Entry.Text);
                    rulefocusevent.Append(string.Format("ruleclick('IF',{0},{1},'{2}', {3},'{4}',0,'{5}',0,evt);", ParentId,RulePosition,Entry.Type,Entry.RuleId,HttpUtility.JavaScriptStringEncode(parameterName), ElseDefault));
                }
                else
                {
                    // Otherwise the stored text is sent, after JavaScriptStringEncode escapes it
                    // for the single-quoted argument.
                    rulefocusevent.Append(string.Format("ruleclick('IF',{0},{1},'{2}', {3},'{4}',0,'{5}',0,evt);", ParentId, RulePosition, Entry.Type, Entry.RuleId, HttpUtility.JavaScriptStringEncode(Entry.Text), ElseDefault));
                }
            }
            else if (entryElement == "TRUETHEN")
            {
                if ((Entry.Type == DataTypes.ParameterType.Attribute || Entry.Type == DataTypes.ParameterType.Property) &&
                    lableToValidate[0] != Entry.Text)
                {
                    parameterName = MetadataHelper.GetFullAttributeLabel(Entry.Text);
                    // The TRUETHEN and FALSETHEN branches read type, id and text from
                    // condRuleCond.TrueReturnRule or FalseReturnRule, not from Entry. The menu
                    // therefore always addresses the row's return rule, whatever entry is passed
                    // in.
                    rulefocusevent.Append(string.Format("ruleclick('TRUETHEN',{0},{1},'{2}', {3},'{4}',0,'{5}',0,evt);", ParentId, RulePosition, condRuleCond.TrueReturnRule.Type, condRuleCond.TrueReturnRule.RuleId, HttpUtility.JavaScriptStringEncode(parameterName), ElseDefault));
                }
                else
                {
                    // The literal '' is cleared on TrueReturnRule here because the text sent from
                    // this branch is read from that rule rather than from Entry.
                    if (condRuleCond.TrueReturnRule.Text == "''")
                        condRuleCond.TrueReturnRule.Text = "";

                    rulefocusevent.Append(string.Format("ruleclick('TRUETHEN',{0},{1},'{2}', {3},'{4}',0,'{5}',0,evt);", ParentId, RulePosition, condRuleCond.TrueReturnRule.Type, condRuleCond.TrueReturnRule.RuleId, HttpUtility.JavaScriptStringEncode(condRuleCond.TrueReturnRule.Text), ElseDefault));
                }
            }
            else
            {
                if ((Entry.Type == DataTypes.ParameterType.Attribute || Entry.Type == DataTypes.ParameterType.Property) &&
                    lableToValidate[0] != Entry.Text)
                {
                    parameterName = MetadataHelper.GetFullAttributeLabel(Entry.Text);
                    rulefocusevent.Append(string.Format("ruleclick('FALSETHEN',{0},{1},'{2}', {3},'{4}',0,'{5}',0,evt);", ParentId, RulePosition, condRuleCond.FalseReturnRule.Type, condRuleCond.FalseReturnRule.RuleId, HttpUtility.JavaScriptStringEncode(parameterName), ElseDefault));
                }
                else
                {
                    if (condRuleCond.FalseReturnRule.Text == "''")
                        condRuleCond.FalseReturnRule.Text = "";

                    rulefocusevent.Append(string.Format("ruleclick('FALSETHEN',{0},{1},'{2}', {3},'{4}',0,'{5}',0,evt);", ParentId, RulePosition, condRuleCond.FalseReturnRule.Type, condRuleCond.FalseReturnRule.RuleId, HttpUtility.JavaScriptStringEncode(condRuleCond.FalseReturnRule.Text), ElseDefault));
                }
            }
            // The closing brace ends the bind callback, and return false is the last statement of
            // the Init function body.
            rulefocusevent.Append("});return false;");
            // The doubled braces in the format string produce literal braces, so the result is
            // "function(s,e){...}". The handler binds a right-click listener when the DevExpress
            // control initialises on the client, and preventDefault keeps the browser's own
            // context menu from opening.
            rule.ClientSideEvents.Init = string.Format("function(s,e){{{0}}}", rulefocusevent.ToString());
            rule.Style.Add("cursor", "pointer");
            rule.Font.Name = "Verdana;";
            rule.Font.Underline = true;
            rule.Attributes.Add("onmouseover", "this.style.color='Red'");

            // On hover the link turns red, and onmouseout restores its type colour, so both must
            // change together. Rule is orange, Attribute gray, Property blue, StaticValue green,
            // and Static and every other type black.
            switch (Entry.Type)
            {
                case DataTypes.ParameterType.Rule:
                    rule.ForeColor = System.Drawing.Color.Orange;
                    rule.Attributes.Add("onmouseout", "this.style.color='Orange'");
                    break;
                case DataTypes.ParameterType.Attribute:
                    rule.ForeColor = System.Drawing.Color.Gray;
                    rule.Attributes.Add("onmouseout", "this.style.color='Gray'");
                    break;
                case DataTypes.ParameterType.Property:
                    rule.ForeColor = System.Drawing.Color.Blue;
                    rule.Attributes.Add("onmouseout", "this.style.color='Blue'");
                    break;
                case DataTypes.ParameterType.Static:
                    rule.ForeColor = System.Drawing.Color.Black;
                    rule.Attributes.Add("onmouseout", "this.style.color='Black'");
                    break;
                case DataTypes.ParameterType.StaticValue:
                    rule.ForeColor = System.Drawing.Color.Green;
                    rule.Attributes.Add("onmouseout", "this.style.color='Green'");
                    break;
                default:
                    rule.ForeColor = System.Drawing.Color.Black;
                    rule.Attributes.Add("onmouseout", "this.style.color='Black'");
                    break;
            }
            // The tooltip starts as the raw text. The dotted-attribute branch below replaces it
            // with the full label.
            rule.ToolTip = Entry.Text;
            rule.Height = Unit.Pixel(14);
            rule.Font.Underline = true;

            //Show a selection prompt if the rule has not been defined
            if (((Entry.Text == "") || (Entry.RuleId == 0)) && Entry.Type == DataTypes.ParameterType.Rule)
            {
                // A Rule-type entry with empty text or id 0 shows a prompt instead of its text.
                // Both return kinds get "<< Select Value >>", and IF or any other element gets "<<
                // Select Condition >>".
                if (entryElement == "TRUETHEN")
                {
                    rule.Text = "<< Select Value >>";
                }
                else
                {
                    if (entryElement == "FALSETHEN")
                        rule.Text = "<< Select Value >>";
                    else
                        rule.Text = "<< Select Condition >>";
                }
            }
            else if (lableToValidate[0] != Entry.Text)
            {
                // Dotted text on an entry that is neither Attribute nor Property, such as a Rule
                // whose text has a '.', is shown whole, without the 40-character cut.
                if (Entry.Type == DataTypes.ParameterType.Attribute || Entry.Type == DataTypes.ParameterType.Property)
                {
                    if (string.IsNullOrEmpty(parameterName))
                        parameterName = MetadataHelper.GetFullAttributeLabel(Entry.Text);

                    rule.ToolTip = parameterName;
                    string[] parameterLable = parameterName.Split(new char[] { '.' });
                    // Display the label of the attribute.
                    if (parameterLable[0] == "ldm")
                    {
                        // GetFullAttributeLabel's result is indexed up to [3], so the label must
                        // have at least four dot-separated parts or this throws. With "ldm" as the
                        // first part, parts 1 and 3 are shown; otherwise parts 2 and 3 are. For
                        // example, "a.b.c.d" is displayed as "c.d".
                        rule.Text = parameterLable[1] + "." + parameterLable[3];
                    }
                    else
                    {
                        rule.Text = parameterLable[2] + "." + parameterLable[3];
                    }
                }
                else
                {
                    rule.Text = Entry.Text;
                }
            }
            else
            {
                // Plain text longer than 40 characters is cut to 40 and followed by "...". The
                // tooltip set above still holds the full text.
                if (Entry.Text.Length < 1)
                    rule.Text = "<..null..>";
                else if (Entry.Text == "''")
                    rule.Text = "";
                else if (Entry.Text.Length > 40)
                    rule.Text = Entry.Text.Substring(0, 40) + "...";
                else
                    rule.Text = Entry.Text;
            }
           
            // The link is added before any parameters, so the cell reads as the entry name
            // followed by its arguments.
            tabCellParams.Controls.Add(rule);

            // Parameters must be non-null here. The child walk is started at position 0.
            if (Entry.Parameters.Count > 0)
            {
                ProcessRuleChildEntries(Entry, entryElement, ParentId, RulePosition, ElseDefault, tabCellParams, 0);
            }
        }

        /// <summary>
        /// Draws each parameter of entry as its own link and recurses into parameters that have
        /// their own parameters. The element kind maps to IFPARAM for IF, THENPARAM for TRUETHEN
        /// and FALSEPARAM for anything else. Everything goes into the same cell as the owning
        /// entry.
        /// </summary>
        protected void ProcessRuleChildEntries(RuleEntry entry, string entryElement, int ParentId, int RulePosition, bool ElseDefault, TableCell tabCellParams,int entryposition)
        {
            //Add Child Parameters
            string _entryElement = entryElement;
            // These underscored copies hold the same values as the parameters and are passed
            // unchanged to the recursive call.
            int _ParentId = ParentId;
            int _RulePosition = RulePosition;
            bool _ElseDefault = ElseDefault;
            TableCell _tabCellParams = tabCellParams;
            // This resets the shared counter to the position the caller passes in. Each recursive
            // call therefore numbers its children from the parent child's position, and the outer
            // loop continues from wherever the deepest nested call left the counter.
            IncrementalEntryposition = entryposition;
            string parameterName = string.Empty;
            // Only a Rule-type entry opens a parenthesis. Parameters of other types follow their
            // owner with no bracket.
            if (entry.Type == DataTypes.ParameterType.Rule)
            {
                Literal formulaOpen = new Literal();
                formulaOpen.Text = "(";

                tabCellParams.Controls.Add(formulaOpen);
            }

            for (int i = 0; i < entry.Parameters.Count; i++)
            {
                // Positions are 1-based within a walk that starts at 0. For a function with two
                // plain parameters the positions sent to ruleclick are 1 and 2; if the first
                // parameter has one child of its own, the walk goes 1, 2 (that child), then 3 for
                // the second parameter.
                IncrementalEntryposition = IncrementalEntryposition + 1;
                RuleEntry childEntry = entry.Parameters[i];

                // Every sibling after the first is preceded by a comma, so two parameters render
                // as a,b.
                if (i > 0)
                {
                    Literal coma = new Literal();
                    coma.Text = ",";

                    tabCellParams.Controls.Add(coma);
                }

                ASPxHyperLink childRule = new ASPxHyperLink();
                string childParamText=string.Empty ;
                // Single quotes are replaced with %27 before JavaScriptStringEncode so the text
                // cannot close the quoted argument in the generated ruleclick call. A dotted
                // attribute or property name is replaced by its full label before encoding.
                if (childEntry.Text.Contains("'"))
                {
                    childParamText = childEntry.Text.Replace("'", "%27");
                }
                else
                {
                    childParamText = childEntry.Text;
                }
                string[] lableToValidate = childEntry.Text.Split(new char[] { '.' });
                if ((childEntry.Type == DataTypes.ParameterType.Attribute || childEntry.Type == DataTypes.ParameterType.Property) &&
                    lableToValidate[0] != childEntry.Text)
                {
                    parameterName = MetadataHelper.GetFullAttributeLabel(childEntry.Text);
                    childParamText = parameterName;
                }
                childParamText = HttpUtility.JavaScriptStringEncode(childParamText);

                StringBuilder rulefocusevent = new StringBuilder();
                rulefocusevent.Append("$('#'+s.name).bind('contextmenu', function(evt) {");
                rulefocusevent.Append(" if (evt.preventDefault) {evt.preventDefault();evt.stopPropagation();}");
                // These arguments differ from the top-level call in two slots. Slot 6 is i + 1,
                // the parameter's 1-based index among its siblings, and slot 8 is the running
                // position. For the second parameter of a function whose first parameter has one
                // child, these are 2 and 3.
                if (entryElement == "IF")
                {
                    rulefocusevent.Append(string.Format("ruleclick('IFPARAM',{0},{1},'{2}',{3},'{4}',{5},'{6}',{7},evt); ", ParentId, RulePosition, childEntry.Type, childEntry.RuleId, childParamText, i + 1, ElseDefault, IncrementalEntryposition));
                }
                else if (entryElement == "TRUETHEN")
                {
                    rulefocusevent.Append(string.Format("ruleclick('THENPARAM',{0},{1},'{2}',{3},'{4}',{5},'{6}',{7},evt); ", ParentId, RulePosition, childEntry.Type, childEntry.RuleId, childParamText, i + 1, ElseDefault, IncrementalEntryposition));
                }
                else
                {
                    rulefocusevent.Append(string.Format("ruleclick('FALSEPARAM',{0},{1},'{2}',{3},'{4}',{5},'{6}',{7},evt); ", ParentId, RulePosition, childEntry.Type, childEntry.RuleId, childParamText, i + 1, ElseDefault, IncrementalEntryposition));
                }

                rulefocusevent.Append("});return false;");
                childRule.ClientSideEvents.Init = string.Format("function(s,e){{{0}}}", rulefocusevent.ToString());
                childRule.Style.Add("cursor", "pointer");
                // The tooltip keeps the raw text, so truncated text can still be read on hover.
                // Dotted attributes and properties replace it with the full label below.
                childRule.ToolTip = childEntry.Text.ToString();

                // The && binds tighter than ||, so a placeholder is shown either when the id is 0
                // and the type is not Constant, StaticValue, Attribute or Property, or when the
                // text already equals the placeholder.
                if (childEntry.RuleId == 0 && (childEntry.Type != DataTypes.ParameterType.Static && childEntry.Type != DataTypes.ParameterType.StaticValue && childEntry.Type != DataTypes.ParameterType.Attribute && childEntry.Type != DataTypes.ParameterType.Property) || childEntry.Text == "<..Parameter..>")
                {
                    // For example, a Rule-type parameter with id 0 shows this placeholder, while a
                    // Static one with id 0 shows its own text.
                    childRule.Text = "<..Parameter..>";
                }
                else
                {
                    if ((childEntry.Type == DataTypes.ParameterType.Attribute || childEntry.Type == DataTypes.ParameterType.Property) &&
                        lableToValidate[0] != childEntry.Text)
                    {
                        if (string.IsNullOrEmpty(parameterName))
                            parameterName = MetadataHelper.GetFullAttributeLabel(childEntry.Text);

                        childRule.ToolTip = parameterName;
                        string[] tempEntryText = parameterName.Split(new char[] { '.' });

                        // Same four-part label rule as the top-level entry: "ldm" labels show
                        // parts 1 and 3, all others show parts 2 and 3.
                        if (tempEntryText[0] == "ldm")
                        {
                            childRule.Text = tempEntryText[1] + "." + tempEntryText[3];
                        }
                        else
                        {
                            childRule.Text = tempEntryText[2] + "." + tempEntryText[3];
                        }
                    }
                    else
                    {
                        // Plain parameters follow the same empty and 40-character rules as a
                        // top-level entry, but a literal '' is not cleared for them and so is
                        // shown as ''.
                        if (childEntry.Text.Length < 1)
                            childRule.Text = "<..null..>";
                        else if (childEntry.Text.Length > 40)
                            childRule.Text = childEntry.Text.Substring(0, 40) + "...";
                        else
                            childRule.Text = childEntry.Text;
                    }
                }

                childRule.Font.Name = "Verdana;";
                childRule.Font.Underline = true;
                childRule.Attributes.Add("onmouseover", "this.style.color='Red'");
                // Child links use the same type-to-colour mapping as the top-level entry.
                switch (childEntry.Type)
                {
                    case DataTypes.ParameterType.Rule:
                        childRule.ForeColor = System.Drawing.Color.Orange;
                        childRule.Attributes.Add("onmouseout", "this.style.color='Orange'");
                        break;
                    case DataTypes.ParameterType.Attribute:
                        childRule.ForeColor = System.Drawing.Color.Gray;
                        childRule.Attributes.Add("onmouseout", "this.style.color='Gray'");
                        break;
                    case DataTypes.ParameterType.Property:
                        childRule.ForeColor = System.Drawing.Color.Blue;
                        childRule.Attributes.Add("onmouseout", "this.style.color='Blue'");
                        break;
                    case DataTypes.ParameterType.Static:
                        childRule.ForeColor = System.Drawing.Color.Black;
                        childRule.Attributes.Add("onmouseout", "this.style.color='Black'");
                        break;
                    case DataTypes.ParameterType.StaticValue:
                        childRule.ForeColor = System.Drawing.Color.Green;
                        childRule.Attributes.Add("onmouseout", "this.style.color='Green'");
                        break;
                    default:
                        childRule.ForeColor = System.Drawing.Color.Black;
                        childRule.Attributes.Add("onmouseout", "this.style.color='Black'");
                        break;
                }
                childRule.Height = Unit.Pixel(14);
                tabCellParams.Controls.Add(childRule);

                Literal commaDelimiter = new Literal();
                commaDelimiter.Text = ",";

                // This comma depends on the child's own parameter count, not on the parent's, so
                // it is separate from the separator written before each sibling.
                if (i > 0 && i < childEntry.Parameters.Count - 1)
                {
                    // Worked case: for i = 1 and a child with three parameters, the test 1 < 2
                    // holds. This comma is then written before the recursive call adds the child's
                    // opening parenthesis.
                    tabCellParams.Controls.Add(commaDelimiter);
                }

                if (childEntry.Parameters.Count > 0)
                {
                    // Nested parameters are drawn inline right after their owner in the same cell,
                    // so a function's children appear inside its parentheses.
                    ProcessRuleChildEntries(childEntry, _entryElement, _ParentId, _RulePosition, _ElseDefault, _tabCellParams,IncrementalEntryposition);
                }
            }

            // The closing parenthesis is followed by a space, which separates it from whatever the
            // cell holds next.
            if (entry.Type == DataTypes.ParameterType.Rule)
            {
                Literal formulaClose = new Literal();
                formulaClose.Text = ") ";
                tabCellParams.Controls.Add(formulaClose);
            }


        }

        /// <summary>
        /// Draws the row's action link. For TRUEACTION it reads condRuleCond.FirstTrueAction, and
        /// for any other element FirstFalseAction. When that action is null, the link shows
        /// "&lt;&lt; Select Action &gt;&gt;" and its menu call sends type 0, id 0, an empty text
        /// and null as the position.
        /// </summary>
        protected void ProcessActionEntry(RuleEntry Entry, string entryElement, int ParentId, int RulePosition, bool ElseDefault, TableCell tabCellParams)
        {
            // The counter is bumped before an action is drawn and is never reset here. The
            // position sent with TRUEACTION or FALSEACTION therefore depends on how many entries
            // were counted before this call on the same instance, for example after the IF
            // condition's parameters in the non-Else branch.
            this.IncrementalEntryposition = this.IncrementalEntryposition + 1;

            if (entryElement == "TRUEACTION")
            {
                // if action line does not exist
                if (condRuleCond.FirstTrueAction == null)
                {
                    // The prompt link's ID is hypActionTrue, which differs from the hypAction ID
                    // used when an action exists.
                    ASPxHyperLink hypAction = new ASPxHyperLink();
                    hypAction.ID = "hypActionTrue";
                    hypAction.Style.Add("cursor", "pointer");
                    hypAction.Font.Name = "Verdana;";
                    hypAction.Font.Underline = true;

                    //Initialize the hyperlink action to show the menu
                    StringBuilder actionfocusevent = new StringBuilder();
                    actionfocusevent.Append("$('#'+s.name).bind('contextmenu', function(evt) {");
                    actionfocusevent.Append(" if (evt.preventDefault) {evt.preventDefault();evt.stopPropagation();}");
                    if (entryElement == "TRUEACTION")
                    {
                        //Right click for Quick Access option
                        actionfocusevent.Append(string.Format("ruleclick('TRUEACTION',{0},{1},'{2}',{3},'',{4},'{5}',null,evt); ", ParentId, RulePosition, 0, 0, 0, ElseDefault));
                    }

                    actionfocusevent.Append("});return false;");

                    hypAction.ClientSideEvents.Init = string.Format("function(s,e){{{0}}}", actionfocusevent.ToString());
                    hypAction.Text = "<< Select Action >>";
                    hypAction.ToolTip = "Action to be performed for condition";
                    hypAction.Height = Unit.Pixel(14);

                    hypAction.Attributes.Add("onmouseover", "this.style.color='Red'");
                    hypAction.Attributes.Add("onmouseout", "this.style.color='Black'");

                    tabCellParams.Controls.Add(hypAction);
                }
                else
                {
                    string actionParamText = "";
                    string actionParmList = "";

                    ASPxHyperLink hypAction = new ASPxHyperLink();
                    hypAction.ID = "hypAction";
                    hypAction.Style.Add("cursor", "pointer");
                    hypAction.Font.Name = "Verdana;";
                    hypAction.Font.Underline = true;
                    hypAction.Attributes.Add("onmouseover", "this.style.color='Red'");

                    //Initialize the hyperlink action to show the menu
                    StringBuilder actionfocusevent = new StringBuilder();
                    actionfocusevent.Append("$('#'+s.name).bind('contextmenu', function(evt) {");
                    actionfocusevent.Append(" if (evt.preventDefault) {evt.preventDefault();evt.stopPropagation();}");

                    // Action colours use their own mapping: Rule orange, Variable gray, Attribute
                    // blue, StaticValue green, and all others black.
                    switch (condRuleCond.FirstTrueAction.Type)
                    {
                        case DataTypes.ParameterType.Rule:
                            hypAction.ForeColor = System.Drawing.Color.Orange;
                            hypAction.Attributes.Add("onmouseout", "this.style.color='Orange'");
                            break;
                        case DataTypes.ParameterType.Variable:
                            hypAction.ForeColor = System.Drawing.Color.Gray;
                            hypAction.Attributes.Add("onmouseout", "this.style.color='Gray'");
                            break;
                        case DataTypes.ParameterType.Attribute:
                            hypAction.ForeColor = System.Drawing.Color.Blue;
                            hypAction.Attributes.Add("onmouseout", "this.style.color='Blue'");
                            break;
                        case DataTypes.ParameterType.StaticValue:
                            hypAction.ForeColor = System.Drawing.Color.Green;
                            hypAction.Attributes.Add("onmouseout", "this.style.color='Green'");
                            break;
                        default:
                            hypAction.ForeColor = System.Drawing.Color.Black;
                            hypAction.Attributes.Add("onmouseout", "this.style.color='Black'");
                            break;
                    }

                    // This tooltip is replaced by the display text further down.
                    hypAction.ToolTip = condRuleCond.FirstTrueAction.Text;
                    hypAction.Height = Unit.Pixel(14);

                    if (condRuleCond.FirstTrueAction.Parameters.Count > 0)
                    {
                        for (int i = 0; i < condRuleCond.FirstTrueAction.Parameters.Count; i++)
                        {
                            actionParamText = actionParamText + condRuleCond.FirstTrueAction.Parameters[i].Text + ";";
                        }
                        // The parameters are joined as "p0;p1;...;". Quotes are replaced with %27
                        // and newlines with spaces before encoding, so the list fits on one line
                        // inside the ruleclick string argument.
                        actionParamText = actionParamText.Replace("'", "%27");
                        string severityName = string.Empty;
                        // The action parameters are read by position: index 0 is shown as written
                        // and index 1 is parsed as an int and shown as its ExceptionSeverity name.
                        // Any action that has parameters must have at least two, or the indexer
                        // throws. Index 1 must also be numeric text, or Convert.ToInt32 throws.
                        if ((condRuleCond.FirstTrueAction.Parameters[1].Text ?? "") != "")
                        {
                            // Enum.GetName returns null when no ExceptionSeverity member has the
                            // number, and concatenating null leaves the severity empty.
                            severityName = Enum.GetName(typeof(ExceptionSeverity), Convert.ToInt32(condRuleCond.FirstTrueAction.Parameters[1].Text));
                        }
                        // Worked case: for the parameters "Bad value" and "2", actionParamText is
                        // "Bad value;2;" and the display suffix is "(Bad value," followed by the
                        // severity name for 2 and ")".
                        actionParmList = "(" + condRuleCond.FirstTrueAction.Parameters[0].Text + "," + severityName + ")";
                        if (entryElement == "TRUEACTION")
                        {
                            actionParamText = actionParamText.Replace("\n", " ");
                            //Right click for Quick Access option
                            actionfocusevent.Append(string.Format("ruleclick('TRUEACTION',{0},{1},'{2}',{3},'{4}',0,'{5}',{6},evt); ", ParentId, RulePosition, condRuleCond.FirstTrueAction.Type, condRuleCond.FirstTrueAction.RuleId, HttpUtility.JavaScriptStringEncode(actionParamText), ElseDefault, IncrementalEntryposition));
                        }
                    }
                    else
                    {
                        // With no parameters, the text slot is empty but the running position is
                        // still sent.
                        if (entryElement == "TRUEACTION")
                        {
                            //Right click for Quick Access option
                            actionfocusevent.Append(string.Format("ruleclick('TRUEACTION',{0},{1},'{2}',{3},'',0,'{4}',{5},evt); ", ParentId, RulePosition, condRuleCond.FirstTrueAction.Type, condRuleCond.FirstTrueAction.RuleId, ElseDefault, IncrementalEntryposition));
                        }
                    }

                    actionfocusevent.Append("});return false;");
                    hypAction.ClientSideEvents.Init = string.Format("function(s,e){{{0}}}", actionfocusevent.ToString());

                    // An action whose id is 0 is treated as not chosen yet, even when it has
                    // parameters.
                    if (condRuleCond.FirstTrueAction.RuleId == 0)
                    {
                        hypAction.Text = "<< Select Action >>";
                    }
                    else
                    {
                        // The shown text is the action's own text plus the first parameter and
                        // severity in parentheses. The semicolon list goes only to the client
                        // menu.
                        hypAction.Text = condRuleCond.FirstTrueAction.Text + actionParmList;
                    }

                    // The tooltip repeats whatever text was chosen above, the prompt included.
                    hypAction.ToolTip = hypAction.Text;
                    tabCellParams.Controls.Add(hypAction);
                }
            }
            else
            {
                // Every call made in this template uses TRUEACTION, so this false-action branch is
                // reached only by callers outside this template.
                if (condRuleCond.FirstFalseAction == null)
                {
                    // The empty false-action link gets ID hypActionFalse. Its menu call uses the
                    // same zero and null arguments as the true-action prompt.
                    ASPxHyperLink hypAction = new ASPxHyperLink();
                    hypAction.ID = "hypActionFalse";

                    //Initialize the hyperlink action to show the context menu
                    StringBuilder actionfocusevent = new StringBuilder();
                    actionfocusevent.Append("$('#'+s.name).bind('contextmenu', function(evt) {");
                    actionfocusevent.Append(" if (evt.preventDefault) {evt.preventDefault();evt.stopPropagation();}");
                    if (entryElement == "FALSEACTION")
                    {
                        actionfocusevent.Append(string.Format("ruleclick('FALSEACTION',{0},{1},'{2}',{3},'',{4},'{5}',null,evt); ", ParentId, RulePosition, 0, 0, 0, ElseDefault));
                    }

                    actionfocusevent.Append("});return false;");
                    hypAction.ClientSideEvents.Init = string.Format("function(s,e){{{0}}}", actionfocusevent.ToString());

                    hypAction.Style.Add("cursor", "pointer");
                    hypAction.Font.Name = "Verdana;";
                    hypAction.Font.Underline = true;
                    hypAction.Text = "<< Select Action >>";
                    // This tooltip holds the text of a client call, not a description; the
                    // right-click handler above is what opens the menu.
                    hypAction.ToolTip = "function (s, e) { ruleclick(s.name,'FALSEACTION'," + ParentId + "," + RulePosition + ",'" + 0 + "'," + 0 + ",'',0,'" + ElseDefault + "');}";
                    // False-action links show hover by bold weight rather than colour, so they
                    // have no colour to restore when the pointer leaves.
                    hypAction.Attributes.Add("onmouseover", "this.style.fontWeight='Bold'");
                    hypAction.Attributes.Add("onmouseout", "this.style.fontWeight='Normal'");
                    hypAction.Height = Unit.Pixel(14);

                    tabCellParams.Controls.Add(hypAction);
                }
                else
                {
                    string actionParamText = "";
                    string actionParmList = "";

                    ASPxHyperLink hypAction = new ASPxHyperLink();
                    hypAction.ID = "hypAction";
                    hypAction.Style.Add("cursor", "pointer");
                    hypAction.Font.Name = "Verdana;";
                    hypAction.Font.Underline = true;
                    hypAction.Attributes.Add("onmouseover", "this.style.fontWeight='Bold'");
                    hypAction.Attributes.Add("onmouseout", "this.style.fontWeight='Normal'");

                    // Here StaticValue maps to black, where the true action shows it in green.
                    switch (condRuleCond.FirstFalseAction.Type)
                    {
                        case DataTypes.ParameterType.Rule:
                            hypAction.ForeColor = System.Drawing.Color.Orange;
                            break;
                        case DataTypes.ParameterType.Variable:
                            hypAction.ForeColor = System.Drawing.Color.Gray;
                            break;
                        case DataTypes.ParameterType.Attribute:
                            hypAction.ForeColor = System.Drawing.Color.Blue;
                            break;
                        case DataTypes.ParameterType.StaticValue:
                            hypAction.ForeColor = System.Drawing.Color.Black;
                            break;
                        default:
                            hypAction.ForeColor = System.Drawing.Color.Black;
                            break;
                    }

                    hypAction.ToolTip = condRuleCond.FirstFalseAction.Text;
                    hypAction.Height = Unit.Pixel(14);

                    StringBuilder actionfocusevent = new StringBuilder();
                    actionfocusevent.Append("$('#'+s.name).bind('contextmenu', function(evt) {");
                    actionfocusevent.Append(" if (evt.preventDefault) {evt.preventDefault();evt.stopPropagation();}");

                    if (condRuleCond.FirstFalseAction.Parameters.Count > 0)
                    {

                        for (int i = 0; i < condRuleCond.FirstFalseAction.Parameters.Count; i++)
                        {
                            actionParamText = actionParamText + condRuleCond.FirstFalseAction.Parameters[i].Text + ";";
                        }

                        actionParamText = actionParamText.Replace("'", "%27");
                        string severityName = string.Empty;
                        // Same positional rule as the true action: index 0 is shown as text and
                        // index 1 becomes an ExceptionSeverity name, so at least two parameters
                        // are required once any are present.
                        if ((condRuleCond.FirstFalseAction.Parameters[1].Text ?? "") != "")
                        {
                            severityName = Enum.GetName(typeof(ExceptionSeverity), Convert.ToInt32(condRuleCond.FirstFalseAction.Parameters[1].Text));
                        }
                        // The display suffix uses the raw first parameter. The ruleclick argument
                        // uses the escaped semicolon list instead.
                        actionParmList = "(" + condRuleCond.FirstFalseAction.Parameters[0].Text + "," + severityName + ")";

                        if (entryElement == "FALSEACTION")
                        {
                            actionParamText = actionParamText.Replace("\n", " ");
                            //Right click for Quick Access option
                            actionfocusevent.Append(string.Format("ruleclick('FALSEACTION',{0},{1},'{2}',{3},'{4}',0,'{5}',{6},evt); ", ParentId, RulePosition, condRuleCond.FirstFalseAction.Type, condRuleCond.FirstFalseAction.RuleId, HttpUtility.JavaScriptStringEncode(actionParamText), ElseDefault, IncrementalEntryposition));
                        }
                    }
                    else
                    {
                        if (entryElement == "FALSEACTION")
                        {
                            //Right click for Quick Access option
                            actionfocusevent.Append(string.Format("ruleclick('FALSEACTION',{0},{1},'{2}',{3},'',0,'{4}',{5},evt); ", ParentId, RulePosition, condRuleCond.FirstFalseAction.Type, condRuleCond.FirstFalseAction.RuleId, ElseDefault, IncrementalEntryposition));
                        }
                    }

                    actionfocusevent.Append("});return false;");

                    hypAction.ClientSideEvents.Init = string.Format("function(s,e){{{0}}}", actionfocusevent.ToString());

                    // A false action with id 0 shows the prompt even when it has parameters, as
                    // with the true action.
                    if (condRuleCond.FirstFalseAction.RuleId == 0)
                    {
                        hypAction.Text = "<< Select Action >>";
                    }
                    else
                    {
                        hypAction.Text = condRuleCond.FirstFalseAction.Text + actionParmList;
                    }

                    hypAction.ToolTip = hypAction.Text;
                    tabCellParams.Controls.Add(hypAction);
                }
            }
          
        }

    }

}
