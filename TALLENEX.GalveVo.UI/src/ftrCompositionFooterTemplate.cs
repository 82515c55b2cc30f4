/*
 * A grid footer template that adds a full-width, 14-pixel-high text box with ID "Selection",
 * filled from the Selection property. Set Selection before the grid instantiates the template,
 * because its value is read only at that point.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxEditors;

namespace TALLENEX.GalveVo.UI
{
    public class ftrCompositionFooterTemplate : ITemplate
    {
        private ASPxGridView gridView = null;
        public string Selection
        { get; set; }
        
        public ftrCompositionFooterTemplate(ASPxGridView gridView)
        {
            this.gridView = gridView;
        }
        /// <summary>
        /// Each call creates a new text box from the current Selection, so changing Selection later
        /// affects only templates built afterwards.
        /// </summary>
        public void InstantiateIn(Control container)
        {
            ASPxTextBox txtBox = new ASPxTextBox();
            txtBox.ID = "Selection";
            txtBox.Text = Selection;
            txtBox.Height = System.Web.UI.WebControls.Unit.Pixel(14);
            txtBox.Width = System.Web.UI.WebControls.Unit.Percentage(100);
            txtBox.Style.Add("Align", "center");
            container.Controls.Add(txtBox);
        }
    }
}
