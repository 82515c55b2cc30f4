/*
 * Lets the user pick fields in a source tree (SrcTl) and a destination tree (LdmTl), held in the
 * navSearch groups, and shows the mapping rules for that selection in MapDtlGv. An Apply callback
 * limits which nodes are selectable and gathers the FullFieldName of each selected node from both
 * trees. It then asks MappingHelper for the rules and stores them in Session["grdMappingSource"],
 * from which MapDtlGv_BeforePerformDataSelect binds the grid. Delete removes the selected rules
 * and reruns the same apply path. InitControl raises Session["FirstLoad"] so that Page_Load
 * configures and expands the trees once per activation of the tab.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Presentation.Helpers;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxTreeList;
using TALLENEX.GalveVo.Framework.ContractModel.Mapping;
using DevExpress.Web.ASPxEditors;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlMappingReview : BaseControl
    {
        /// <summary>
        /// Filled lazily by GetSourceTree, so the navSearch lookup runs once per control instance.
        /// </summary>
        private ASPxTreeList _sourceTree;
        private ASPxTreeList _destinationTree;
        #region Constructor
        public ctlMappingReview()
        {
        }

        /// <summary>
        /// Resets the preview and grid entries in session and stores param under paramMapId.
        /// </summary>
        public ctlMappingReview(string param)
        {
            Session["PreviewSource"] = null;
            Session["GridSource"] = null;
            Session["paramMapId"] = param;
        }
        #endregion

        #region overrides

        public override void InitControl()
        {
            base.InitControl();

            // this checks if the control is already loaded, useful for 
            //       server side control proces like IEEditFix() not to fire up when the control is not the
            //       active one
            if (((pagACInvest)this.Page).LastLoadedTabControl == BasePage.ControlTabType.MappingReview) return;
            // Reached only when another tab was loaded last, so the metadata cache is invalidated
            // and FirstLoad is raised just when switching to this tab; Page_Load then does its
            // one-time tree setup.
            Common.InvalidateCache("MetaDataDependencyCacheKey");
            Session["FirstLoad"] = true;
        }
        #endregion

        #region user methods

        #region mapping specific


        /// <summary>
        /// Finds SrcTl in the first navSearch group on first use and reuses it afterwards; when the
        /// group holds no SrcTl the result is null, which GetSourceList accepts.
        /// </summary>
        private ASPxTreeList GetSourceTree()
        {
            if (_sourceTree == null)
            {
                _sourceTree = (ASPxTreeList)this.navSearch.Groups[0].FindControl("SrcTl");
            }
            return _sourceTree;
        }

        private ASPxTreeList GetDestinationTree()
        {
            if (_destinationTree == null)
            {
                _destinationTree = (ASPxTreeList)this.navSearch.Groups[1].FindControl("LdmTl");
            }
            return _destinationTree;
        }

        /// <summary>
        /// Selection rules are reapplied to both trees, then their selected field names are read
        /// and passed on to rebuild the grid.
        /// </summary>
        private void ApplyMapping()
        {
            var srcTree = GetSourceTree();
            var ldmTree = GetDestinationTree();
            SetNodeSelectionSettings(srcTree);
            SetNodeSelectionSettings(ldmTree);
            var sourceList = GetSourceList(srcTree);
            var destList = GetDestinationList(ldmTree);
            UpdateGridData(sourceList, destList);
        }

        /// <summary>
        /// The rules are kept in session because MapDtlGv_BeforePerformDataSelect reads them from
        /// there on this bind and on later binds; selection is cleared after binding so no row
        /// stays selected from the previous rule set.
        /// </summary>
        private void UpdateGridData(List<string> srcList, List<string> destList)
        {
            Session["grdMappingSource"] = new MappingHelper().GetRules(srcList, destList);
            MapDtlGv.DataBind();
            MapDtlGv.Selection.UnselectAll();
        }

        /// <summary>
        /// Returns null, not an empty list, when the tree is missing or nothing is selected.
        /// Selected nodes whose FullFieldName is empty are skipped, so two selected nodes with
        /// values "A.x" and "" give ["A.x"].
        /// </summary>
        private List<string> GetSourceList(ASPxTreeList sourceTree)
        {
            if (sourceTree == null)
            {
                return null;
            }
            var nodes = sourceTree.GetSelectedNodes();
            if (nodes.Count <= 0)
            {
                return null;
            }
            var sourceList = new List<string>();
            nodes.ForEach(n =>
            {
                var fullFieldName = n.GetValue("FullFieldName").ToString();
                if (!string.IsNullOrEmpty(fullFieldName))
                {
                    sourceList.Add(fullFieldName);
                }
            });

            return sourceList;
        }

        /// <summary>
        /// Returns an empty list when the tree is missing; otherwise the selected nodes below
        /// the root are collected.
        /// </summary>
        private List<string> GetDestinationList(ASPxTreeList destinationTree)
        {
            // Unlike GetSourceList, empty FullFieldName values are kept, and a tree with nothing
            // selected yields an empty list rather than null.
            var ret = new List<string>();
            if (destinationTree == null)
            {
                return ret;
            }
            // The iterator walks the tree starting from the root node; Current becomes null once
            // every node has been visited.
            var enumerator = new TreeListNodeIterator(destinationTree.RootNode);
            while (enumerator.Current != null)
            {
                if (enumerator.Current.Selected)
                {
                    ret.Add(enumerator.Current.GetValue("FullFieldName").ToString());
                }
                enumerator.GetNext();
            }
            return ret;
        }

        private void DeleteMappings()
        {
            // Each selected row's VersionId is used below as the grid key to look up that row's
            // MasterRuleId; the foreach cast needs these values to be boxed ints.
            var rowList = MapDtlGv.GetSelectedFieldValues(new[] { "VersionId" });

            if (rowList.Count > 0)
            {
                foreach (int i in rowList)
                {
                    var helper = new MappingHelper();
                    var masterRuleId = Convert.ToInt32(MapDtlGv.GetRowValuesByKeyValue(i, new[] { "MasterRuleId" }).ToString());
                    helper.DeleteMapById(Convert.ToInt32(masterRuleId));
                }
            }
            // Runs even when nothing was deleted, refreshing the grid from whatever is still
            // selected in the trees.
            ApplyMapping();
        }
        #endregion
        #region search specific
        private void Search(bool isLdm, string textSought)
        {
            // Source searches pass each selected node's FullFieldName, destination searches its
            // FieldLabel.
            var tree = (ASPxTreeList)(isLdm ? navSearch.Groups[1].FindControl("LdmTl") : navSearch.Groups[0].FindControl("SrcTl"));
            var nodes = new List<string>();

            // When the root node itself is selected, no names are collected and the helpers
            // receive an empty node list.
            if (!tree.RootNode.Selected)
            {
                var enumerator = new TreeListNodeIterator(tree.RootNode);
                while (enumerator.Current != null)
                {
                    if (enumerator.Current.Selected)
                    {
                        if (!isLdm) nodes.Add(enumerator.Current.GetValue("FullFieldName").ToString());
                        else nodes.Add(enumerator.Current.GetValue("FieldLabel").ToString());
                    }
                    enumerator.GetNext();
                }
            }
            var list = isLdm ? LdmLst : SrcLst;
            list.DataSource = isLdm ?
                MetadataHelper.GetDestinationAttributeList(textSought, nodes, false) :
                MetadataHelper.GetSourceAttributeList(textSought, nodes);
            list.DataBind();
        }
        #endregion

        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            // The cast needs FirstLoad to have been set, normally by InitControl; clearing it
            // afterwards makes later postbacks on the same tab skip this setup.
            if ((bool)Session["FirstLoad"])
            {
                var ldmTl = (ASPxTreeList)this.navSearch.Groups[1].FindControl("LdmTl");
                SetNodeSelectionSettings(ldmTl);

                var srcTl = (ASPxTreeList)this.navSearch.Groups[0].FindControl("SrcTl");
                SetNodeSelectionSettings(srcTl);
                ldmTl.ExpandToLevel(1);
                srcTl.ExpandToLevel(1);
                Session["FirstLoad"] = false;
            }
        }

        /// <summary>
        /// Walks every node and allows selection only on level-2 nodes for both known tree IDs, so
        /// a level-1 group node and a level-3 node become unselectable while a level-2 node stays
        /// selectable. Trees with any other ID are left unchanged.
        /// </summary>
        private static void SetNodeSelectionSettings(ASPxTreeList ldmTl)
        {
            var nodeIterator = ldmTl.CreateNodeIterator();
            while (true)
            {
                var node = nodeIterator.GetNext();

                if (node == null)
                {
                    break;
                }
                switch (ldmTl.ID.ToString())
                {
                    case "LdmTl":
                        node.AllowSelect = node.Level == 2;
                        break;
                    case "SrcTl":
                        node.AllowSelect = node.Level == 2;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// A looser rule than SetNodeSelectionSettings: after data binding only level-1 nodes are
        /// blocked, so level-2 and deeper nodes stay selectable until SetNodeSelectionSettings runs
        /// again.
        /// </summary>
        protected void SrcTl_DataBound(object sender, EventArgs e)
        {
            var treeList = (ASPxTreeList)sender;
            var nodeIterator = treeList.CreateNodeIterator();
            while (true)
            {
                var node = nodeIterator.GetNext();

                if (node == null)
                {
                    break;
                }

                if (node.Level == 1)
                {
                    node.AllowSelect = false;
                }
                else
                {
                    node.AllowSelect = true;
                }
            }
        }
        protected void cbpSource_CallBack(object source, CallbackEventArgsBase e)
        {

        }

        #region Callback
        protected void MainCbPnl_CallBack(object source, CallbackEventArgsBase e)
        {
            var parameters = CallbackHelper.GetParameters(e.Parameter);
            // Clear Mapping
            if (parameters.ContainsKey("Clear"))
            {
                ((ASPxTreeList)this.navSearch.Groups[1].FindControl("LdmTl")).UnselectAll();
                ((ASPxTreeList)this.navSearch.Groups[0].FindControl("SrcTl")).UnselectAll();

                // This Clear resets selections only; the rules kept in Session["grdMappingSource"]
                // stay, so the grid can still show them on its next bind.
                this.MapDtlGv.Selection.UnselectAll();
                this.MapDtlGv.FocusedRowIndex = -1;
            }
        }

        protected void MapDtlCbPnl_Callback(object source, CallbackEventArgsBase e)
        {
            // The keys are checked one after another rather than as alternatives, so a parameter
            // set holding both Apply and Clear fills the grid and then empties it.
            var parameters = CallbackHelper.GetParameters(e.Parameter);

            // Apply Mapping
            if (parameters.ContainsKey("Apply"))
            {
                ApplyMapping();
            }

            // Clear Mapping Grid
            if (parameters.ContainsKey("Clear"))
            {
                this.MapDtlGv.Selection.UnselectAll();
                this.MapDtlGv.FocusedRowIndex = -1;
                // With the session entry set to null, BeforePerformDataSelect returns on this bind
                // without assigning a data source.
                Session["grdMappingSource"] = null;
                this.MapDtlGv.DataBind();
            }

            // Delete Mapping
            if (parameters.ContainsKey("Delete"))
            {
                DeleteMappings();
            }
        }

        /// <summary>
        /// Supplies the grid's data from session on each data selection. When the entry is missing,
        /// the current DataSource is left as it is; if the entry holds anything other than a
        /// List&lt;MappingRuleUI&gt;, the grid gets null.
        /// </summary>
        protected void MapDtlGv_BeforePerformDataSelect(object sender, EventArgs e)
        {
            if (Session["grdMappingSource"] == null)
            {
                return;
            }
            var gridView = sender as ASPxGridView;
            if (gridView != null)
            {
                gridView.DataSource = Session["grdMappingSource"] as List<MappingRuleUI>;
            }
        }

        protected void LdmLst_Callback(object source, CallbackEventArgsBase e)
        {
            // The callback parameter is used as the search text for the destination tree.
            Search(true, e.Parameter);
        }

        protected void SrcLst_Callback(object source, CallbackEventArgsBase e)
        {
            Search(false, e.Parameter);
        }
        #endregion
    }
}
