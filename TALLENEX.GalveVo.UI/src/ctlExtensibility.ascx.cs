/*
 * Edits the metadata of a chosen schema. A tree (Tl) holds entities and their attribute groups,
 * and a grid (Gv) holds the attributes of whichever tree node has focus. The schema name is stored
 * in SessionCommon.ControlParams. It is copied into the select parameters of the tree, entity and
 * lookup data sources on every load and again on a "reload" callback. Grid edits are staged in
 * session state through GuiAttribute: LoadIntoSessionState fills that state from a node,
 * SaveIntoSessionState keeps it after each row update, and only a "Save" callback commits it.
 * Almost every handler finds its context from the tree's focused node, so the grid, its data
 * sources and the callbacks all follow the current tree focus.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.TM.Framework.DDL;
using DevExpress.Web.ASPxTreeList;
using System.Drawing;
using DevExpress.Web.Internal;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.Data;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using System.Collections;
using TALLENEX.TM.Framework.Metadata.Repository;

namespace TALLENEX.GalveVo.UI
{
    public class ctlExtensibility : BaseControl
    {
        protected ObjectDataSource dsSourceSchemasLDM;
        protected ObjectDataSource TreeObjDs;
        protected ObjectDataSource AtrObjDs;
        protected ObjectDataSource GrpObjDs;
        protected ObjectDataSource TypObjDs;
        protected ObjectDataSource LupObjDs;
        protected ObjectDataSource EntObjDs;
        protected DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel Rpnl;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel TlCbPnl;
        protected ASPxButton NewEntBtn;
        protected ASPxButton NewGrpBtn;
        protected ASPxButton btnClearRelId;
        protected ASPxButton ImportCsvBtn;
        protected ASPxButton SaveBtn;
        protected ASPxButton CancelBtn;
        protected ASPxLabel ASPxLabel24;
        protected ASPxComboBox cboSchema;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpLDM;
        protected ASPxTreeList Tl;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel GvCbPnl;
        protected ASPxGridView Gv;
        protected DevExpress.Web.ASPxCallback.ASPxCallback Cb;
        protected DevExpress.Web.ASPxLoadingPanel.ASPxLoadingPanel loadingPanel;
        protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl errpopup;
        protected DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl7;
        protected ASPxLabel errmessage;
        protected DevExpress.Web.ASPxMenu.ASPxPopupMenu popMenu;

        #region utilities
        /// <summary>
        /// Returns the Node bound to the tree node as its DataItem. The result is null for a null
        /// tree node, and the "as" cast also gives null when the item is not a Node.
        /// </summary>
        private static Node ConvertTreeListNodeIntoNode(TreeListNode treeListNode)
        {
            if (treeListNode != null)
                return treeListNode.DataItem as Node;

            return null;
        }

        /// <summary>
        /// Also reports the owning entity. That is the node itself when it is an entity; otherwise
        /// it is taken from the immediate parent tree node, so attribute groups are expected to sit
        /// one level below their entity.
        /// </summary>
        private static Node ConvertTreeListNodeIntoNode(TreeListNode treeListNode, out Node entityNode)
        {
            entityNode = null;

            var node = ConvertTreeListNodeIntoNode(treeListNode);
            if (node != null)
            {
                if (node.ContentType == Node.NodeType.Entity)
                    entityNode = node;
                else
                    entityNode = ConvertTreeListNodeIntoNode(treeListNode.ParentNode);
            }
            return node;
        }

        /// <summary>
        /// Looks up the live metadata object: an Entity for entity nodes, and an AttributeGroup for
        /// every other node type.
        /// </summary>
        private static IDDLObject ConvertTreeListNodeIntoDdlObject(TreeListNode treeListNode)
        {
            var node = ConvertTreeListNodeIntoNode(treeListNode);
            if (node == null)
                return null;

            if (node.ContentType == Node.NodeType.Entity)
                return SessionCommon.DdlManagerInstance.Get<Entity>(node.Id);

            return SessionCommon.DdlManagerInstance.Get<AttributeGroup>(node.Id);
        }
        #endregion

        /// <summary>
        /// Update and delete calls pass the focused node's type as "nodeType" so the data source
        /// method knows which kind of object it is changing. With no focused node, the parameter is
        /// left as it is.
        /// </summary>
        private void PassFocusedNodeToDataSource(ObjectDataSourceMethodEventArgs e)
        {
            var node = ConvertTreeListNodeIntoNode(Tl.FocusedNode);

            if (node == null)
                return;

            e.InputParameters["nodeType"] = node.ContentType;
        }
        #region control event handler
        public override void InitControl()
        {
            // Returns early when the page reports this tab as the one last loaded. Otherwise it
            // resets the combo box and the stored schema to "ldm" and clears the staged attribute
            // edits.
            if (((pagACInvest)this.Page).LastLoadedTabControl == BasePage.ControlTabType.Extensibility)
                { return;}
            cboSchema.SelectedIndex = 0;
            cboSchema.Text = "ldm";
            SessionCommon.ControlParams = "ldm";
            GuiAttribute.ClearSessionDictionary();
        }
        protected void Page_Init(object sender, EventArgs e)
        {

        }

        protected void Page_Load(object sender, EventArgs e)
        {
         
            // Reapplies the stored schema name on every load, so the tree, entity and lookup
            // sources query the schema last chosen through the reload callback.
            if (SessionCommon.ControlParams.Length > 0)
            {
                TreeObjDs.SelectParameters["schema"].DefaultValue = SessionCommon.ControlParams.ToString();
                EntObjDs.SelectParameters["schemaName"].DefaultValue = SessionCommon.ControlParams.ToString();
                LupObjDs.SelectParameters["schemaName"].DefaultValue = SessionCommon.ControlParams.ToString();
            }
            // Expanding everything also makes every node count as visible, which
            // Tl_CustomJSProperties relies on to send data for all nodes.
            Tl.ExpandAll();
        }
        #region Data Source
        protected void TreeObjDs_Updating(object sender, ObjectDataSourceMethodEventArgs e)
        {
            PassFocusedNodeToDataSource(e);
        }

        protected void TreeObjDs_Deleting(object sender, ObjectDataSourceMethodEventArgs e)
        {
            PassFocusedNodeToDataSource(e);
        }

        protected void TreeObjDs_Inserting(object sender, ObjectDataSourceMethodEventArgs e)
        {
            // A new tree node is inserted into the schema that the combo box currently shows.
            e.InputParameters["schemaName"] = cboSchema.Text;
        }

        /// <summary>
        /// Attribute groups are listed for the entity that owns the focused node. With no focused
        /// node, the select parameters keep their defaults.
        /// </summary>
        protected void GrpObjDs_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            Node entityNode;

            ConvertTreeListNodeIntoNode(Tl.FocusedNode, out entityNode);

            if (entityNode == null)
                return;

            e.InputParameters["ddlObjectManager"] = SessionCommon.DdlManagerInstance;
            e.InputParameters["entityId"] = entityNode.Id;
        }
        #endregion
        #region callback from control
        /// <summary>
        /// Reports "-1" unless a branch finishes, and "0" on success; when nothing is focused, no
        /// result is set. "Cancel" throws away staged edits by reloading them from the node. "Save"
        /// needs a non-empty schema name: it commits, reloads the session state, and invalidates
        /// the metadata cache entry so that later reads see the change. Any other parameter leaves
        /// "-1".
        /// </summary>
        protected void Cb_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            var node = ConvertTreeListNodeIntoNode(Tl.FocusedNode);

            if (node == null)
                return;

            e.Result = "-1";

            if (e.Parameter == "Cancel")
            {
                GuiAttribute.LoadIntoSessionState(node);
                Gv.DataBind();

                e.Result = "0";
                return;
            }

            if (e.Parameter == "Save" && cboSchema.Text != "")
            {
                GuiAttribute.CommitFromSessionState(node, cboSchema.Text); 
                GuiAttribute.LoadIntoSessionState(node);
                TALLENEX.GalveVo.Presentation.Helpers.Common.InvalidateCache("MetaDataDependencyCacheKey");

                Gv.DataBind();

                e.Result = "0";
            }
        }

        /// <summary>
        /// Checks the parameter keys in order (reload, newEntity, newAttributeGroup, showhide,
        /// loadattributes), and the first key found wins.
        /// </summary>
        protected void TlCbPnl_Callback(object source, CallbackEventArgsBase e)
        {
            var parameters = CallbackHelper.GetParameters(e.Parameter);

            if (parameters.ContainsKey("reload"))
            {
                SessionCommon.ControlParams = cboSchema.Text;
                TreeObjDs.SelectParameters["schema"].DefaultValue = cboSchema.Text;
                EntObjDs.SelectParameters["schemaName"].DefaultValue = cboSchema.Text;
                LupObjDs.SelectParameters["schemaName"].DefaultValue = cboSchema.Text;

                // Loading null resets the staged attributes so that no grid rows remain from the
                // previous schema.
                GuiAttribute.LoadIntoSessionState(null);
                Gv.DataBind();
                Tl.ExpandAll();
                return;
            }

            if (parameters.ContainsKey("newEntity"))
            {
                // An empty parent key starts the new node at the root, which is where entities are
                // placed.
                Tl.StartEditNewNode(string.Empty);
                return;
            }

            if (parameters.ContainsKey("newAttributeGroup"))
            {
                Node entityNode;

                ConvertTreeListNodeIntoNode(Tl.FocusedNode, out entityNode);

                if (entityNode != null)
                {
                    // The new group uses the owning entity's id as its parent key, even when an
                    // attribute group is focused. Without an entity nothing is started.
                    Tl.StartEditNewNode(entityNode.Id.ToString());
                    return;
                }
            }
            else if (parameters.ContainsKey("showhide"))
            {
                // The id is tried first as an Entity and then as an AttributeGroup. For example,
                // showhide=42 with entity 42 enabled sets Enabled to false and stores the state
                // through GuiEntity.SetEntityState(42, false). The tree is then rebound, the
                // staged attributes for that id are dropped, and the grid is reloaded.
                long Id = Convert.ToInt64(parameters["showhide"]);
                Entity entity = SessionCommon.DdlManagerInstance.Get<Entity>(Id);
                if (entity == null)
                {
                    AttributeGroup ag = SessionCommon.DdlManagerInstance.Get<AttributeGroup>(Id);
                    if (ag != null)
                    {
                        ag.Enabled = ! ag.Enabled;
                        GuiAttributeGroup.SetEntityState(ag.ID, ag.Enabled);
                        Tl.DataBind();
                        GuiAttribute.ClearSessionDictionaryItem(Id);
                        LoadAttributesIntoGrid();
                    }
                }
                else
                {                    
                    entity.Enabled = !entity.Enabled;
                    GuiEntity.SetEntityState(Id, entity.Enabled);
                    Tl.DataBind();
                    GuiAttribute.ClearSessionDictionaryItem(Id);
                    LoadAttributesIntoGrid();
                }
            }
            else if (parameters.ContainsKey("loadattributes"))
            {
                LoadAttributesIntoGrid();
            }
                
        }
        #endregion

        #region TreeList event handler
        protected void Tl_CustomErrorText(object sender, TreeListCustomErrorTextEventArgs e)
        {
            // Shows the inner exception's message when there is one, and the outer message
            // otherwise.
            e.ErrorText = e.Exception.InnerException == null ? e.Exception.Message : e.Exception.InnerException.Message;
        }

        /// <summary>
        /// Built-in objects are drawn in gray and user objects in black. Disabled entities and
        /// attribute groups are shown in italics.
        /// </summary>
        protected void Tl_HtmlDataCellPrepared(object sender, TreeListHtmlDataCellEventArgs e)
        {
            var ddlObject = ConvertTreeListNodeIntoDdlObject(Tl.FindNodeByKeyValue(e.NodeKey));
            if (ddlObject == null)
                return;

            e.Cell.ForeColor = ddlObject.IsUserObject ? Color.Black : Color.Gray;

            if (e.NodeKey == null)
                return;

            var node = ConvertTreeListNodeIntoNode(Tl.FindNodeByKeyValue(e.NodeKey));
            if (node == null)
                return;

            if (node.ContentType == Node.NodeType.AttributeGroup)
            {
                var attributeGroup = SessionCommon.DdlManagerInstance.Get<AttributeGroup>(node.Id);
                e.Cell.Font.Italic = (!attributeGroup.Enabled);
            }
            else
            {
                var entity = SessionCommon.DdlManagerInstance.Get<Entity>(node.Id);
                e.Cell.Font.Italic = !entity.Enabled;
            }
        }

        protected void Tl_InitNewNode(object sender, ASPxDataInitNewRowEventArgs e)
        {
            e.NewValues["Text"] = "(new)";
        }

        protected void Tl_CellEditorInitialize(object sender, TreeListColumnEditorEventArgs e)
        {
            e.Editor.Focus();
        }

        /// <summary>
        /// Sends cpData to the client, keyed by node key. Each entry maps the first two column
        /// indexes to the node's Text and ContentType. Key 2 holds whether an entity is a user
        /// object, and it is always True for attribute groups.
        /// </summary>
        protected void Tl_CustomJSProperties(object sender, TreeListCustomJSPropertiesEventArgs e)
        {
            Hashtable cpData = new Hashtable();
            string[] colNames = { "Text", "ContentType", "IsUserObject" };

            foreach (TreeListNode node in Tl.GetVisibleNodes())
            {
                Hashtable h = new Hashtable();
                h[Tl.Columns[0].Index] = node[colNames[0]];
                h[Tl.Columns[1].Index] = node[colNames[1]];

                Node nod = ConvertTreeListNodeIntoNode(Tl.FindNodeByKeyValue(node.Key));
                if (nod.ContentType == Node.NodeType.Entity)
                {
                    Entity entity = SessionCommon.DdlManagerInstance.Get<Entity>(nod.Id);
                    h[2] = entity.IsUserObject ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
                }
                else
                    h[2] = DevExpress.Utils.DefaultBoolean.True;

                cpData[node.Key] = h;
            }

            e.Properties["cpData"] = cpData;
        }
        #endregion
        #endregion
        #region GridView
        protected void GvCbPnl_Callback(object source, CallbackEventArgsBase e)
        {
            if (e.Parameter == "ClearRelatedId")
            {
                // When several rows are selected, only the last selected id has its related id
                // cleared.
                List<object> selectedIds = Gv.GetSelectedFieldValues("Id");
                if (selectedIds.Count > 0)
                {
                    GuiAttribute.ClearRelatedId(Convert.ToInt64(selectedIds[selectedIds.Count - 1]));
                    Gv.DataBind();
                }
            }
        }

        /// <summary>
        /// Fills the grid for the focused node. With no focus the grid is hidden. When the node and
        /// its owning entity are the same object, an entity is focused and the caption names only
        /// the entity; for a group, the caption names both. The edit buttons follow the grid's
        /// Enabled state.
        /// </summary>
        protected void LoadAttributesIntoGrid()
        {
            Node node, parentNode;

            node = ConvertTreeListNodeIntoNode(Tl.FocusedNode, out parentNode);

            if (node == null)
            {
                Gv.Visible = false;
                return;
            }

            GuiAttribute.LoadIntoSessionState(node);

            if (node == parentNode)
            {
                Gv.Caption = string.Format("Entity: {0} - Fields", node.Text);
            }
            else
            {
                Gv.Caption = string.Format("Entity: {0} - Field Group: {1} - Fields", parentNode.Text, node.Text);
            }

            Gv.Visible = true;
            Gv.DataBind();

            btnClearRelId.Enabled = this.Gv.Enabled;
            SaveBtn.Enabled = this.Gv.Enabled;
            CancelBtn.Enabled = this.Gv.Enabled;
        }

        protected void Gv_CustomErrorText(object sender, ASPxGridViewCustomErrorTextEventArgs e)
        {
            e.ErrorText = e.Exception.InnerException == null ? e.Exception.Message : e.Exception.InnerException.Message;
        }

        /// <summary>
        /// New rows start with the label "(new field)". When an attribute group is focused, the row
        /// is also preset to that group. Under an entity, AttributeGroupId is left unset.
        /// </summary>
        protected void Gv_InitNewRow(object sender, ASPxDataInitNewRowEventArgs e)
        {
            var node = ConvertTreeListNodeIntoNode(Tl.FocusedNode);

            e.NewValues["Label"] = "(new field)";

            if (node != null && node.ContentType == Node.NodeType.AttributeGroup)
            {
                e.NewValues["AttributeGroupId"] = node.Id;
            }
        }

        /// <summary>
        /// A Label can be edited on the client only for user-defined attributes. The data type
        /// combo box is bound to TypObjDs with long ID values and can be changed only on new
        /// attributes.
        /// </summary>
        protected void Gv_CellEditorInitialize(object sender, ASPxGridViewEditorEventArgs e)
        {
            if (e.Column.FieldName == "Label")
            {
                var attr = Gv.GetRow(e.VisibleIndex) as GuiAttribute;

                if (attr == null)
                    return;

                var tbox = (ASPxTextBox)e.Editor;

                tbox.ClientEnabled = attr.IsUserObject;
            }

            if (e.Column.FieldName == "DataTypeId")
            {
                GuiAttribute attr = Gv.GetRow(e.VisibleIndex) as GuiAttribute;

                if (attr == null)
                    return;

                ASPxComboBox cbox = (ASPxComboBox)e.Editor;
                cbox.DataSourceID = "TypObjDs";
                cbox.TextField = "Name";
                cbox.ValueField = "ID";
                cbox.ValueType = typeof(long);
                cbox.DataBind();

                cbox.ClientEnabled = attr.IsNew;
            }
        }

        /// <summary>
        /// After each grid update, the edited rows are kept in session state for the focused node
        /// and the data source is selected again. Nothing is persisted until the "Save" callback.
        /// </summary>
        protected void AtrObjDs_Updated(object sender, ObjectDataSourceStatusEventArgs e)
        {
            var node = ConvertTreeListNodeIntoNode(Tl.FocusedNode);

            GuiAttribute.SaveIntoSessionState(node);
            AtrObjDs.Select();
        }

        /// <summary>
        /// Only user-defined attributes get a Delete button.
        /// </summary>
        protected void Gv_CommandButtonInitialize(object sender, ASPxGridViewCommandButtonEventArgs e)
        {
            if (e.ButtonType == ColumnCommandButtonType.Delete)
            {
                GuiAttribute attr = Gv.GetRow(e.VisibleIndex) as GuiAttribute;

                if (attr == null)
                    return;

                e.Visible = attr.IsUserObject;
            }
        }

        protected void GV_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
        {
            if (e.DataColumn == null)
                return;

            // Labels that contain the text "hidden" are shown in italics.
            if (e.DataColumn.FieldName == "Label" && e.CellValue.ToString().Contains("hidden"))
            {
                e.Cell.Font.Italic = true;
            }
        }
        #endregion

        protected void Gv_BeforePerformDataSelect(object sender, EventArgs e)
        {
            // With no focused node, the staged state is reset to null before the grid selects its
            // rows.
            if (Tl.FocusedNode == null)
            {
                GuiAttribute.LoadIntoSessionState(null);
            }
        }
    }
}
