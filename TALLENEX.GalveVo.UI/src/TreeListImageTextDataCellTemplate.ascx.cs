/*
 * Builds a tree-list data cell that shows the node's text next to a small 17-pixel button, for use
 * as a DevExpress cell template. InstantiateIn creates the layout and subscribes to the
 * container's DataBinding event. When binding happens, the handler finds the button by the same
 * NodeKey-based ID and sets its tooltip according to the node level. Level 1 nodes get
 * Level1Tooltip and all other levels get Level2Tooltip, with built-in add and remove texts used
 * when the matching property is empty.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using DevExpress.Web.ASPxTreeList;
using DevExpress.Web.ASPxEditors;
using System.Web.UI.WebControls;

namespace TALLENEX.GalveVo.UI
{
    public class TreeListImageTextDataCellTemplate : ITemplate
    {
        #region "members"

        /// <summary>
        /// Tooltip for buttons on level 1 nodes; an empty string selects the built-in add text.
        /// </summary>
        private string _level1Tooltip;
        private string _level2Tooltip;

        #endregion

        #region "properties"

        /// <summary>
        /// Gets or sets the Level1Tooltip.
        /// </summary>
        public string Level1Tooltip
        {
            get { return _level1Tooltip; }
            set
            {
                if (_level1Tooltip == value)
                {
                    return;
                }

                _level1Tooltip = value;
            }
        }

        /// <summary>
        /// Gets or sets the Level2Tooltip.
        /// </summary>
        public string Level2Tooltip
        {
            get { return _level2Tooltip; }
            set
            {
                if (_level2Tooltip == value)
                {
                    return;
                }

                _level2Tooltip = value;
            }
        }

        #endregion

        #region "constructors"

        public TreeListImageTextDataCellTemplate(string level1Tooltip, string level2Tooltip)
        {
            _level1Tooltip = level1Tooltip;
            _level2Tooltip = level2Tooltip;
        }

        public TreeListImageTextDataCellTemplate()
        {
            // Empty tooltips make the binding handler fall back to its default texts.
            _level1Tooltip = string.Empty;
            _level2Tooltip = string.Empty;
        }

        #endregion

        public void InstantiateIn(Control container)
        {
            var templateContainer = (TreeListDataCellTemplateContainer)container;
            // Create required controls and add them to the template container
            templateContainer.DataBinding += templateContainer_DataBinding;

            using (var table = new HtmlTable { CellPadding = 0, CellSpacing = 0, Width = "100%" })
            {
                var row = new HtmlTableRow();
                var cellText = new HtmlTableCell
                {
                    ID = "VisName_TC_" + templateContainer.NodeKey
                  , InnerText = templateContainer.Text
                };
                var cellImage = new HtmlTableCell
                {
                    // Create image
                    ID = "VisName_TCI_" + templateContainer.NodeKey
                };
                cellImage.Style.Add(HtmlTextWriterStyle.Width, "17px");
                var btnImage = new ASPxButton
                {
                    ID = "btnAddVis_" + templateContainer.NodeKey
                  , ClientInstanceName = "btnAddVis_" + templateContainer.NodeKey
                  , AutoPostBack = false
                  , Width = Unit.Pixel(17)
                  , Height = Unit.Pixel(17)
                  , ClientEnabled = true
                  , EnableTheming = false
                  , Cursor = "pointer"
                  , EnableDefaultAppearance = false
                  , UseSubmitBehavior = false
                  , Visible = true
                };
                cellImage.Controls.Add(btnImage);
                cellText.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
                row.Cells.Add(cellText);
                row.Cells.Add(cellImage);
                table.Rows.Add(row);
                templateContainer.Controls.Add(table);
            }
        }

        protected void templateContainer_DataBinding(object sender, EventArgs e)
        {
            var templateContainer = sender as TreeListDataCellTemplateContainer;
            // FindControl returns null when no control has this ID, and the check below handles
            // that case.
            var btnImage = (templateContainer.FindControl("btnAddVis_" + templateContainer.NodeKey) as ASPxButton);

            if (btnImage != null)
            {
                btnImage.Cursor = "pointer";
                if (templateContainer.Level == 1)
                {
                    // Only an empty string selects the default; a null tooltip is assigned as it
                    // is.
                    if (_level1Tooltip == string.Empty)
                    {
                        btnImage.ToolTip = "Add new visualization in the current entity.";
                    }
                    else
                    {
                        btnImage.ToolTip = _level1Tooltip;
                    }
                }
                else
                {
                    // Every level other than 1 uses the level 2 tooltip.
                    if (_level2Tooltip == string.Empty)
                    {
                        btnImage.ToolTip = "Remove this visualization from the current entity.";
                    }
                    else
                    {
                        btnImage.ToolTip = _level2Tooltip;
                    }
                }
            }
        }
    }
}
