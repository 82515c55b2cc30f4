/*
 * Lets the user browse the "ldm" schema as a tree that loads on demand, with a button edit, a list
 * box and a search popup declared next to it. The tree runs in virtual mode.
 * treLDM_VirtualModeCreateChildren supplies the EntityTreeView children of whichever node is being
 * expanded, and treLDM_VirtualModeNodeCreating turns each of them into a tree node with a key, a
 * leaf flag and column values. A custom callback from the client rebuilds the virtual tree so that
 * it is queried again from the top. EntityList and SourceLDM hold values that the page sets on the
 * control.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using DevExpress.Web.ASPxEditors;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.TM.Framework.DDL;
using DevExpress.Web.ASPxTreeList;

namespace TALLENEX.GalveVo.UI
{
    public class ctlAttributeFinder : BaseControl
    {
        #region Class Members
        private List<string> lst;
        private string SB;

        protected ASPxButtonEdit bedSource;
        protected ASPxListBox lstSource;
        protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popSearch;
        protected ASPxTreeList treLDM;

        public List<string> EntityList
        {
            get { return lst; }
            set { lst = value; }
        }

        public string SourceLDM
        {
            get { return SB; }
            set { SB = value; }
        }
        #endregion

        public override void InitControl()
        {
            base.InitControl();
        }

        #region Event Handlers
        /// <summary>
        /// Returns before parsing when the client sends an empty parameter. Otherwise
        /// CallbackHelper splits the string into a key/value dictionary, and the "srctxt" entry is
        /// read; the dictionary indexer throws KeyNotFoundException if that key is missing.
        /// </summary>
        protected void lstSource_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
                return;

            Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

            string str = parameters["srctxt"].ToString();
        }
        #endregion

        /// <summary>
        /// Builds one level of the tree. A null NodeObject means the tree is asking for its top
        /// level, and that maps to the "Schema" branch. Any other node is sorted by its ParentID: 0
        /// marks the schema root, whose children are entities. Anything else is treated as an
        /// entity, and its attributes come from HistoryHelper by its Field id.
        /// </summary>
        protected void treLDM_VirtualModeCreateChildren(object sender, TreeListVirtualModeCreateChildrenEventArgs e)
        {
            string eid;

            if (e.NodeObject == null)
            {
                eid = "Schema";
            }
            else
            {
                EntityTreeView eView = (EntityTreeView)e.NodeObject;
                eid = eView.FullFieldName.ToString();
                string fid = eView.FullFieldID.ToString();
            }

            List<EntityTreeView> children = new List<EntityTreeView>();

            // The root level returns the ldm node. Expanding it lists the schema's entities, and
            // expanding an entity lists its attributes.
            if (eid == "Schema")
            {
                EntityTreeView vRoot = new EntityTreeView();
                // ParentID 0 is the marker that the next expansion uses to recognise this node as
                // the schema root.
                vRoot.ParentID = 0;
                vRoot.Field = (long)Convert.ToInt32(SessionCommon.DdlManagerInstance.Schemas["ldm"].SchemaID);
                vRoot.FieldName = SessionCommon.DdlManagerInstance.Schemas["ldm"].SchemaName;
                vRoot.FieldLabel = SessionCommon.DdlManagerInstance.Schemas["ldm"].SchemaName;
                vRoot.FullFieldID = SessionCommon.DdlManagerInstance.Schemas["ldm"].SchemaID.ToString();
                vRoot.FullFieldName = SessionCommon.DdlManagerInstance.Schemas["ldm"].SchemaLabel;
                vRoot.NoofChildren = SessionCommon.DdlManagerInstance.Schemas["ldm"].Entities.Count();
                List<EntityTreeView> lst = new List<EntityTreeView>();
                lst.Add(vRoot);
                if (lst.Count > 0)
                {
                    lst.Sort(delegate(EntityTreeView a, EntityTreeView b)
                    {
                        return a.FieldLabel.CompareTo(b.FieldLabel);
                    });
                }
                children = lst;
            }
            else if (((EntityTreeView)e.NodeObject).ParentID == 0)
            {
                Schema ldm = SessionCommon.DdlManagerInstance.Schemas["ldm"];
                foreach (Entity entity in ldm.Entities)
                {
                    EntityTreeView vEntity = new EntityTreeView();
                    vEntity.ParentID = ldm.SchemaID;
                    vEntity.Field = entity.EntityID;
                    vEntity.FieldName = entity.EntityName;
                    vEntity.FieldLabel = entity.EntityLabel;
                    // FullFieldID is a dotted path; for example, schema 3 and entity 17 give
                    // "3.17".
                    vEntity.FullFieldID = ldm.SchemaID + "." + entity.EntityID;
                    vEntity.FullFieldName = entity.FullName;
                    // NoofChildren drives IsLeaf in VirtualModeNodeCreating, so an entity without
                    // attributes shows no expand button.
                    vEntity.NoofChildren = entity.Attributes.Count;
                    children.Add(vEntity);
                }
            }
            else
            {
                children = HistoryHelper.GetAttributesTreeView(((EntityTreeView)e.NodeObject).Field);
            }

            e.Children = children;
        }
        /// <summary>
        /// Field becomes the node key after a cast to int, and a node with zero children becomes a
        /// leaf. A missing Attribute shows as "Z" in the FieldType column, and a missing
        /// FullFieldName shows as "LDM".
        /// </summary>
        protected void treLDM_VirtualModeNodeCreating(object sender, DevExpress.Web.ASPxTreeList.TreeListVirtualModeNodeCreatingEventArgs e)
        {
            EntityTreeView eView = (EntityTreeView)e.NodeObject;
            e.NodeKeyValue = (int)eView.Field;
            e.IsLeaf = eView.NoofChildren == 0;
            e.SetNodeValue("FieldType", eView.Attribute == null ? "Z" : eView.Attribute);
            e.SetNodeValue("Field", eView.Field);
            e.SetNodeValue("FieldLabel", eView.FieldLabel);
            e.SetNodeValue("FullFieldID", eView.FullFieldID);
            e.SetNodeValue("FullFieldName", eView.FullFieldName == null ? "LDM" : eView.FullFieldName);
        }
        /// <summary>
        /// Every custom callback drops the cached virtual nodes, so the next render calls
        /// VirtualModeCreateChildren again, starting from the top.
        /// </summary>
        protected void treLDM_CustomCallback(object sender, DevExpress.Web.ASPxTreeList.TreeListCustomCallbackEventArgs e)
        {
            treLDM.RefreshVirtualTree();
        }
    }
}
