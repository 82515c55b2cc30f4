/*
 * Backs a popup for editing an exception rule's message, severity and attribute list. On the first
 * request it copies query values into the hidden field, fills the severity combo, and, when "proc"
 * is given, restores an earlier message, severity and attributes from a semicolon-separated value.
 * It uses two trees: the source tree in navbar group 0 and the LDM tree inside the callback panel
 * cbpLDM in group 1. The list-box search callbacks keep the last dotted segment of the typed text,
 * collect Entity node keys from the matching tree, and bind the list to the attributes
 * `MetadataHelper` returns. A separate callback panel appends items to the attribute list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using TALLENEX.GalveVo.Distribution;
using System.Xml.Serialization;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxCallback;
using DevExpress.Web.ASPxTreeList;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Framework;
using TALLENEX.GalveVo.Framework.ContractModel;

namespace TALLENEX.GalveVo.UI
{
    public partial class popExceptionDetail : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // This is true only on the first request, so postbacks and callbacks keep the state
            // restored from view state.
            if (!this.Page.IsPostBack && !this.Page.IsCallback)
            {
                #region Setup Parameters

                if (Request.QueryString["par"] != null)
                {
                    hidControls.Set("parentid", Request.QueryString["par"]);
                }

                if (Request.QueryString["rule"] != null)
                {
                    hidControls.Set("ruleid", Request.QueryString["rule"]);
                }

                if (Request.QueryString["rt"] != null)
                {
                    hidControls.Set("ruletype", Request.QueryString["rt"]);
                }

                if (Request.QueryString["exist"] != null)
                {
                    hidControls.Set("subruleid", Request.QueryString["exist"]);
                }

                // The value is stored only when "existval" is present and "exist" is not "0"; when
                // "exist" is missing, the null compares unequal to "0" and the value is still
                // stored.
                if (Request.QueryString["existval"] != null && Request.QueryString["exist"] != "0")
                {
                    hidControls.Set("subrulevalue", Request.QueryString["existval"]);
                }

                if (Request.QueryString["else"] != null)
                {
                    hidControls.Set("elsedefault", Request.QueryString["else"]);
                }

                #endregion

                #region Setup Severity

                // Each item shows the severity Name and carries its Id as the value, which the
                // restore step below looks up.
                cboSeverity.Items.AddRange(ExceptionHelper.ListAllSeverities(true).Select(v => new ListEditItem { Text = v.Name, Value = v.Id }).ToList());

                #endregion

                ((ASPxTreeList)navbarColValueSelectOptions.Groups[1].FindControl("cbpLDM").FindControl("treLDM")).ExpandToLevel(1);

                #region Load from session

                // Restoring happens only when "proc" is given and a subrulevalue was stored above.
                if (Request.QueryString["proc"] != null)
                {
                    hidControls.Set("proc", Request.QueryString["proc"]);

                    if (hidControls.Contains("subrulevalue"))
                    {
                        // Layout after splitting: index 0 is the message, 1 the severity value, 2
                        // is not read, and 3 onward are attributes. For example, "Bad
                        // value;2;x;Name;Code" restores the message "Bad value", severity "2" and
                        // the attributes Name and Code.
                        string[] subRuleValueVals = hidControls.Get("subrulevalue").ToString().Split(';');

                        // The severity is selected only when the second part is non-empty and
                        // matches an item value; otherwise the combo keeps its default.
                        if (subRuleValueVals.Length > 1 && (subRuleValueVals[1] ?? "") != "" && cboSeverity.Items.FindByValue(subRuleValueVals[1]) != null)
                        {
                            cboSeverity.SelectedIndex = cboSeverity.Items.FindByValue(subRuleValueVals[1]).Index;
                        }

                        // Without any ';' the split returns one element equal to the whole string,
                        // so such a value leaves the message empty. When the message is set, %27
                        // is first turned back into an apostrophe.
                        if (subRuleValueVals[0] != hidControls.Get("subrulevalue").ToString())
                        {
                            // the stored value carries the message and the severity in addition
                            subRuleValueVals[0] = subRuleValueVals[0].Replace("%27", "'");
                            txtMessage.Text = subRuleValueVals[0];
                        }

                        // When restoring, both trees are expanded fully rather than to level 1 as
                        // above; the null checks skip a tree that `FindControl` does not return.
                        ASPxTreeList ldmTree =
                            (ASPxTreeList)navbarColValueSelectOptions.Groups[1].FindControl("cbpLDM").FindControl("treLDM");
                        if (ldmTree != null)
                        {
                            ldmTree.ExpandAll();
                        }

                        ldmTree = (ASPxTreeList)navbarColValueSelectOptions.Groups[0].FindControl("treSource");
                        if (ldmTree != null)
                        {
                            ldmTree.ExpandAll();
                        }

                        // Only entries from index 3 onward are added, and empty ones such as those
                        // from a trailing ';' are skipped.
                        for (int i = 0; i < subRuleValueVals.Count(); i++)
                        {
                            if (i > 2)
                            {
                                if ((subRuleValueVals[i] ?? "") != "")
                                {
                                    lstAttributes.Items.Add(subRuleValueVals[i]);
                                }
                            }
                        }
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Only the tree captioned "SOURCE" is changed. The iterator visits every node, and only
        /// leaves whose FieldType is not "Schema" can be selected, so parents and schema nodes
        /// cannot be picked.
        /// </summary>
        protected void tree_DataBound(object sender, EventArgs e)
        {
            ASPxTreeList tree = (ASPxTreeList)sender;

            if (tree.Caption == "SOURCE")
            {
                TreeListNodeIterator iterator = tree.CreateNodeIterator();

                while (iterator.Current != null)
                {
                    TreeListNode node = iterator.Current;

                    if (!node.HasChildren && iterator.Current.GetValue("FieldType").ToString() != "Schema")
                    {
                        node.AllowSelect = true;
                    }
                    else
                    {
                        node.AllowSelect = false;
                    }

                    iterator.GetNext();
                }
            }
        }

        #region Get Source data

        protected void lstSource_Callback(object source, CallbackEventArgsBase e)
        {
            // An empty parameter returns without binding; otherwise "srctxt" must be among the
            // parsed parameters.
            if (e.Parameter.Length == 0)
            {
                return;
            }

            var callParams = CallbackHelper.GetParameters(e.Parameter);

            string search = callParams["srctxt"].ToString();

            this.doSourceSearch((ASPxListBox)source, search);
        }

        /// <summary>
        /// A dotted search keeps only its last segment; for example, "Customer.Address.City"
        /// searches "City". Keys of selected Entity nodes in the source tree are passed with an
        /// empty attribute list and false to `MetadataHelper.GetListAttributesById`, and the list
        /// is bound to the result.
        /// </summary>
        protected void doSourceSearch(ASPxListBox lst, string search)
        {
            if (!string.IsNullOrEmpty(search))
            {
                var searchStrings = search.Split('.');
                search = searchStrings[searchStrings.Length - 1];
            }

            List<long> selNodesKeys = new List<long>();
            List<long> ldmEntities = new List<long>();
            List<long> ldmAttributes = new List<long>();

            ASPxTreeList tree = (ASPxTreeList)navbarColValueSelectOptions.Groups[0].FindControl("treSource");

            TreeListNodeIterator selectedNodes = new TreeListNodeIterator(tree.RootNode);

            while (selectedNodes.Current != null)
            {
                if (selectedNodes.Current.Selected && selectedNodes.Current.Level > 0) // exclude root
                {
                    string nodeType = selectedNodes.Current.GetValue("FieldType").ToString();
                    long nodeKey = Convert.ToInt64(selectedNodes.Current.Key);

                    if (nodeType == "Entity")
                    {
                        selNodesKeys.Add(nodeKey);
                    }
                }

                selectedNodes.GetNext();
            }

            lst.DataSource = MetadataHelper.GetListAttributesById(search, selNodesKeys, ldmAttributes, false);
            lst.DataBind();
        }

        #endregion

        #region Get Destination data

        /// <summary>
        /// Same flow as `lstSource_Callback`, but it reads "desttxt" and searches the LDM tree.
        /// </summary>
        protected void lstDestination_Callback(object source, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
            {
                return;
            }

            var callParams = CallbackHelper.GetParameters(e.Parameter);

            string search = callParams["desttxt"].ToString();

            this.doLdmSearch((ASPxListBox)source, search);

        }

        /// <summary>
        /// Unlike the source search, no selection in the LDM tree means every Entity node counts,
        /// nodes without a FieldType are skipped, and the root level is not excluded.
        /// </summary>
        protected void doLdmSearch(ASPxListBox lst, string search)
        {
            if (!string.IsNullOrEmpty(search))
            {
                var searchStrings = search.Split('.');
                search = searchStrings[searchStrings.Length - 1];
            }

            List<long> selNodesKeys = new List<long>();
            List<long> ldmEntities = new List<long>();
            List<long> ldmAttributes = new List<long>();

            ASPxTreeList tree = (ASPxTreeList)navbarColValueSelectOptions.Groups[1].FindControl("cbpLDM").FindControl("treLDM");

            bool none = (tree.SelectionCount == 0);

            TreeListNodeIterator selectedNodes = new TreeListNodeIterator(tree.RootNode);

            while (selectedNodes.Current != null)
            {
                if (none || selectedNodes.Current.Selected)
                {
                    if (selectedNodes.Current.GetValue("FieldType") != null)
                    {
                        string nodeType = selectedNodes.Current.GetValue("FieldType").ToString();
                        long nodeKey = Convert.ToInt64(selectedNodes.Current.Key);

                        if (nodeType == "Entity")
                        {
                            selNodesKeys.Add(nodeKey);
                        }
                    }
                }

                selectedNodes.GetNext();
            }

            lst.DataSource = MetadataHelper.GetListAttributesById(search, selNodesKeys, ldmAttributes, false);
            lst.DataBind();
        }

        #endregion

        /// <summary>
        /// The "additem" value is appended as a new list item with no duplicate check; without that
        /// key nothing changes.
        /// </summary>
        protected void cbpAttRefresh_CallBack(object source, CallbackEventArgsBase e)
        {
            var callParams = CallbackHelper.GetParameters(e.Parameter);

            if (callParams.ContainsKey("additem"))
            {
                lstAttributes.Items.Add(callParams["additem"]);
            }
        }
    }
}
