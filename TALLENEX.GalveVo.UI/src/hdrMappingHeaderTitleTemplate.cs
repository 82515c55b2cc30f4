/*
 * Builds the title header for the mapping grid: a right-aligned 275px table with four one-cell
 * rows of plain text. The first two rows name the destination attribute and source field, each
 * followed by its default table in parentheses; the last two read Transform Rule and Complex
 * Mapping Rule. The rows follow the same order as the links in hdrMappingHeaderTemplate, with the
 * same 14px cell height. SourceDefaultTable and DestinationDefaultTable must be set and non-null
 * before InstantiateIn runs, because ToString is called on both.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxEditors;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using DevExpress.Web.ASPxGridView;
using TALLENEX.TM.Utilities;


namespace TALLENEX.GalveVo.UI
{
    public class hdrMappingHeaderTitleTemplate : ITemplate
    {
        private DevExpress.Web.ASPxGridView.ASPxGridView gridView;

        public string SourceDefaultTable { get; set; }
        public string DestinationDefaultTable { get; set; }
        public hdrMappingHeaderTitleTemplate(DevExpress.Web.ASPxGridView.ASPxGridView gridView)
        {
            this.gridView = gridView;
        }       
        public void InstantiateIn(System.Web.UI.Control container)
        {
            Literal lblColumn = new Literal();
            lblColumn.ID = "txtColumnName";
            // With DestinationDefaultTable set to "customer", the text reads "LDM Attribute
            // (customer)"; the table name is inserted as is.
            lblColumn.Text = "LDM Attribute (" + DestinationDefaultTable.ToString() + ")";



            Literal lblColumn1 = new Literal();
            lblColumn1.ID = "txtColumnName1";
            lblColumn1.Text = "Source Field (" + SourceDefaultTable.ToString() + ")";
            
            Literal lblColumn2 = new Literal();
            // The IDs do not follow row order: this third-row literal is txtColumnName3 and the
            // fourth-row one is txtColumnName2, so look them up by ID, not by position.
            lblColumn2.ID = "txtColumnName3";
            lblColumn2.Text = "Transform Rule";
            
            
            
            Literal lblColumn3 = new Literal();
            lblColumn3.ID = "txtColumnName2";
            lblColumn3.Text = "Complex Mapping Rule";


            Table tbl = new Table();
            tbl.ApplyStyle(new TableItemStyle { Width = Unit.Pixel(275) });
            tbl.CellSpacing = 2;
            tbl.Style.Add("Align", "right");

            TableRow row1 = new TableRow();
            TableRow row2 = new TableRow();
            TableRow row3 = new TableRow();
            TableRow row4 = new TableRow();

            TableCell tc1 = new TableCell();
            TableCell tc2 = new TableCell();
            TableCell tc3 = new TableCell();
            TableCell tc4 = new TableCell();

            // Unlike the cells in the mapping header template, these cells carry no background
            // color or center alignment.
            tc1.ApplyStyle(new TableItemStyle
            {
                Width = Unit.Pixel(275),
                Height = Unit.Pixel(14)
            });
            tc2.ApplyStyle(new TableItemStyle
            {
                Width = Unit.Pixel(275),
                Height = Unit.Pixel(14)
            });
            tc3.ApplyStyle(new TableItemStyle
            {
                Width = Unit.Pixel(275),
                Height = Unit.Pixel(14)
            });
            tc4.ApplyStyle(new TableItemStyle
            {
                Width = Unit.Pixel(275),
                Height = Unit.Pixel(14)
            });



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

            container.Controls.Add(tbl);


        }
    }
}
