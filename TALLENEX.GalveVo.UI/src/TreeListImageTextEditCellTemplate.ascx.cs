/*
 * Builds the edit-mode tree-list cell for a node: a text box holding the node's name beside a
 * small 17-pixel button. The text box's client Init, KeyPress and LostFocus events call editor_
 * script functions and pass the tree list's client object. The DataBinding handler later finds the
 * button by its NodeKey-based ID and sets its tooltip. Below level 1 it also adds a client click
 * that cancels editing.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using DevExpress.Web.ASPxTreeList;
using DevExpress.Web.ASPxEditors;
using System.Web.UI.WebControls;

namespace TALLENEX.GalveVo.UI
{
    public class TreeListImageTextEditCellTemplate : ITemplate
    {
        public TreeListImageTextEditCellTemplate()
        {
        }

        public void InstantiateIn(Control container)
        {
            var templateContainer = (TreeListDataCellTemplateContainer)container;
            // Create required controls and add them to the template container
            templateContainer.DataBinding += templateContainer_DataBinding;

            using (var table = new HtmlTable { CellPadding = 0, CellSpacing = 0, Width = "100%" })
            {
                var row = new HtmlTableRow();
                var cell = new HtmlTableCell { ID = "VisName_EDTTC_" + templateContainer.NodeKey };

                var cellImage = new HtmlTableCell
                {
                    // Create image
                    ID = "VisName_EDTTCI_" + templateContainer.NodeKey
                };
                cellImage.Style.Add(HtmlTextWriterStyle.Width, "17px");

                var txtEditor = new ASPxTextBox
                {
                    ID = "txtVisName_EDT_" + templateContainer.NodeKey
                  , Width = Unit.Pixel(200)
                  , Text = string.IsNullOrEmpty(templateContainer.Text) ? "VisualizationName" : templateContainer.Text
                  , ClientSideEvents = {
                      Init = string.Format("function(s,e){{editor_Init(s,e,{0})}}"
                      , templateContainer.TreeList.ClientInstanceName)
                    , KeyPress = string.Format("function(s,e){{editor_KeyPress(s,e,{0})}}"
                      , templateContainer.TreeList.ClientInstanceName)
                    , LostFocus = string.Format("function(s,e){{editor_LostFocus(s,e,{0})}}"
                      , templateContainer.TreeList.ClientInstanceName)
                    }
                };

                var btnImage = new ASPxButton
                {
                    ID = "btnAddVis_EDT_" + templateContainer.NodeKey
                  , ClientInstanceName = "btnAddVis_EDT_" + templateContainer.NodeKey
                  , AutoPostBack = false
                  , Width = Unit.Pixel(17)
                  , Height = Unit.Pixel(17)
                  , ClientEnabled = true
                  , EnableTheming = false
                  , EnableDefaultAppearance = false
                  , UseSubmitBehavior = false
                  , Visible = true
                };
                cell.Controls.Add(txtEditor);
                cellImage.Controls.Add(btnImage);
                row.Cells.Add(cell);
                row.Cells.Add(cellImage);
                table.Rows.Add(row);
                templateContainer.Controls.Add(table);
            }
        }

        protected void templateContainer_DataBinding(object sender, EventArgs e)
        {
            var templateContainer = sender as TreeListDataCellTemplateContainer;
            var btnImage = (templateContainer.FindControl("btnAddVis_EDT_" + templateContainer.NodeKey) as ASPxButton);

            // Level 1 nodes get only a tooltip and no client click handler.
            if (templateContainer.Level == 1)
            {
                btnImage.ToolTip = "Cancel editing the current entity.";
            }
            else if (btnImage != null)
            {
                // The click script calls CancelEdit on the tree list's client object; with client
                // name tl it becomes function(s,e){tl.CancelEdit();}.
                btnImage.ToolTip = "Cancel.";
                // Attach the JS event handler
                btnImage.ClientSideEvents.Click = string.Format("function(s,e){{{0}.CancelEdit();}}"
                    , templateContainer.TreeList.ClientInstanceName);
            }
        }
    }
}
