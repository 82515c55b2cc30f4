/*
 * Renders one conditional rule as read-only text inside a DevExpress grid template. InstantiateIn
 * copies the rule's condition, operator, actions and return value from the bound data item into a
 * fresh RuleBuilder, then lays them out as small HTML tables in the container. ProcessRuleEntry
 * draws an expression as a coloured label and hands any nested parameters to
 * ProcessRuleChildEntries, which recurses and writes them inline, with commas and parentheses,
 * into the same table cell. ProcessActionEntry draws the action, but it reads it from the
 * condRuleCond field rather than from its own arguments, so InstantiateIn must fill that field
 * before calling it. ElseDefault rows get an Else/Return layout; all other rows get If, operator,
 * Then and Return sections.
 */
using System;
using System.Drawing;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxGridView.Export;
using DevExpress.Web.ASPxTreeList;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using LogicEngine = TALLENEX.GalveVo.Framework.LogicEngine;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// ITemplate implementation: InstantiateIn builds the read-only rule controls for the data item
    /// of the GridViewDataItemTemplateContainer it is given.
    /// </summary>
    public class RuleBuilderTemplateReadOnly : ITemplate
    {
        private ASPxGridView gridView;
        /// <summary>
        /// Replaced by a new RuleBuilder on every InstantiateIn call and filled from that row's
        /// data item; ProcessActionEntry reads FirstTrueAction and FirstFalseAction from here, so
        /// it only sees meaningful values after InstantiateIn has set them.
        /// </summary>
        private RuleBuilder condRuleCond;
        /// <summary>
        /// These public fields are overwritten on each InstantiateIn call, so after rendering they
        /// hold the values of the most recently instantiated row.
        /// </summary>
        public bool ElseDefault;
        public int ParentId;
        public int RuleId;
        /// <summary>
        /// Running counter shared through the field: ProcessRuleChildEntries resets it to its
        /// entryposition argument and adds one per child, and ProcessActionEntry adds one per call.
        /// Because it is a field and not a local, a recursive call leaves its own count in place,
        /// and the caller's loop continues counting from there.
        /// </summary>
        private int IncrementalEntryposition;
        /// <summary>
        /// Keeps the grid the template was created for.
        /// </summary>
        public RuleBuilderTemplateReadOnly(ASPxGridView gridView) { this.gridView = gridView; }
        public void InstantiateIn(Control container)
        {
            condRuleCond = new RuleBuilder();
            // ElseDefault, ParentId and RuleId are unboxed directly, so the data item must supply
            // non-null values of exactly bool and int or the cast throws.
            ElseDefault = (bool) DataBinder.Eval(((GridViewDataItemTemplateContainer) container).DataItem, "ElseDefault");
            ParentId = (int) DataBinder.Eval(((GridViewDataItemTemplateContainer) container).DataItem, "ParentId");
            RuleId = (int) DataBinder.Eval(((GridViewDataItemTemplateContainer) container).DataItem, "RuleId");
            // Each rule part is copied from a property of the same name on the data item, which
            // binds the item's shape to these property names.
            condRuleCond.FirstTrueAction = (LogicEngine.ConditionRuleAction) DataBinder.Eval(((GridViewDataItemTemplateContainer) container).DataItem, "FirstTrueAction");
            condRuleCond.FirstFalseAction = (LogicEngine.ConditionRuleAction) DataBinder.Eval(((GridViewDataItemTemplateContainer) container).DataItem, "FirstFalseAction");
            // On non-Else rows ConditionRule must be non-null, because ProcessRuleEntry reads its
            // Type and Text, and the width logic below calls ToString on it.
            condRuleCond.ConditionRule = (LogicEngine.RuleEntry) DataBinder.Eval(((GridViewDataItemTemplateContainer) container).DataItem, "ConditionRule");
            condRuleCond.TrueReturnRule = (LogicEngine.RuleEntry) DataBinder.Eval(((GridViewDataItemTemplateContainer) container).DataItem, "TrueReturnRule");
            condRuleCond.FalseReturnRule = (LogicEngine.RuleEntry) DataBinder.Eval(((GridViewDataItemTemplateContainer) container).DataItem, "FalseReturnRule");
            condRuleCond.Operator = (LogicEngine.ConditionOperator) DataBinder.Eval(((GridViewDataItemTemplateContainer) container).DataItem, "Operator");

            // Starts the builder with an empty scope list; nothing later in this template adds
            // scopes back.
            condRuleCond.Scopes.Clear();
            // A single-space literal that becomes the only content of the scope table in the
            // non-Else layout.
            Literal lblResourcePath=new Literal();
            lblResourcePath.ID="lblSpace";
            lblResourcePath.Text = " ";
            // An empty style is applied to each table; the visible spacing and border come from
            // the CellSpacing and inline style entries set after it.
            TableItemStyle currencyCellStyle = new TableItemStyle();
            // firstIfTable holds the If/condition row, thenTable the action row, extraTrueTable
            // the Return row and scopeTable the spacer row; each is added to the container as a
            // separate block.
            Table firstIfTable = new Table();
            firstIfTable.ApplyStyle(currencyCellStyle);
            firstIfTable.CellSpacing= 2;
            firstIfTable.Style.Add("Align", "left");
            firstIfTable.Style.Add("Valign", "top");
            firstIfTable.Style.Add("Border", "2");
            
            TableRow firstIfTableRow = new TableRow();
           
            
            // The name cells carry the bold captions ("If:", "Then:", "Return:", "Else:"), and the
            // matching value cells receive the controls that ProcessRuleEntry and
            // ProcessActionEntry create.
            TableCell entryIfNameCell = new TableCell();
            TableCell entryThenNameCell = new TableCell();
            TableCell entryCell = new TableCell();            
            TableCell operatorCell = new TableCell();
            TableCell scopeCell = new TableCell();
            TableCell firstActionCell = new TableCell();
            TableCell firstActionNameCell = new TableCell();
            TableCell firstThenNameCell = new TableCell();
            
            Table ifRuleTable = new Table();
            ifRuleTable.ApplyStyle(currencyCellStyle);
            ifRuleTable.CellSpacing = 2;
            ifRuleTable.Style.Add("Align", "left");
            ifRuleTable.Style.Add("Valign", "top");
            ifRuleTable.Style.Add("Border", "2");
            
            Table thenTable = new Table();
            thenTable.ApplyStyle(currencyCellStyle);
            thenTable.CellSpacing = 2;
            thenTable.Style.Add("Align", "left");
            thenTable.Style.Add("Valign", "top");
            thenTable.Style.Add("Border", "2");
            
            Table scopeTable = new Table();
            scopeTable.ApplyStyle(currencyCellStyle);
            scopeTable.CellSpacing = 2;
            scopeTable.Style.Add("Align", "left");
            scopeTable.Style.Add("Valign", "top");
            scopeTable.Style.Add("Border", "2");
            
            Table extraTrueTable = new Table();
            extraTrueTable.ApplyStyle(currencyCellStyle);
            extraTrueTable.CellSpacing = 2;
            extraTrueTable.Style.Add("Align", "left");
            extraTrueTable.Style.Add("Valign", "top");
            extraTrueTable.Style.Add("Border", "2");
            
            TableRow actionRow = new TableRow();
            
            TableCell actionCell = new TableCell();
            TableCell actionNameCell = new TableCell();
            
            TableRow secondThenRow = new TableRow();
            
            TableCell secondThenCell = new TableCell();
            TableCell secondThenNameCell = new TableCell();
            
            TableRow scopeCellRow = new TableRow();
            
            TableCell scopeNameCell = new TableCell();
            
            // A normal rule renders condition, operator, action and return value and then returns
            // early; an Else-default rule takes the other branch and has no condition or operator.
            if (!ElseDefault)
            {
                Literal lblScope = new Literal();
                lblScope.ID = "lblScope";
                lblScope.Text = "Applies To: ";
                scopeCell.Controls.Add(lblScope);
                ASPxLabel hypScope = new ASPxLabel();
                hypScope.Style.Add("cursor", "pointer");
                hypScope.ID = "hypScope";
                hypScope.Text = "<.. All Records..>";
                hypScope.Font.Name = "Verdana;";
                hypScope.Font.Underline = false;
                hypScope.ForeColor = Color.Orange;                
                hypScope.Height = Unit.Pixel(14);              
                scopeCell.Controls.Add(hypScope);
                
                scopeCell.HorizontalAlign = HorizontalAlign.Right;
                
                // The fixed 70px caption width on both the label and its cell keeps the If, Then
                // and Return captions lined up across the stacked tables.
                ASPxLabel lblIf = new ASPxLabel();
                lblIf.ID = "lblIf";
                lblIf.Text = "If:";
                lblIf.Font.Bold = true;
                lblIf.Width = Unit.Pixel(70);
                entryIfNameCell.Controls.Add(lblIf);
                entryIfNameCell.Font.Bold = true;
                entryIfNameCell.Width = Unit.Pixel(70);
                
                // The condition expression and its nested parameters are written into entryCell;
                // "IF" selects the "<< Select Condition >>" placeholder when the entry is empty.
                ProcessRuleEntry(condRuleCond.ConditionRule, "IF", ParentId, RuleId, ElseDefault, entryCell);
                entryCell.HorizontalAlign = HorizontalAlign.Left;
                // The condition cell grows with the length of the rule's ToString text: for
                // example, 20 characters gives 50%, 45 gives 70%, 90 gives 75% and 110 gives 80%.
                // A length of 0, or of 121 or more, falls to the final else and gets 100%.
                int Strlen = Convert.ToInt32(condRuleCond.ConditionRule.ToString().Length);
                if (Strlen > 0 && Strlen < 31)
                {
                    entryCell.Width = Unit.Percentage(50);
                }
                else if (Strlen > 30 && Strlen < 81)
                {
                    entryCell.Width = Unit.Percentage(70);
                }
                else if (Strlen > 80 && Strlen < 101)
                {
                    entryCell.Width = Unit.Percentage(75);
                }
                else if (Strlen > 100 && Strlen < 121)
                {
                    entryCell.Width = Unit.Percentage(80);
                }
                else
                {
                    entryCell.Width = Unit.Percentage(100);
                }
                // The operator is shown in a read-only, borderless combo box, so the current
                // operator is visible but cannot be changed from this template.
                ASPxComboBox cboIs = new ASPxComboBox();
                cboIs.ID = "cboIs";
                cboIs.Font.Name = "Verdana;";
                cboIs.Height = Unit.Pixel(10);
                cboIs.Width = Unit.Pixel(90);
                cboIs.Font.Bold = true;
                cboIs.Border.BorderStyle = BorderStyle.None;
                cboIs.ReadOnly = true;
                // The client handler string embeds the row's ids; with ParentId 3 and RuleId 7 it
                // calls ChangeRuleOperator(3,7, value) with the selected item's value.
                cboIs.ClientSideEvents.SelectedIndexChanged = "function (s, e) { ChangeRuleOperator(" + ParentId + "," + RuleId + ", s.GetSelectedItem().value);}";
                // The items come from the GetConditionOperators method of the type named in the
                // string. Each item's Key becomes the combo value and its Value the visible text.
                ObjectDataSource ds = new ObjectDataSource("TALLENEX.GalveVo.UI.Rules", "GetConditionOperators");
                cboIs.DataSource = ds;
                cboIs.TextField = "Value";
                cboIs.ValueField = "Key";
                // DataBind must run before the selection lookup below, because the combo has no
                // items until it is bound.
                cboIs.DataBind();
                operatorCell.Controls.Add(cboIs);

                // Items are matched on the operator's integer value as a string; for an operator
                // whose underlying value is 2 the item with value "2" is selected. When no item
                // matches, the first item is selected instead.
                if (cboIs.Items.FindByValue(((int)condRuleCond.Operator).ToString()) != null)
                {
                    cboIs.SelectedIndex = cboIs.Items.FindByValue(((int)condRuleCond.Operator).ToString()).Index;
                }
                else
                {
                    cboIs.SelectedIndex = 0;
                }
                operatorCell.HorizontalAlign = HorizontalAlign.Right;
                operatorCell.Width = Unit.Pixel(90);
                firstIfTableRow.Cells.Add(entryIfNameCell);
                firstIfTableRow.Cells.Add(entryCell);
                firstIfTableRow.Cells.Add(operatorCell);
                firstIfTable.Rows.Add(firstIfTableRow);
                
                ASPxLabel lblAction = new ASPxLabel();
                lblAction.ID = "lblAction";
                lblAction.Text = "Then:";
                lblAction.Width = Unit.Pixel(70);
                firstActionNameCell.Font.Bold = true;
                firstActionNameCell.Controls.Add(lblAction);
                
                // "TRUEACTION" makes ProcessActionEntry render condRuleCond.FirstTrueAction, which
                // was set from the data item above.
                ProcessActionEntry(condRuleCond.FirstTrueAction, "TRUEACTION", ParentId, RuleId, ElseDefault, firstActionCell);
                firstActionNameCell.Width = Unit.Pixel(70);
                firstActionNameCell.HorizontalAlign = HorizontalAlign.Left;
                firstActionCell.HorizontalAlign = HorizontalAlign.Left;
                firstActionCell.Width = Unit.Percentage(100);
                
                actionRow.Cells.Add(firstActionNameCell);
                actionRow.Cells.Add(firstActionCell);
                
                thenTable.Rows.Add(actionRow);
                
                ASPxLabel lblThen = new ASPxLabel();
                lblThen.ID = "lblThen";
                lblThen.Text = "Return:";
                lblThen.Width = Unit.Pixel(70);
                lblThen.Font.Bold = true;
                secondThenNameCell.Font.Bold = true;
                secondThenNameCell.Controls.Add(lblThen);
                
                // The true-branch return value goes into secondThenCell; "TRUETHEN" makes an empty
                // Parameter-type entry show "<< Select Value >>" instead of "<< Select Condition
                // >>".
                ProcessRuleEntry(condRuleCond.TrueReturnRule, "TRUETHEN", ParentId, RuleId, ElseDefault, secondThenCell);
                
                secondThenNameCell.HorizontalAlign = HorizontalAlign.Left;
                secondThenNameCell.Width = Unit.Pixel(70);
                secondThenCell.Width = Unit.Percentage(100);
                secondThenCell.HorizontalAlign = HorizontalAlign.Left;
                
                secondThenRow.Cells.Add(secondThenNameCell);
                secondThenRow.Cells.Add(secondThenCell);
                extraTrueTable.Rows.Add(secondThenRow);
                
                scopeNameCell.Controls.Add(lblResourcePath);
                scopeCellRow.Cells.Add(scopeNameCell);
                scopeTable.Rows.Add(scopeCellRow);
                
                // Container order decides the on-screen order: condition, then action, then return
                // value, then the spacer table.
                container.Controls.Add(firstIfTable);
                container.Controls.Add(thenTable);
                container.Controls.Add(extraTrueTable);
                container.Controls.Add(scopeTable);

                // Returning here keeps the Else-default layout below from also being added for
                // this row.
                return;
            }
            else
            {
                // The Else layout leaves the caption cell of the first row holding only an empty
                // literal, so no condition is shown.
                Literal lblResourcePath1 = new Literal();
                lblResourcePath1.Text = "";
                entryIfNameCell.Controls.Add(lblResourcePath1);

                ASPxLabel lblAction = new ASPxLabel();
                lblAction.ID = "lblAction";
                lblAction.Text = "Else:";
                lblAction.Font.Bold = true;
                firstActionNameCell.Font.Bold = true;
                firstActionNameCell.Controls.Add(lblAction);
                // The Else row shows the same FirstTrueAction under an "Else:" caption, followed
                // by the TrueReturnRule under "Return:".
                ProcessActionEntry(condRuleCond.FirstTrueAction, "TRUEACTION", ParentId, RuleId, ElseDefault, firstActionCell);
                ASPxLabel lblThen = new ASPxLabel();
                lblThen.ID = "lblThen";
                lblThen.Text = "Return:";
                lblThen.Font.Bold = true;
                firstThenNameCell.Font.Bold = true;
                firstThenNameCell.Controls.Add(lblThen);
                ProcessRuleEntry(condRuleCond.TrueReturnRule, "TRUETHEN", ParentId, RuleId, ElseDefault, secondThenCell);
                // Column spans of 4, 3 and 2 let the value cells stretch across the width that the
                // wider If layout would use, since these rows have fewer cells.
                entryCell.ColumnSpan = 4;
                entryIfNameCell.Width = Unit.Pixel(90);
                firstIfTableRow.Cells.Add(entryIfNameCell);
                firstIfTableRow.Cells.Add(entryCell);
                
                firstActionNameCell.Width = Unit.Pixel(70);
                firstActionNameCell.HorizontalAlign = HorizontalAlign.Left;
                firstActionCell.HorizontalAlign = HorizontalAlign.Left;
                firstActionCell.ColumnSpan = 3;
                
                actionRow.Cells.Add(firstActionNameCell);
                actionRow.Cells.Add(firstActionCell);

                firstThenNameCell.Width = Unit.Pixel(70);
                firstThenNameCell.HorizontalAlign = HorizontalAlign.Left;
                secondThenCell.HorizontalAlign = HorizontalAlign.Left;
                secondThenCell.ColumnSpan = 2;

                secondThenRow.Cells.Add(firstThenNameCell);
                secondThenRow.Cells.Add(secondThenCell);

                firstIfTable.Rows.Add(firstIfTableRow);
                thenTable.Rows.Add(actionRow);
                extraTrueTable.Rows.Add(secondThenRow);

                // The three tables are added in the same order as in the non-Else layout, with no
                // scope table.
                container.Controls.Add(firstIfTable);
                container.Controls.Add(thenTable);
                container.Controls.Add(extraTrueTable);
                container.Controls.Add(firstIfTable);
                container.Controls.Add(thenTable);
                container.Controls.Add(extraTrueTable);
            }
        }

        /// <summary>
        /// Writes one rule expression into tabCellParams: a label whose colour follows the entry
        /// type and whose text is a placeholder, a shortened dotted path or the entry text,
        /// followed by any nested parameters drawn by ProcessRuleChildEntries. Entry must be
        /// non-null, with non-null Text and Parameters.
        /// </summary>
        protected void ProcessRuleEntry(LogicEngine.RuleEntry Entry, string entryElement, int ParentId, int RuleId, bool ElseDefault, TableCell tabCellParams)
        {
            ASPxLabel ParameterLink = new ASPxLabel();            
            ParameterLink.Style.Add("cursor", "pointer");
            ParameterLink.Font.Name = "Verdana;";
            ParameterLink.Font.Underline = true;
            ParameterLink.Attributes.Add("onmouseover", "this.style.color='Red'");
            // The colour marks the entry kind: orange Parameter, gray Attribute, blue LookupValue,
            // green Keyword, and black Static or anything else. The onmouseout colour restores the
            // same colour after the red hover.
            switch (Entry.Type)
            {
                case ParameterType.Parameter:
                    ParameterLink.ForeColor = Color.Orange;
                    ParameterLink.Attributes.Add("onmouseout", "this.style.color='Orange'");
                    break;                
                case ParameterType.Attribute:
                    ParameterLink.ForeColor = Color.Gray;
                    ParameterLink.Attributes.Add("onmouseout", "this.style.color='Gray'");
                    break;
                case ParameterType.LookupValue:
                    ParameterLink.ForeColor = Color.Blue;
                    ParameterLink.Attributes.Add("onmouseout", "this.style.color='Blue'");
                    break;
                case ParameterType.Static:
                    ParameterLink.ForeColor = Color.Black;
                    ParameterLink.Attributes.Add("onmouseout", "this.style.color='Black'");
                    break;
                case ParameterType.Keyword:
                    ParameterLink.ForeColor = Color.Green;
                    ParameterLink.Attributes.Add("onmouseout", "this.style.color='Green'");
                    break;
                default:
                    ParameterLink.ForeColor = Color.Black;
                    ParameterLink.Attributes.Add("onmouseout", "this.style.color='Black'");
                    break;
            }
            // The tooltip always carries the full text, even when the visible label is shortened
            // or replaced by a placeholder.
            ParameterLink.ToolTip = Entry.Text;
           
            ParameterLink.Height = Unit.Pixel(14);
            ParameterLink.Font.Underline = true;
            // Splitting on '.' leaves a single element equal to the whole text when there is no
            // dot, which the check below uses to detect dotted paths.
            string[] strLkpvalue = Entry.Text.Split('.');
            // A Parameter-type entry with empty text or RuleId 0 is treated as not chosen yet. The
            // return-value elements show "<< Select Value >>"; any other element, such as "IF",
            // shows "<< Select Condition >>".
            if ((Entry.Text =="" ||Entry.RuleId == 0) && Entry.Type == ParameterType.Parameter)
            {
                if (entryElement == "TRUETHEN")
                {
                    ParameterLink.Text = "<< Select Value >>";
                }
                else if (entryElement == "FALSETHEN")
                {
                    ParameterLink.Text = "<< Select Value >>";
                }
                else
                {
                    ParameterLink.Text = "<< Select Condition >>";
                }
            }
            else
            {
                // This branch handles text that contains at least one dot.
                if (strLkpvalue[0] != Entry.Text)
                {
                    // A dotted Attribute or LookupValue path with four or more segments is
                    // shortened to two of them: "ldm.b.c.d" shows "b.d", and "a.b.c.d" shows
                    // "c.d". Other dotted text is shown whole and is not truncated.
                    if ((Entry.Type == ParameterType.Attribute || Entry.Type == ParameterType.LookupValue) && strLkpvalue.Length > 3)
                    {
                        if (strLkpvalue[0] == "ldm")
                        {
                            ParameterLink.Text = strLkpvalue[1] + "." + strLkpvalue[3];
                        }
                        else
                        {
                            ParameterLink.Text = strLkpvalue[2] + "." + strLkpvalue[3];
                        }
                    }
                    else
                    {
                        ParameterLink.Text = Entry.Text;
                    }
                }
                else
                {
                    // Without a dot, empty text (reachable here for non-Parameter types) shows
                    // "<..null..>", and the literal two-quote text "''" shows as an empty label.
                    if (Entry.Text.Length < 1)
                    {
                        ParameterLink.Text = "<..null..>";
                    }
                    else if (Entry.Text=="''")
                    {
                        ParameterLink.Text = "";
                    }
                    else
                    {
                        // Long undotted text is cut to 40 characters plus "...": a 50-character
                        // value shows as 43 characters, while the tooltip keeps all 50.
                        if (Entry.Text.Length > 40)
                        {
                            ParameterLink.Text = Entry.Text.Substring(0, 40) + "...";
                        }
                        else
                        {
                            ParameterLink.Text = Entry.Text;
                        }
                    }
                }
            }
            tabCellParams.Controls.Add(ParameterLink);
            
            // Nested parameters are written into the same cell right after this label, starting
            // the position counter at 0.
            if (Entry.Parameters.Count > 0)
            {
                ProcessRuleChildEntries(Entry, entryElement, ParentId, RuleId, ElseDefault, tabCellParams, 0);
            }
        }
        
        
        /// <summary>
        /// Writes entry's child parameters inline after the parent's label, recursing into each
        /// child that has children of its own. All output goes into the single tabCellParams cell,
        /// so a nested tree reads as one flat expression such as "Sum( x , y ) ".
        /// </summary>
        protected void ProcessRuleChildEntries(LogicEngine.RuleEntry entry,string entryElement, int ParentId, int RuleId, bool ElseDefault, TableCell tabCellParams,int entryposition)
        {
            // These copies are passed unchanged into the recursive calls, so every level receives
            // the same element name, ids and cell.
            string strEntryElement = entryElement;
            int iParentId=ParentId;
            int iRuleId=RuleId;
            bool bElseDefault=ElseDefault;
            TableCell tabCellParentsChildParams = tabCellParams;
            IncrementalEntryposition = entryposition;
            // Parentheses are drawn only around the children of a Parameter-type entry; children
            // of other types are listed without brackets.
            if (entry.Type == ParameterType.Parameter)
            {
                Literal lblResourcePath = new Literal();
            
                lblResourcePath.Text = "(";
                tabCellParams.Controls.Add(lblResourcePath);
            }
            for (int i = 0; i < entry.Parameters.Count; i++)
            {
                IncrementalEntryposition = IncrementalEntryposition + 1;
                LogicEngine.RuleEntry parameter;
                parameter = entry.Parameters[i];
                
                // A comma goes before every child except the first, so three children render as
                // A,B,C.
                if (i > 0)
                {
                    Literal lblComma = new Literal();
                    lblComma.Text = ",";
                    tabCellParams.Controls.Add(lblComma);
                }
                ASPxLabel ParameterLink = new ASPxLabel();
                ParameterLink.Style.Add("cursor", "pointer");
                string[] strAttdtd = parameter.Text.Split('.');
                // Because && binds tighter than ||, this reads: (RuleId is 0 and the type is none
                // of Static, Keyword, Attribute or LookupValue) or the text is already
                // "<..Parameter..>". Either case shows the "<..Parameter..>" placeholder.
                if (parameter.RuleId == 0 && ((parameter.Type != ParameterType.Static) && (parameter.Type != ParameterType.Keyword) && (parameter.Type != ParameterType.Attribute) && (parameter.Type != ParameterType.LookupValue)) || parameter.Text == "<..Parameter..>")
                {

                    ParameterLink.Text = "<..Parameter..>";
                    
                }
                else
                {
                    // Attribute and LookupValue paths with four or more dot segments are shortened
                    // exactly as in ProcessRuleEntry. Unlike there, shorter dotted paths fall
                    // through to the null and 40-character truncation rules.
                    if (parameter.Type == ParameterType.Attribute || parameter.Type == ParameterType.LookupValue)
                    {
                        if (strAttdtd[0] != parameter.Text && strAttdtd.Length > 3)
                        {
                            if (strAttdtd[0] == "ldm")
                            {
                                ParameterLink.Text = strAttdtd[1] + "." + strAttdtd[3];
                            }
                            else
                            {
                                ParameterLink.Text = strAttdtd[2] + "." + strAttdtd[3];
                            }
                        }
                        else
                        {
                            if (parameter.Text.Length < 1)
                            {
                                ParameterLink.Text = "<..null..>";
                            }
                            else
                            {
                                if (parameter.Text.Length > 40)
                                {
                                    ParameterLink.Text = parameter.Text.Substring(0, 40) + "...";
                                }
                                else
                                {
                                    ParameterLink.Text = parameter.Text;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other types show "<..null..>" for empty text, otherwise the text cut to
                        // 40 characters plus "..." when it is longer.
                        if (parameter.Text.Length < 1)
                        {
                            ParameterLink.Text = "<..null..>";
                        }
                        else
                        {
                            if (parameter.Text.Length > 40)
                            {
                                ParameterLink.Text = parameter.Text.Substring(0, 40) + "...";
                            }
                            else
                            {
                                ParameterLink.Text = parameter.Text;
                            }
                        }
                    }
                }
                
                
                ParameterLink.Font.Name = "Verdana;";
                ParameterLink.Font.Underline = true;
                ParameterLink.Attributes.Add("onmouseover", "this.style.color='Red'");

                // Same colour mapping as in ProcessRuleEntry, so a child's colour shows its type
                // in the same way as a top-level entry's.
                switch (parameter.Type)
                {
                    case ParameterType.Parameter:
                        ParameterLink.ForeColor = Color.Orange;
                        ParameterLink.Attributes.Add("onmouseout", "this.style.color='Orange'");
                        break;
                    
                    case ParameterType.Attribute:
                        ParameterLink.ForeColor = Color.Gray;
                        ParameterLink.Attributes.Add("onmouseout", "this.style.color='Gray'");
                        break;
                    case ParameterType.LookupValue:
                        ParameterLink.ForeColor = Color.Blue;
                        ParameterLink.Attributes.Add("onmouseout", "this.style.color='Blue'");
                        break;
                    case ParameterType.Static:
                        ParameterLink.ForeColor = Color.Black;
                        ParameterLink.Attributes.Add("onmouseout", "this.style.color='Black'");
                        break;
                    case ParameterType.Keyword:
                        ParameterLink.ForeColor = Color.Green;
                        ParameterLink.Attributes.Add("onmouseout", "this.style.color='Green'");
                        break;
                    default:
                        ParameterLink.ForeColor = Color.Black;
                        ParameterLink.Attributes.Add("onmouseout", "this.style.color='Black'");
                        break;
                }
                // The tooltip shows the full parameter text, whatever the label shows.
                ParameterLink.ToolTip = parameter.Text.ToString();
                
                ParameterLink.Height = Unit.Pixel(14);
                tabCellParams.Controls.Add(ParameterLink);
                
                Literal lblcomma1 = new Literal();
                lblcomma1.Text = ",";
                // This extra comma depends on the child's own child count: with i = 1 and a child
                // holding 3 parameters, 1 < 2 holds and a comma is written after the label.
                if (i > 0 && i < (parameter.Parameters.Count -1))
                    {
                        tabCellParams.Controls.Add(lblcomma1);
                    }
                // The recursive call receives the current counter value and writes into the same
                // cell, so the child's own list appears immediately after its label.
                if (parameter.Parameters.Count > 0)
                {
                    ProcessRuleChildEntries(parameter, strEntryElement, iParentId, iRuleId, bElseDefault, tabCellParentsChildParams, IncrementalEntryposition);
                    
                    
                }
                
            }
            // Closes the bracket opened above for Parameter-type entries, with a trailing space
            // before whatever follows in the cell.
            if (entry.Type == ParameterType.Parameter)
            {
                Literal lblResourcePath = new Literal();
                
                lblResourcePath.Text = ") ";
                tabCellParams.Controls.Add(lblResourcePath);
            }
        }
        
        /// <summary>
        /// Draws the action label for the true branch or the false branch, depending on
        /// entryElement. It reads the action from condRuleCond rather than from its own arguments,
        /// so condRuleCond must already be filled. A missing action gets a "&lt;&lt; Select Action
        /// &gt;&gt;" placeholder.
        /// </summary>
        protected void ProcessActionEntry(LogicEngine.RuleEntry Entry, string entryElement, int ParentId, int RuleId, bool ElseDefault, TableCell tabCellParams)
        {
            IncrementalEntryposition = IncrementalEntryposition + 1;

            // Only the exact string "TRUEACTION" selects the true action; any other value renders
            // FirstFalseAction.
            if (entryElement == "TRUEACTION")
            {
                // With no action object at all, a black placeholder with a fixed tooltip is shown.
                if (condRuleCond.FirstTrueAction == null)
                {
                    ASPxLabel hypActionTrue = new ASPxLabel();
                    hypActionTrue.ID = "hypActionTrue";
                    hypActionTrue.Style.Add("cursor", "pointer");
                    hypActionTrue.Font.Name = "Verdana;";
                    hypActionTrue.Font.Underline = true;               
                    hypActionTrue.Text = "<< Select Action >>";
                    hypActionTrue.ToolTip = "Action to be performed for condition";
                    hypActionTrue.Height = Unit.Pixel(14);
                    hypActionTrue.Attributes.Add("onmouseover", "this.style.color='Red'");
                    hypActionTrue.Attributes.Add("onmouseout", "this.style.color='Black'");
                    tabCellParams.Controls.Add(hypActionTrue);
                }
                else
                {
                    string strParams = "";
                    string strParamsText = "";
                    ASPxLabel hypAction = new ASPxLabel();
                    hypAction.ID = "hypAction";
                    hypAction.Style.Add("cursor", "pointer");
                    hypAction.Font.Name = "Verdana;";
                    hypAction.Font.Underline = true;
                    hypAction.Attributes.Add("onmouseover", "this.style.color='Red'");
                    // The action colour mapping differs from the rule entries: Action is gray and
                    // Attribute is blue, and hovering turns the label red.
                    switch (condRuleCond.FirstTrueAction.Type)
                    {
                        case ParameterType.Parameter:
                            hypAction.ForeColor = Color.Orange;
                            hypAction.Attributes.Add("onmouseout", "this.style.color='Orange'");
                            break;
                        case ParameterType.Action:
                            hypAction.ForeColor = Color.Gray;
                            hypAction.Attributes.Add("onmouseout", "this.style.color='Gray'");
                            break;
                        case ParameterType.Attribute:
                            hypAction.ForeColor = Color.Blue;
                            hypAction.Attributes.Add("onmouseout", "this.style.color='Blue'");
                            break;
                        case ParameterType.Keyword:
                            hypAction.ForeColor = Color.Green;
                            hypAction.Attributes.Add("onmouseout", "this.style.color='Green'");
                            break;
                        default:
                            hypAction.ForeColor = Color.Black;
                            hypAction.Attributes.Add("onmouseout", "this.style.color='Black'");
                            break;
                    }
                    hypAction.ToolTip = condRuleCond.FirstTrueAction.Text;
                    hypAction.Height = Unit.Pixel(14);
                    // When the action has parameters, the suffix is built from the first two: "("
                    // + first text + "," + severity name + ")". For a first parameter of "msg" and
                    // a second of "2", it becomes "(msg," + the ExceptionSeverity name for 2 +
                    // ")". strParams collects every parameter's text followed by ";".
                    if (condRuleCond.FirstTrueAction.Parameters.Count > 0)
                    {
                        for (int i = 0; i < condRuleCond.FirstTrueAction.Parameters.Count; i++)
                        {
                            strParams = strParams + condRuleCond.FirstTrueAction.Parameters[i].Text + ";";
                        }
                        string strSeverity = string.Empty;
                        // Once the action has any parameters, indexes 0 and 1 are both read, so
                        // such actions are expected to carry at least two. A non-empty second text
                        // must be an integer string for Convert.ToInt32 to succeed.
                        if ((condRuleCond.FirstTrueAction.Parameters[1].Text ?? "") != "")
                        {
                            // Enum.GetName returns null for a number that is no member of
                            // ExceptionSeverity, and concatenating null adds nothing, so the
                            // suffix then ends in ",)".
                            strSeverity = Enum.GetName(typeof(TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager.ExceptionSeverity), Convert.ToInt32(condRuleCond.FirstTrueAction.Parameters[1].Text));
                        }
                        strParamsText = "(" + condRuleCond.FirstTrueAction.Parameters[0].Text + "," + strSeverity + ")";
                    }
                    // An action with RuleId 0 counts as unselected and shows the placeholder even
                    // when it has parameters.
                    if (condRuleCond.FirstTrueAction.RuleId == 0)
                    {
                        hypAction.Text = "<< Select Action >>";
                    }
                    else
                    {
                        hypAction.Text = condRuleCond.FirstTrueAction.Text + strParamsText;
                    }
                    // The tooltip set earlier is replaced, so hovering shows the same text as the
                    // label.
                    hypAction.ToolTip = hypAction.Text;
                    tabCellParams.Controls.Add(hypAction);
                }
            }
            else
            {
                // The false branch has the same structure, but hovering changes the font weight
                // instead of the colour.
                if (condRuleCond.FirstFalseAction == null)
                {
                    ASPxLabel hypActionFalse = new ASPxLabel();
                    hypActionFalse.ID = "hypActionFalse";
                    hypActionFalse.Style.Add("cursor", "pointer");
                    hypActionFalse.Font.Name = "Verdana;";
                    hypActionFalse.Font.Underline = true;
                    hypActionFalse.Text = "<< Select Action >>";
                    // The tooltip holds a client-script string built from the ids. With ParentId
                    // 3, RuleId 7 and ElseDefault false it ends in
                    // ruleclick(s.name,'FALSEACTION',3,7,'0',0,'',0,'False');}, since bool renders
                    // as "False".
                    hypActionFalse.ToolTip = "function (s, e) { ruleclick(s.name,'FALSEACTION'," + ParentId + "," + RuleId + ",'" + 0 + "'," + 0 + ",''," + 0 + ",'" + ElseDefault + "');}";
                    hypActionFalse.Attributes.Add("onmouseover", "this.style.fontWeight='Bold'");
                    hypActionFalse.Attributes.Add("onmouseout", "this.style.fontWeight='Normal'");
                    hypActionFalse.Height = Unit.Pixel(14);
                    tabCellParams.Controls.Add(hypActionFalse);
                }
                else
                {
                    string strParams = "";
                    string strParamsText = "";
                    ASPxLabel hypAction = new ASPxLabel();
                    hypAction.ID = "hypAction";
                    hypAction.Style.Add("cursor", "pointer");
                    hypAction.Font.Name = "Verdana;";
                    hypAction.Font.Underline = true;
                    hypAction.Attributes.Add("onmouseover", "this.style.fontWeight='Bold'");
                    hypAction.Attributes.Add("onmouseout", "this.style.fontWeight='Normal'");
                    // No onmouseout colour is set here, because the hover handlers only toggle
                    // bold and normal weight.
                    switch (condRuleCond.FirstFalseAction.Type)
                    {
                        case ParameterType.Parameter:
                            hypAction.ForeColor = Color.Orange;
                            break;
                        case ParameterType.Action:
                            hypAction.ForeColor = Color.Gray;
                            break;
                        case ParameterType.Attribute:
                            hypAction.ForeColor = Color.Blue;
                            break;
                        case ParameterType.Keyword:
                            hypAction.ForeColor = Color.Black;
                            break;
                        default:
                            hypAction.ForeColor = Color.Black;
                            break;
                    }
                    hypAction.ToolTip = condRuleCond.FirstFalseAction.Text;
                    hypAction.Height = Unit.Pixel(14);
                    // The parameter suffix, severity lookup and RuleId placeholder follow the same
                    // rules as the true-action branch above.
                    if (condRuleCond.FirstFalseAction.Parameters.Count > 0)
                    {
                        for (int i = 0; i < condRuleCond.FirstFalseAction.Parameters.Count; i++)
                        {
                            strParams = strParams + condRuleCond.FirstFalseAction.Parameters[i].Text + ";";
                        }
                        string strSeverity = string.Empty;
                        if ((condRuleCond.FirstFalseAction.Parameters[1].Text ?? "") != "")
                        {
                            strSeverity = Enum.GetName(typeof(TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager.ExceptionSeverity), Convert.ToInt32(condRuleCond.FirstFalseAction.Parameters[1].Text));
                        }
                        strParamsText = "(" + condRuleCond.FirstFalseAction.Parameters[0].Text + "," + strSeverity + ")";
                    }
                    if (condRuleCond.FirstFalseAction.RuleId == 0)
                    {
                        hypAction.Text = "<< Select Action >>";
                    }
                    else
                    {
                        hypAction.Text = condRuleCond.FirstFalseAction.Text + strParamsText;
                    }
                    hypAction.ToolTip = hypAction.Text;
                    tabCellParams.Controls.Add(hypAction);
                }   
            }
        }
    }
}
