/*
 * A grid footer template that adds a full-width, 14-pixel-high text box with ID "txtColumnName",
 * showing the fixed label "Selected Data" on a Gainsboro background. It is the same size as the
 * Selection box built by ftrCompositionFooterTemplate.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxEditors;

namespace TALLENEX.GalveVo.UI
{
    public class ftrCompositionFooterTitleTemplate : ITemplate
    {
        private ASPxGridView gridView = null;

        public ftrCompositionFooterTitleTemplate(ASPxGridView gridView)
        {
            this.gridView = gridView;
        }

        /// <summary>
        /// The label is fixed, so every container gets the same text no matter which grid was
        /// passed in.
        /// </summary>
        public void InstantiateIn(Control container)
        {
            ASPxTextBox txtBox = new ASPxTextBox();
            txtBox.ID = "txtColumnName";
            txtBox.Text = "Selected Data";
            txtBox.Height = System.Web.UI.WebControls.Unit.Pixel(14);
            txtBox.Width = System.Web.UI.WebControls.Unit.Percentage(100);
            txtBox.BackColor = System.Drawing.Color.Gainsboro;
            container.Controls.Add(txtBox);
        }
    }
}
