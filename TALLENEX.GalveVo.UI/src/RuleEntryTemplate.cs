using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using System.Drawing;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using System.Text;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Grid template that renders a rule entry and its parameters as clickable hyperlinks
    /// </summary>
    public class RuleEntryTemplate : ITemplate
    {
        ASPxGridView gridView;
        SimpleRuleEntry simpleRuleEntry;
        /// <summary>
        /// Whether the bound rule row has an "Else" default.
        /// </summary>
        public bool ElseDefault;

        /// <summary>
        /// The ParentId value of the bound rule row.
        /// </summary>
        public int ParentId;

        /// <summary>
        /// The RuleId value of the bound rule row.
        /// </summary>
        public int RuleId;

        private int IncrementalEntryposition = 0;

        public RuleEntryTemplate(ASPxGridView gridView)
        {
            this.gridView = gridView;
        }

        public void InstantiateIn(Control container)
        {
            simpleRuleEntry = new SimpleRuleEntry();
            // The bound row must expose ElseDefault, ParentId, RuleId and ruleEntry with these
            // exact types, or the casts throw during binding.
            ElseDefault = (bool)DataBinder.Eval((container as GridViewDataItemTemplateContainer).DataItem, "ElseDefault");
            ParentId = (int)DataBinder.Eval((container as GridViewDataItemTemplateContainer).DataItem, "ParentId");
            RuleId = (int)DataBinder.Eval((container as GridViewDataItemTemplateContainer).DataItem, "RuleId");
            simpleRuleEntry.ruleEntry = (RuleEntry)DataBinder.Eval((container as GridViewDataItemTemplateContainer).DataItem, "ruleEntry");
            Table parentTable = new Table();
            TableItemStyle tableItemStyle = new TableItemStyle();
            tableItemStyle.Width = Unit.Percentage(100);
            parentTable.ApplyStyle(tableItemStyle);
            parentTable.CellSpacing = 2;
            parentTable.Style.Add("Align", "left");
            parentTable.Style.Add("Valign", "top");
            parentTable.Style.Add("Border", "2");
            TableRow tabRow = new TableRow();
            TableCell tcIndent = new TableCell();
            TableCell tcParams = new TableCell();
            // each entry is a root level entry, laid out top to bottom
            ProcessRuleEntry(simpleRuleEntry.ruleEntry, "TOPLEVEL", ParentId, RuleId, ElseDefault, tcParams);
            tcParams.HorizontalAlign = HorizontalAlign.Left;
            tabRow.Cells.Add(tcParams);
            parentTable.Rows.Add(tabRow);
            container.Controls.Add(parentTable);
        }


        /// <summary>
        /// Renders the top level rule entry and then its child entries
        /// </summary>
        ///<param name="Entry"> The rule entry to render.</param>
        ///<param name="entryElement"> The entry identifier</param>
        ///<param name="ParentId"> The parent id of the rule row</param>
        ///<param name="RuleId"> The rule id of the rule row</param>
        ///<param name="ElseDefault"> Whether an else default exists</param>
        ///<param name="tabCellParams"> A table cell object for placing the rule entry</param>
        protected void ProcessRuleEntry(RuleEntry Entry, string entryElement,  int ParentId, int RuleId, bool ElseDefault, TableCell tabCellParams)
        {
            ASPxHyperLink hypLogic = new ASPxHyperLink();
            hypLogic.Font.Name = "Verdana;";
            hypLogic.Font.Underline = false;
            
            string fullname = string.Empty; ;
            switch (Entry.Type)
            {
                case ParameterType.Logic:
                    hypLogic.ForeColor = Color.Orange;
                    break;
                case ParameterType.Attribute:
                    hypLogic.ForeColor = Color.Gray;
                    break;
                case ParameterType.LogicAttributeSource:
                    hypLogic.ForeColor = Color.Blue;
                    break;
                case ParameterType.Action:
                    hypLogic.ForeColor = Color.Black;
                    break;
                case ParameterType.Rule:
                    hypLogic.ForeColor = Color.Green;
                    break;
                default:
                    hypLogic.ForeColor = Color.Black;
                    break;
            }
            hypLogic.ToolTip = Entry.Text;
            hypLogic.Height = Unit.Pixel(14);
            hypLogic.Font.Bold = true;
            hypLogic.Font.Underline = true;
           
            string[] Lstr = Entry.Text.Split('.');

            // A Logic entry with RuleId 0 has not been entered yet and is shown as a prompt
            // instead of its text.
            if (Entry.RuleId == 0 && Entry.Type == ParameterType.Logic)
            {
                hypLogic.Text = "<..Enter Logic..>";
            }
            else if ((Lstr[0] != Entry.Text && Entry.Type == ParameterType.Attribute) || Entry.Type==ParameterType.LogicAttributeSource)
            {
                
                fullname = MetadataHelper.GetFullAttributeLabel(Entry.Text);
                var lstLabel = fullname.Split(new[]{'.'});

                // Labels starting with "ldm" take the second and fourth parts; other labels take
                // the third and fourth, so at least four dot separated parts are required.
                if (lstLabel[0] == "ldm") // use the scheme
                {
                    hypLogic.Text = lstLabel[1] + "." + lstLabel[3];
                }
                else
                {
                    hypLogic.Text = lstLabel[2] + "." + lstLabel[3];
                }
            }
            else if (Entry.Text.Length < 1)
            {
                hypLogic.Text = "<..null..>";
            }
            else if (Entry.Text == "''")
            {
                hypLogic.Text = "";
            }
            else if (Entry.Text.Length > 40)
            {
                hypLogic.Text = Entry.Text.Substring(0, 40) + "...";
            }
            else
            {
                hypLogic.Text = Entry.Text;
            }


            StringBuilder sbJavascript = new StringBuilder();

            // The context menu handler is bound when the DevExpress control initialises on the
            // client, using jQuery on the element id, and suppresses the browser's own menu.
            sbJavascript.Append("$('#'+s.name).bind('contextmenu', function(evt) {");
            sbJavascript.Append(" if (evt.preventDefault) {evt.preventDefault();evt.stopPropagation();}");

            if (Entry.Type == ParameterType.Attribute || Entry.Type == ParameterType.LogicAttributeSource)
            {
                // fullname is already filled when the label branch above ran, so the metadata
                // lookup is only repeated for undotted attribute names.
                if (string.IsNullOrEmpty(fullname))
                {
                    fullname = MetadataHelper.GetFullAttributeLabel(Entry.Text);
                }

                hypLogic.ToolTip = fullname;
                // Top level clicks pass zero and empty values for type, entry id, position and
                // else default, so the menu can tell them apart from ENTRYLEVEL clicks.
                sbJavascript.AppendFormat("ruleclick('TOPLEVEL',{0},{1},'{2}',{3},'{4}',{5},'{6}',{7},evt);",
                                                            ParentId, RuleId, "", 0, HttpUtility.JavaScriptStringEncode(fullname), 0, 0,
                                                            0);
            }
            else
            {

                sbJavascript.AppendFormat("ruleclick('TOPLEVEL',{0},{1},'{2}',{3},'{4}',{5},'{6}',{7},evt);",
                                                            ParentId, RuleId, "", 0, HttpUtility.JavaScriptStringEncode(Entry.Text), 0, 0,
                                                            0);
            }

            sbJavascript.Append("});return false;");
            hypLogic.ClientSideEvents.Init = string.Format("function(s,e){{{0}}}", sbJavascript.ToString());
            
            tabCellParams.Controls.Add(hypLogic);
            // lets still check if we have child entries
            if (Entry.Parameters.Count > 0)
            {
                ProcessRuleChildEntries(Entry, entryElement, ParentId, RuleId, ElseDefault, tabCellParams, 0);
            }
        }


        /// <summary>
        /// This method processes rules from the top down, recursing into each child entry that has parameters.
        /// </summary>
        /// <param name="entry"> The rule entry whose parameters are rendered</param>
        /// <param name="entryElement"> The entry identifier</param>
        /// <param name="ParentId"> The parent id of the rule row</param>
        /// <param name="RuleId">The rule id of the rule row</param>
        /// <param name="ElseDefault">Whether the rule row has an else default</param>
        /// <param name="tabCellParams">The table cell which holds the html for the rule entry</param>
        /// <param name="entryposition"> A parameter used to incrementally add a unique identifier to a rule entry</param>
        protected void ProcessRuleChildEntries(RuleEntry entry, string entryElement,  int ParentId, int RuleId, bool ElseDefault, TableCell tabCellParams, int entryposition)
        {
            string entryElementName = entryElement;
            int paramParetId = ParentId;
            int paramRuleId = RuleId;
            bool paramElseDefault = ElseDefault;
            TableCell paramtabCellParams = tabCellParams;
            
            
            // IncrementalEntryposition is a field shared across the whole recursion, so after a
            // nested call returns the loop continues from the deepest position reached rather than
            // from this call's own start, which keeps every hyperlink ID in the cell distinct.
            IncrementalEntryposition = entryposition;

            string fullname = string.Empty;

            // since this is at the parent level, we can do the logic checks here

            if (entry.Type == ParameterType.Logic)
            {
                Literal parentText = new Literal();
                parentText.Text = "(";
                tabCellParams.Controls.Add(parentText);
            }
            
            // now lets iterate the rest

            for (int ctr = 0; ctr < entry.Parameters.Count; ctr++)
            {
                // Incremented before the ID is built, so the first parameter under a top level
                // entry gets position 1 and "hypParamEntry1"; a second parameter after a child
                // with two parameters gets 4, not 2.
                IncrementalEntryposition = IncrementalEntryposition + 1;
                fullname = string.Empty;
                RuleEntry paramEntry = entry.Parameters[ctr];

                /***** bookkeeping for the end of the first element - we need to put "," to separte the function */
                    Literal separatorLiteral = new Literal();
                    // A comma is written before every parameter except the first, so three
                    // parameters give "a,b,c".
                    if (ctr > 0)
                    {
                        separatorLiteral.Text = ",";
                        tabCellParams.Controls.Add(separatorLiteral);
                    }

                ASPxHyperLink hypParamEntry = new ASPxHyperLink();
                hypParamEntry.ID = "hypParamEntry" + IncrementalEntryposition.ToString();
                string[] Lstr = paramEntry.Text.Split('.');
                
                // BEGIN for the new entries
                if ((paramEntry.RuleId == 0 && paramEntry.Type != ParameterType.Action && paramEntry.Type != ParameterType.Rule && paramEntry.Type != ParameterType.Attribute && paramEntry.Type != ParameterType.LogicAttributeSource) || paramEntry.Text =="<..Parameter..>" )
                {
                    hypParamEntry.Text = "<..Parameter..>";
                }
                /****** END for new entries */
                else
                {
                    // Only dotted attribute text is resolved through metadata; a name without a
                    // dot is shown as typed because splitting it returns the whole string as the
                    // first element.
                    if ((paramEntry.Type == ParameterType.Attribute || paramEntry.Type == ParameterType.LogicAttributeSource) && Lstr[0] != paramEntry.Text)
                    {
                        fullname = MetadataHelper.GetFullAttributeLabel(paramEntry.Text);
                        var lstLabel = fullname.Split(new[] { '.' });

                        // The label is indexed up to position 3, so GetFullAttributeLabel must
                        // return at least four dot separated parts here or the indexing throws.
                        if (lstLabel[0] == "ldm") // use the scheme
                        {
                            hypParamEntry.Text = lstLabel[1] + "." + lstLabel[3]; //get everything from entity to attr
                        }
                        else
                        {
                            hypParamEntry.Text = lstLabel[2] + "." + lstLabel[3];
                        }
                    }
                else if (paramEntry.Text.Length <1)
                {
                    hypParamEntry.Text = "<..null..>";
                }
                else if (paramEntry.Text.Length > 40)
                {
                    hypParamEntry.Text = paramEntry.Text.Substring(0, 40) + "...";
                }
                else
                {
                    hypParamEntry.Text = paramEntry.Text;
                }
                }

                hypParamEntry.Font.Name = "Verdana;";
                hypParamEntry.Style.Add("cursor", "pointer");
                hypParamEntry.Font.Underline = true;
                // The mouseout handlers in the switch restore the same colour set in ForeColor, so
                // the two must be changed together.
                hypParamEntry.Attributes.Add("onmouseover", "this.style.color='red'");
                switch (paramEntry.Type)
                {
                    case ParameterType.Logic:
                        hypParamEntry.ForeColor = Color.Orange;
                        hypParamEntry.Attributes.Add("onmouseout", "this.style.color='Orange'");
                        break;
                    case ParameterType.Attribute:
                        hypParamEntry.ForeColor = Color.Gray;
                        hypParamEntry.Attributes.Add("onmouseout", "this.style.color='Gray'");
                        break;
                    case ParameterType.LogicAttributeSource:
                        hypParamEntry.ForeColor = Color.Blue;
                        hypParamEntry.Attributes.Add("onmouseout", "this.style.color='Blue'");
                        break;
                    case ParameterType.Action:
                        hypParamEntry.ForeColor = Color.Black;
                        hypParamEntry.Attributes.Add("onmouseout", "this.style.color='Black'");
                        break;
                    case ParameterType.Rule:
                        hypParamEntry.ForeColor = Color.Green;
                        hypParamEntry.Attributes.Add("onmouseout", "this.style.color='Green'");
                        break;
                    default:
                        hypParamEntry.ForeColor = Color.Black;
                        hypParamEntry.Attributes.Add("onmouseout", "this.style.color='Black'");
                        break;
                }
                hypParamEntry.ToolTip = paramEntry.Text.ToString();
                hypParamEntry.Height = Unit.Pixel(14);
                // Every parameter link shares this client instance name, so client script cannot
                // address one link by it; the handler uses s.name from the rendered element
                // instead.
                hypParamEntry.ClientInstanceName = "c_hypParamEntry";


                string strTextNew = string.Empty;
                // Single quotes are percent-encoded before JavaScriptStringEncode, so the menu
                // script receives "%27" for a quote in plain text; resolved attribute labels below
                // replace this text and are not percent-encoded.
                if (paramEntry.Text.Contains("'"))
                {
                    strTextNew = paramEntry.Text.Replace("'", "%27");
                }
                else
                {
                    strTextNew = paramEntry.Text;
                }

                if (paramEntry.Type == ParameterType.Attribute || paramEntry.Type == ParameterType.LogicAttributeSource) 
                {

                    if (Lstr[0] != paramEntry.Text)
                    {
                        if (string.IsNullOrEmpty(fullname))
                        {
                            fullname = MetadataHelper.GetFullAttributeLabel(paramEntry.Text);
                    }
                    hypParamEntry.ToolTip = fullname;

                        strTextNew = fullname;
                }


                }
                StringBuilder sbJavascript = new StringBuilder();
                sbJavascript.Append("$('#'+s.name).bind('contextmenu', function(evt) {");
                sbJavascript.Append(" if (evt.preventDefault) {evt.preventDefault();evt.stopPropagation();}");
                // Arguments in order: level, rule row ids, parameter type, the entry's own RuleId,
                // text, one-based parameter position, else default, and the unique position also
                // used in the hyperlink ID.
                sbJavascript.AppendFormat("ruleclick('ENTRYLEVEL',{0},{1},'{2}',{3},'{4}',{5},'{6}',{7},evt);",
                                                                    paramParetId, paramRuleId, paramEntry.Type, paramEntry.RuleId, HttpUtility.JavaScriptStringEncode(strTextNew),
                                                                    ctr + 1, paramElseDefault, IncrementalEntryposition);
                    
                    sbJavascript.Append("});return false;");
                hypParamEntry.ClientSideEvents.Init = string.Format("function(s,e){{{0}}}", sbJavascript.ToString());
                tabCellParams.Controls.Add(hypParamEntry);
                /******* other clean up operations */
                Literal literalText = new Literal();
                literalText.Text = ",";
                // an extra separator for entries between the first and the last parameter
                if (ctr > 0 && ctr < paramEntry.Parameters.Count - 1)
                {
                    tabCellParams.Controls.Add(literalText);
                }

                /******************************* */
                // recursive call for the child entries
                if (paramEntry.Parameters.Count > 0)
                {
                    // The child's hyperlinks and parentheses are appended into the same table cell
                    // right after this parameter's link, so nested parameters render inline, as in
                    // "f(a(b,c),d)".
                    ProcessRuleChildEntries(paramEntry, entryElementName, paramParetId, paramRuleId, paramElseDefault, paramtabCellParams, IncrementalEntryposition);
                }

            }

            /*** lets close off with the last ")" for without it we have a malformed statement sa in a + (' ', b) without the last parenthesis.*/
            if (entry.Type == ParameterType.Logic)
            {
                Literal parentTextEnd = new Literal();
                parentTextEnd.Text = ") ";
                tabCellParams.Controls.Add(parentTextEnd);
            }
        }
    }
}
