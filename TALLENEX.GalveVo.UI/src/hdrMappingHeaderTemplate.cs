/*
 * Builds the header content for one mapping column of a DevExpress grid: four stacked hyperlinks
 * showing the destination attribute, source attribute, transform rule and source select rule. The
 * public properties are read only inside InstantiateIn, so they must all be set before the grid
 * instantiates the template. DestEntity, SourceSchema and SourceEntity have ToString called on
 * them and must not be null. Each link's client-side Click opens a popup page whose query string
 * carries RuleID, and the handlers expect client objects named c_popEntitySelection and
 * c_popRuleSelection to exist on the page.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxEditors;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using DevExpress.Web.ASPxGridView;
using TALLENEX.TM.Utilities;

namespace TALLENEX.GalveVo.UI
{
    public class hdrMappingHeaderTemplate : ITemplate
    {
        private DevExpress.Web.ASPxGridView.ASPxGridView gridView;

        public int RuleID { get; set; }
        public string SourceSelectRule { get; set; }
        public string TransformRule { get; set; }
        public string SourceSchema { get; set; }
        public string SourceEntity { get; set; }
        public string SourceAttribute { get; set; }
        public string DestEntity { get; set; }
        public string DestAttribute { get; set; }
        public string DestAttributeLabel { get; set; }
        public string SourceAttributeLabel { get; set; }
        public hdrMappingHeaderTemplate(DevExpress.Web.ASPxGridView.ASPxGridView gridView)
        {
            this.gridView = gridView;
        }       
        public void InstantiateIn(System.Web.UI.Control container)
        {
            
            ASPxHyperLink lblColumn = new ASPxHyperLink();
            // The destination link always sends schema=ldm, while the source link below sends
            // SourceSchema; both pass the entity through ToDatabaseObjectName and add hid=1.
            lblColumn.ClientSideEvents.Click = "function(s, e) {var popupEntityWindow = c_popEntitySelection;popupEntityWindow.SetContentUrl('popEntitySelection.aspx?proc=MAP&schema=ldm&ruleid=" + RuleID.ToString() + "&entity=" + DestEntity.ToString().ToDatabaseObjectName() + "&hid=1'); popupEntityWindow.Show();}";

            lblColumn.ID = "cboLDMAttribute";
            // Text and ToolTip both use the ToLabel form of the attribute, so the full label is
            // also available on hover.
            lblColumn.Text = DestAttribute.ToLabel();
            lblColumn.ToolTip = DestAttribute.ToLabel();
            lblColumn.Height = Unit.Pixel(14);
            lblColumn.Width = Unit.Pixel(96);
            lblColumn.BackColor = System.Drawing.Color.Gainsboro;
            lblColumn.Style.Add("Align", "center");


            ASPxHyperLink lblColumn1 = new ASPxHyperLink();
            lblColumn1.ClientSideEvents.Click = "function(s, e) {var popupEntityWindow = c_popEntitySelection;popupEntityWindow.SetContentUrl('popEntitySelection.aspx?proc=MAP&schema=" + SourceSchema.ToString().ToDatabaseObjectName() + "&ruleid=" + RuleID.ToString() + "&entity=" + SourceEntity.ToString().ToDatabaseObjectName() + "&hid=1'); popupEntityWindow.Show();}";
            lblColumn1.ID = "cboSourceColumn";
            lblColumn1.Text = SourceAttribute.ToLabel();
            lblColumn1.ToolTip = SourceAttribute.ToLabel();
            lblColumn1.Height = Unit.Pixel(14);
            lblColumn1.Width = Unit.Pixel(96); 
            lblColumn1.BackColor = System.Drawing.Color.Gainsboro;
            lblColumn1.Style.Add("Align", "center");
            
            ASPxHyperLink lblColumn2 = new ASPxHyperLink();
            // The two rule links open the same rule-selection popup and differ only in scope: tr
            // here, ds for the source select rule. RuleID is sent as colID.
            lblColumn2.ClientSideEvents.Click = "function(s, e) {var popupRuleWindow = c_popRuleSelection;popupRuleWindow.SetContentUrl('popRuleSelection.aspx?proc=MAP&scope=tr&colID=" + RuleID.ToString() + "'); popupRuleWindow.Show();}";
            lblColumn2.ID = "lnkTransformRule";
            // Rule text is shown as given, unlike the attribute links, which go through ToLabel.
            lblColumn2.Text = TransformRule;
            lblColumn2.ToolTip = TransformRule;
            lblColumn2.Height = Unit.Pixel(14);
            lblColumn2.Width = Unit.Pixel(96);    
            lblColumn2.BackColor = System.Drawing.Color.Gainsboro;            
            lblColumn2.Style.Add("Align", "center");
            
            ASPxHyperLink lblColumn3 = new ASPxHyperLink();
            lblColumn3.ClientSideEvents.Click = "function(s, e) {var popupRuleWindow = c_popRuleSelection;popupRuleWindow.SetContentUrl('popRuleSelection.aspx?proc=MAP&scope=ds&colID=" + RuleID.ToString() + "'); popupRuleWindow.Show();}";
            lblColumn3.ID = "lnkSourceSelectRule";
            lblColumn3.Text = SourceSelectRule;
            lblColumn3.ToolTip= SourceSelectRule;
            lblColumn3.Height = Unit.Pixel(14);
            lblColumn3.Width = Unit.Pixel(96);
            lblColumn3.BackColor = System.Drawing.Color.Gainsboro;
            lblColumn3.Style.Add("Align", "center");


            // The 100px table holds four one-cell rows, so the links stack vertically in the order
            // destination, source, transform, source select.
            Table tbl = new Table();
            tbl.ApplyStyle(new TableItemStyle { Width = Unit.Pixel(100) });
            tbl.CellSpacing = 2;
            tbl.Style.Add("Align", "center");
            tbl.Style.Add("Valign", "top");
            
            TableRow row1 = new TableRow();
            TableRow row2 = new TableRow();
            TableRow row3 = new TableRow();
            TableRow row4 = new TableRow();

            TableCell tc1 = new TableCell();
            TableCell tc2 = new TableCell();
            TableCell tc3 = new TableCell();
            TableCell tc4 = new TableCell();

            // The first cell has no background color, unlike the other three, although its link
            // sets Gainsboro on itself.
            tc1.ApplyStyle(new TableItemStyle
            {
                Width = Unit.Pixel(96),
                Height = Unit.Pixel(14)
            });
            tc2.ApplyStyle(new TableItemStyle
            {
                Width = Unit.Pixel(96),
                Height = Unit.Pixel(14),
                BackColor = System.Drawing.Color.Gainsboro
            });
            tc3.ApplyStyle(new TableItemStyle
            {
                Width = Unit.Pixel(96),
                Height = Unit.Pixel(14),
                BackColor = System.Drawing.Color.Gainsboro
            });
            tc4.ApplyStyle(new TableItemStyle
            {
                Width = Unit.Pixel(96),
                Height = Unit.Pixel(14),
                BackColor = System.Drawing.Color.Gainsboro
            });
            tc1.Style.Add("Align", "center");
            tc2.Style.Add("Align", "center");
            tc3.Style.Add("Align", "center");
            tc4.Style.Add("Align", "center");
            tc1.Controls.Add(lblColumn);
            tc2.Controls.Add(lblColumn1);
            tc3.Controls.Add(lblColumn2);
            tc4.Controls.Add(lblColumn3);

            row1.Cells.Add(tc1);
            row2.Cells.Add(tc2);
            row3.Cells.Add(tc3);
            row4.Cells.Add(tc4);
            
            tbl.Rows.Add(row1);
            tbl.Rows.Add(row2);
            tbl.Rows.Add(row3);
            tbl.Rows.Add(row4);
            
            // Only the table is added to the container; the links reach the page through their
            // cells.
            container.Controls.Add(tbl);

        }
    }
}
