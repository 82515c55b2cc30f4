/*
 * Shows a DevExpress grid cell as an image that depends on whether the cell's field value reads as
 * true or false. InstantiateIn adds a zero-size placeholder image to each cell and hooks its
 * DataBinding event. When the cell binds, FlagImageDataBinding reads the row's field value and
 * picks TrueProperties or FalseProperties. The chosen CellImage is applied as a CSS background
 * with a size and an offset, so the offset can pick a region of one sprite. Values that are
 * neither the integers 0 or 1 nor booleans leave the placeholder unchanged.
 */
using System;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using TALLENEX.GalveVo.UI;
using TALLENEX.GalveVo.Presentation.Helpers;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxClasses;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.UI
{
    public class GridCellStateImageTemplate  : ITemplate
    {
        /// <summary>
        /// Settings for one state's image: its URL, tooltip, pixel size and background offset.
        /// Because it is a struct, a property such as TrueProperties returns a copy, so callers
        /// must build a whole CellImage and assign it.
        /// </summary>
        public struct CellImage
        {
            private string _imageUrl;
            public string ImageUrl
            {
                get { return _imageUrl; }
                set { this._imageUrl = value; }
            }
            private bool _useImage;
            public bool UseImage
            {
                get { return _useImage; }
                set { this._useImage = value; }
            }
            private string _tooltip;
            public string Tooltip
            {
                get { return this._tooltip; }
                set { this._tooltip = value; }
            }
            private int _hPosition;
            public int HorizontalPosition
            {
                get { return this._hPosition; }
                set { this._hPosition = value; }
            }
            private int _vPosition;
            public int VerticalPosition
            {
                get { return this._vPosition; }
                set { this._vPosition = value; }
            }
            private int _width;
            public int Width
            {
                get { return this._width; }
                set { this._width = value; }
            }
            private int _height;
            public int Height
            {
                get { return this._height; }
                set { this._height = value; }
            }
        }

        /// <summary>
        /// A default CellImage has UseImage false, so no image is styled for that state until a
        /// configured value is assigned.
        /// </summary>
        private CellImage _trueProperties;
        public CellImage TrueProperties
        {
            get { return this._trueProperties; }
            set { this._trueProperties = value; }
        }
        private CellImage _falseProperties;
        public CellImage FalseProperties
        {
            get { return this._falseProperties; }
            set { this._falseProperties = value; }
        }
        public GridCellStateImageTemplate() { }

        public void InstantiateIn(Control container)
        {
            // The cast requires the template to be used as an ASPxGridView data item template, and
            // any other container throws InvalidCastException.
            GridViewDataItemTemplateContainer gdtc = ((GridViewDataItemTemplateContainer)container);
            // The ID embeds the row's visible index, for example "stateImg_3" for visible index 3.
            // Because the size is zero, nothing shows if binding leaves the image untouched.
            HtmlImage htmlImage = new HtmlImage()
            {
                ID = "stateImg_" + gdtc.VisibleIndex,
                Width = 0,
                Height = 0,
                Src = "images/1x1.gif",
            };
            container.Controls.Add(htmlImage);
            // Styling waits for data binding, because only then can the handler read the row's
            // value.
            htmlImage.DataBinding += new EventHandler(FlagImageDataBinding);
        }

        protected void FlagImageDataBinding(object sender, EventArgs e)
        {
            HtmlImage img = (HtmlImage)sender;
            // The image was added directly to the template container, so its naming container is
            // that container.
            GridViewDataItemTemplateContainer container = (GridViewDataItemTemplateContainer)img.NamingContainer;
            // GetRowValues with a single field name returns that field's value itself, not an
            // array. A null cell value gives an empty key.
            object value = container.Grid.GetRowValues(container.ItemIndex, new string[] { container.Column.FieldName });
            string keyValue = Convert.ToString(value);

            bool hasImageValue = false;
            int intImage = -1;
            // The image stays at its default unless the chosen state has UseImage set.
            CellImage _cImage = new CellImage();
            // Any integer parses here, but only 1 counts as true and 0 as false. Other integers
            // such as 5 fall through to the boolean parse below.
            bool isZero = false;
            if (!string.IsNullOrEmpty(keyValue) && int.TryParse(keyValue, out intImage))
            {
                hasImageValue = intImage == 1;
                isZero = intImage == 0;
            }
            //unless the value is the integer 0 or 1, it must be a boolean value
            if (!hasImageValue && !isZero && !bool.TryParse(keyValue, out hasImageValue))
            {
                // Leaves the placeholder as it is for values such as "5", "yes" or an empty key.
                return;
            }

            // For example, "1" or "True" selects TrueProperties, and "0" or "False" selects
            // FalseProperties.
            if (hasImageValue)
            {
                if (this.TrueProperties.UseImage)
                    _cImage = this.TrueProperties;
            }
            else
            {
                if (this.FalseProperties.UseImage)
                    _cImage = this.FalseProperties;
            }
            // _cImage is replaced only by a state whose UseImage is true. So in practice this
            // check passes only when that state's UseImage is set.
            if (!string.IsNullOrEmpty(_cImage.ImageUrl) || _cImage.UseImage)
            {
                img.Alt = _cImage.Tooltip;
                img.Align = "center";
                img.Attributes.Add("title", _cImage.Tooltip);
                // A null ImageUrl falls back to the bullet sprite.
                img.Style.Add("background-image", "url(" + (_cImage.ImageUrl ?? "images/bulletSprite.png") + ");");
                img.Style.Add("background-repeat", "no-repeat");
                img.Style.Add("border", "0px");
                // A width or height of zero or less falls back to 15 pixels, so Width 0 gives
                // "15px".
                img.Style.Add("width", (_cImage.Width > 0 ? _cImage.Width : 15).ToString() + "px");
                img.Style.Add("height", (_cImage.Height > 0 ? _cImage.Height : 15).ToString() + "px");
                // The offsets are given in pixels. For example, -15 gives "-15px 0px".
                img.Style.Add("background-position", _cImage.HorizontalPosition.ToString() + "px " + _cImage.VerticalPosition.ToString() + "px");
            }
        }
    }
}
