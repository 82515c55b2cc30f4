/*
 * Fills a DevExpress grid cell with a client-clickable hyperlink, or with HTML-encoded plain text,
 * taken from the cell's own field value or from a fixed text. The grid calls InstantiateIn for
 * each data cell. It either writes a non-breaking space for an empty cell or adds a bare link. The
 * link's DataBinding handler, LinkDataBinding, then sets the text, tooltip, click script and
 * client properties from the row. Every setting is held in instance fields and read at binding
 * time for each cell this template fills.
 */
namespace TALLENEX.GalveVo.UI
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using DevExpress.Web.ASPxEditors;
    using DevExpress.Web.ASPxGridView;

    public class GridCellLinkTemplate : ITemplate
    {
        private bool _attachJsProperties;
        /// <summary>
        /// Read only when _attachJsProperties is true and the list has entries. Each field name N
        /// is sent to the client as property "cpN", holding that row's value of N.
        /// </summary>
        private List<string> _jsPropertiesFields;
        private string _onClientClick;
        private string _staticTooltip;
        private string _staticText;
        /// <summary>
        /// Name of a row field whose value becomes the tooltip, used only when no static tooltip is
        /// set.
        /// </summary>
        private string _fieldNameAsTooltip;
        /// <summary>
        /// Defaults to true. When false, LinkDataBinding hides the link and writes the text as an
        /// encoded literal instead.
        /// </summary>
        private bool _showAsLink = true;

        public bool ShowAsLink
        {
            get
            {
                return _showAsLink;
            }
            set
            {
                if (_showAsLink == value)
                {
                    return;
                }

                _showAsLink = value;
            }
        }

        public bool AttachJsProperties
        {
            get
            {
                return _attachJsProperties;
            }
            set
            {
                if (_attachJsProperties == value)
                {
                    return;
                }

                _attachJsProperties = value;
            }
        }

        public List<string> JsPropertiesFields
        {
            get
            {
                return _jsPropertiesFields;
            }
            set
            {
                if (_jsPropertiesFields == value)
                {
                    return;
                }

                _jsPropertiesFields = value;
            }
        }

        public string OnClientClick
        {
            get
            {
                return _onClientClick;
            }
            set
            {
                if (_onClientClick == value)
                {
                    return;
                }

                _onClientClick = value;
            }
        }

        public string StaticTooltip
        {
            get
            {
                return _staticTooltip;
            }
            set
            {
                if (_staticTooltip == value)
                {
                    return;
                }

                _staticTooltip = value;
            }
        }

        public string StaticText
        {
            get
            {
                return _staticText;
            }
            set
            {
                if (_staticText == value)
                {
                    return;
                }

                _staticText = value;
            }
        }

        public string FieldNameAsTooltip
        {
            get
            {
                return _fieldNameAsTooltip;
            }
            set
            {
                if (_fieldNameAsTooltip == value)
                {
                    return;
                }

                _fieldNameAsTooltip = value;
            }
        }

        public void InstantiateIn(Control container)
        {
            var generateLink = (GridViewDataItemTemplateContainer)container;

            // With a static text the cell value is never displayed, so the empty-cell check
            // applies only when the text comes from the bound column.
            if (string.IsNullOrEmpty(_staticText))
            {
                var value = generateLink.Grid.GetRowValues(generateLink.ItemIndex, generateLink.Column.FieldName);

                if (value == null || string.IsNullOrEmpty(value.ToString()))
                {
                    // Null or empty cells get a non-breaking space and no link. LinkDataBinding
                    // therefore never runs for them and never calls ToString on a null value.
                    generateLink.Controls.Add(new LiteralControl("&nbsp;"));
                    return;
                }
            }
            
            // Only an empty link is built here; its content is filled per row when it is
            // data-bound. With view state off, nothing set during binding is stored in view state.
            var link = new ASPxHyperLink { EnableViewState = false };
            link.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
            link.DataBinding += LinkDataBinding;

            container.Controls.Add(link);
        }

        protected void LinkDataBinding(object sender, System.EventArgs e)
        {
            var hl = (ASPxHyperLink)sender;
            // The link must sit directly in the grid's data item container, as InstantiateIn
            // places it, or this cast fails.
            var container = (GridViewDataItemTemplateContainer)hl.NamingContainer;

            // Example: with no static text and a cell value of 42, the text is "42"; with static
            // text "Open", every row shows "Open".
            var text = !string.IsNullOrEmpty(_staticText) ? _staticText
                : container.Grid.GetRowValues(container.ItemIndex, container.Column.FieldName).ToString();

            if (!ShowAsLink)
            {
                // The hidden link stays in the container, and the text is added after it as an
                // encoded literal.
                hl.Visible = false;
                container.Controls.Add(new LiteralControl(System.Web.HttpUtility.HtmlEncode(text)));
                return;
            }

            hl.Text = text;
            // Assigned even when _onClientClick is null, leaving the link with no client click
            // script.
            hl.ClientSideEvents.Click = _onClientClick;

            // Tooltip order: the static tooltip first, then the named field's value; if that value
            // is null or empty, the display text is used. Neither set means no tooltip.
            if (!string.IsNullOrEmpty(_staticTooltip))
            {
                hl.ToolTip = _staticTooltip;
            }
            else if (!string.IsNullOrEmpty(_fieldNameAsTooltip))
            {
                var value = System.Convert.ToString(container.Grid.GetRowValues(container.ItemIndex, _fieldNameAsTooltip));
                hl.ToolTip = !string.IsNullOrEmpty(value) ? value : text;
            }

            // Updating an existing entry instead of calling Add keeps a repeated binding of the
            // same link from adding the key twice.
            if (hl.JSProperties.ContainsKey("cpKey"))
            {
                hl.JSProperties["cpKey"] = container.KeyValue;
            }
            else
            {
                hl.JSProperties.Add("cpKey", container.KeyValue);
            }

            if (hl.JSProperties.ContainsKey("cpVisibleIndex"))
            {
                hl.JSProperties["cpVisibleIndex"] = container.VisibleIndex;
            }
            else
            {
                hl.JSProperties.Add("cpVisibleIndex", container.VisibleIndex);
            }

            if (_attachJsProperties && _jsPropertiesFields != null && _jsPropertiesFields.Count > 0)
            {
                var rowValues = container.Grid.GetRowValues(container.ItemIndex, _jsPropertiesFields.ToArray());
                // GetRowValues returns a bare value for one field and an object array for several.
                // Example: ["Code"] gives a value wrapped as a one-element array; ["Code","Name"]
                // gives two values matched by index.
                var jsPropertiesObject = _jsPropertiesFields.Count == 1 ? new[] { rowValues } : (object[])rowValues;
                if (jsPropertiesObject != null)
                {
                    // All is used only to walk the list. The lambda always returns true, so every
                    // field is visited and paired with the value at its index.
                    _jsPropertiesFields.Select((v, index) => new { v, index })
                        .All(a =>
                        {
                            if (hl.JSProperties.ContainsKey("cp" + a.v))
                            {
                                hl.JSProperties["cp" + a.v] = jsPropertiesObject[a.index];
                            }
                            else
                            {
                                hl.JSProperties.Add("cp" + a.v, jsPropertiesObject[a.index]);
                            }

                            return true;
                        });
                }
            }
        }
    }
}
