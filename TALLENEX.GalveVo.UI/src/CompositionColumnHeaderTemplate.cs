/*
 * Grid header template that renders a column's header as a plain label, falling back to the field
 * name for data columns without a caption. The composition view id given to the constructor is
 * kept in a field.
 */
using System.Web.UI;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Service.Composition;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.UI
{
    public partial class CompositionColumnHeaderTemplate : ITemplate
    {
        private long _compositionViewId;
        public CompositionColumnHeaderTemplate(long compositionViewId)
        {
            this._compositionViewId = compositionViewId;
        }

        /// <summary>
        /// Shows the column's caption (its field name when it has none) in the header cell.
        /// </summary>
        public void InstantiateIn(Control container)
        {
            // The grid passes a GridViewHeaderTemplateContainer; any other container makes this
            // cast throw.
            var header = (GridViewHeaderTemplateContainer)container;
            // Null for columns that are not data columns, which then show their caption even when
            // it is empty.
            var dataColumn = header.Column as GridViewDataColumn;
            var caption = new ASPxLabel();
            caption.Text = string.IsNullOrEmpty(header.Column.Caption) && dataColumn != null
                               ? dataColumn.FieldName
                               : header.Column.Caption;
            container.Controls.Add(caption);
        }
   }
}
