/*
 * Backs a popup for picking an attribute or rule for a rule column. On first load it copies the
 * query options into a hidden field and uses coltype to show either the LDM group or the source
 * group of the navigation bar, with a search already run on the last dotted part of any given
 * column text. On every request it builds client script that finds the parent popup and its return
 * function by dotted path, so the chosen value can be handed back. Callbacks rerun the searches
 * against the entities ticked in the matching tree, and another callback adds chosen attributes or
 * rules to the session's recently used lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using TALLENEX.GalveVo.Service.Distribution;
using TALLENEX.GalveVo.Framework.LogicEngine;

using TALLENEX.GalveVo.Service.RulesManagement;
using TALLENEX.GalveVo.Framework.ContractModel;

using TALLENEX.GalveVo.Framework.Membership;
using DevExpress.Web.ASPxTreeList;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxClasses;
using TALLENEX.GalveVo.Service.Composition;

namespace TALLENEX.GalveVo.UI
{
    public partial class popRuleAttributeSelection : BasePage
    {
        #region Private Fields

        /// <summary>
        /// Set from the query string on every request, not only on first load; the properties below
        /// expose the same values.
        /// </summary>
        private string __parentPopupName;
        private string __parentReturnJSMethod;

        /// <summary>
        /// Read once per page instance from the default DDL connection and used when loading rules
        /// for the recent list.
        /// </summary>
        private readonly string __connectionString = TM.Framework.DDL.DDLService.GetDefaultConnectionString();

        #endregion
        #region Properties

        public string ParentPopupName
        {
            get { return __parentPopupName; }
            set { __parentPopupName = value; }
        }

        public string ParentReturnJSMethod
        {
            get { return __parentReturnJSMethod; }
            set { __parentReturnJSMethod = value; }
        }

        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                // Only values present in the query are stored, so on later callbacks the hidden
                // field still holds what the first load received.
                if (Request.QueryString["colID"] != null)
                    hdnControl.Set("colID", Request.QueryString["colID"]);
                if (Request.QueryString["CVID"] != null)
                    hdnControl.Set("CVID", Request.QueryString["CVID"]);
                
                if (Request.QueryString["rulescope"] != null)
                    hdnControl.Set("rulescope", Request.QueryString["rulescope"]);
                
                if (Request.QueryString["proc"] != null)
                    hdnControl.Set("proc", Request.QueryString["proc"]);
                
                if (Request.QueryString["coltype"] != null)
                    hdnControl.Set("coltype", Request.QueryString["coltype"]);
                
                if (Request.QueryString["parentPopup"] != null)
                    hdnControl.Set("parentPopup", Request.QueryString["parentPopup"]);
                
                if (Request.QueryString["returnJSMethod"] != null)
                    hdnControl.Set("parentReturnJSMethod", Request.QueryString["returnJSMethod"]);
                // Get returns what was stored from the query; coltype must be present for ToString
                // to work, and any value other than "ldm" selects the source group.
                if (hdnControl.Get("coltype").ToString() == "ldm")
                {
                    this.navbarColValueSelectOptions.Groups[0].Visible = true;
                    this.navbarColValueSelectOptions.Groups[1].Visible = false;

                    // The LDM tree sits inside the cbpLDM callback panel, so it is found in two
                    // steps; the source tree is found directly in its group.
                    ASPxTreeList treLDM = (ASPxTreeList)navbarColValueSelectOptions.Groups[0].FindControl("cbpLDM").FindControl("treLDM");
                    if (treLDM != null)
                        treLDM.ExpandAll();

                    if (Request.QueryString["colText"] != null)
                    {
                        // Column text is dotted, and only the last part is searched; for example
                        // "a.b.c" puts "c" in the box. An empty result skips the search.
                        string[] colText = Request.QueryString["colText"].ToString().Split('.');

                        ASPxButtonEdit bedDestination = (ASPxButtonEdit)navbarColValueSelectOptions.Groups[0].FindControl("bedDestination");
                        bedDestination.Text = colText[colText.Length - 1];

                        ASPxListBox lstDestination = (ASPxListBox)navbarColValueSelectOptions.Groups[0].FindControl("lstDestination");

                        if (lstDestination != null && bedDestination.Text != "")
                        {
                            doLdmSearch(lstDestination, bedDestination.Text);
                        }
                    }
                }
                else
                {
                    this.navbarColValueSelectOptions.Groups[1].Visible = true;
                    this.navbarColValueSelectOptions.Groups[0].Visible = false;
                    ASPxTreeList treSource = (ASPxTreeList)navbarColValueSelectOptions.Groups[1].FindControl("treSource");
                    if (treSource != null)
                        treSource.ExpandAll();

                    if (Request.QueryString["colText"] != null)
                    {
                        string[] colText = Request.QueryString["colText"].ToString().Split('.');

                        ASPxButtonEdit bedSource = (ASPxButtonEdit)navbarColValueSelectOptions.Groups[1].FindControl("bedSource");
                        bedSource.Text = colText[colText.Length - 1];

                        ASPxListBox lstSource = (ASPxListBox)navbarColValueSelectOptions.Groups[1].FindControl("lstSource");

                        if (lstSource != null && bedSource.Text != "")
                        {
                            doSourceSearch(lstSource, bedSource.Text);
                        }
                    }
                }

                
            }

            // These are read again on every request, because the client script built below must be
            // set on postbacks as well.
            __parentPopupName = Request.QueryString["parentPopup"];
            __parentReturnJSMethod = Request.QueryString["returnJSMethod"];

            // Both the return method and the parent popup name must be non-empty; otherwise no
            // return wiring is attached.
            if (!String.IsNullOrEmpty(__parentReturnJSMethod) && !String.IsNullOrEmpty(__parentPopupName))
            {
                string returnMethodReference = GetClientReference(__parentReturnJSMethod);
                string parentPopupReference = GetClientReference("parent." + __parentPopupName);
                if (hdnControl.Get("coltype").ToString() == "ldm")
                {
                    // In LDM mode, choosing a schema in the select-and-close list calls
                    // CloseAndReturnLDMSchemaAttribute with the item's text and the two resolved
                    // references.
                    lstSelectAndCloseSchema.ClientSideEvents.ValueChanged = "function(s, e) { CloseAndReturnLDMSchemaAttribute(c_lstSelectAndCloseSchema.GetSelectedItem().text," + returnMethodReference + "," + parentPopupReference + ");}";
                }
                else
                {
                    // In source mode the references are stored on the callback panel as client
                    // properties when it initialises, for client code to read later.
                    cbpMain.ClientSideEvents.Init = "function(s,e){s.cpParentReturnMethod=" + returnMethodReference + ";s.cpParentPopup=" + parentPopupReference + ";}";
                }
            }
        }

        /// <summary>
        /// Returns a script expression that splits the path on dots and walks from window one name
        /// at a time; for example "parent.pop" yields window["parent"]["pop"].
        /// JavaScriptStringEncode with quotes makes the path a JS string literal, so the text
        /// cannot break out of the expression.
        /// </summary>
        private static string GetClientReference(string path)
        {
            return "(function(p){var o=window;for(var n=0;n<p.length;n++){o=o[p[n]];}return o;})(" + HttpUtility.JavaScriptStringEncode(path, true) + ".split('.'))";
        }


        protected void tree_DataBound(object sender, EventArgs e)
        {
            ASPxTreeList tree = (ASPxTreeList)sender;
            // Only the tree captioned "SOURCE" is restricted: leaf nodes become selectable unless
            // their FieldType is "Schema", and all other nodes cannot be selected.
            if (tree.Caption == "SOURCE")
            {
                TreeListNodeIterator iterator = tree.CreateNodeIterator();
                while (iterator.Current != null)
                {
                    TreeListNode node = iterator.Current;
                    if (!node.HasChildren && iterator.Current.GetValue("FieldType").ToString() != "Schema")
                        node.AllowSelect = true;
                    else
                        node.AllowSelect = false;
                    iterator.GetNext();
                }
            }
        }

        protected void cbpMain_CallBack(object source, CallbackEventArgsBase e)
        {
            // An empty parameter returns at once; otherwise the parameter string is split into
            // name/value pairs by CallbackHelper.
            if (e.Parameter.Length == 0) return;

            Dictionary<string, string> p = CallbackHelper.GetParameters(e.Parameter);
        }

        protected void doSourceSearch(ASPxListBox lst, string search)                                                      
        {

            // Like the first-load code, only the part after the last dot is searched; null or
            // empty text passes through unchanged.
            if (!String.IsNullOrEmpty(search))
            {
                string[] searchComponents = search.Split('.');
                search = searchComponents[searchComponents.Length - 1];
            }

            List<long> selectedEntityIds = new List<long>();
            List<long> selectedAttributeIds = new List<long>();
            ASPxTreeList treeSource = (ASPxTreeList)navbarColValueSelectOptions.Groups[1].FindControl("treSource");
            TreeListNodeIterator i = new TreeListNodeIterator(treeSource.RootNode);
            while (i.Current != null)
            {
                // Only ticked nodes below the root level count, and only those whose FieldType is
                // "Entity" add their key as a long. With nothing ticked the entity list stays
                // empty.
                if (i.Current.Selected && i.Current.Level > 0)
                {
                    string fieldType = i.Current.GetValue("FieldType").ToString();
                    long fieldKey = Convert.ToInt64(i.Current.Key);

                    if (fieldType == "Entity")
                    {
                        selectedEntityIds.Add(fieldKey);
                    }
                }
                i.GetNext();
            }
            
            MetadataHelper mh = new MetadataHelper();
            // The attribute-id list is always empty here; the search text and entity ids alone
            // filter the list.
            lst.DataSource = MetadataHelper.GetListAttributesById(search, selectedEntityIds, selectedAttributeIds, true); 
            
            lst.DataBind();
        }

        protected void lstSource_Callback(object source, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;
            Dictionary<string, string> p = CallbackHelper.GetParameters(e.Parameter);
            // The parameters must contain "srctxt"; a missing key makes the dictionary indexer
            // throw.
            string srcTxt = p["srctxt"].ToString();
            doSourceSearch((ASPxListBox)source, srcTxt);
        }

        protected void lstDestination_Callback(object source, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;
            Dictionary<string, string> p = CallbackHelper.GetParameters(e.Parameter);
            // The parameters must contain "desttxt", and it is searched in the LDM group.
            string destTxt = p["desttxt"].ToString();
            doLdmSearch((ASPxListBox)source, destTxt);
        }

        protected void doLdmSearch(ASPxListBox lst, string search)
        {
            if (!String.IsNullOrEmpty(search))
            {
                string[] searchComponents = search.Split('.');
                search = searchComponents[searchComponents.Length - 1];
            }

            List<long> selectedEntityIds = new List<long>();
            List<long> selectedAttributeIds = new List<long>();
            ASPxTreeList treeLDM = (ASPxTreeList)navbarColValueSelectOptions.Groups[0].FindControl("cbpLDM").FindControl("treLDM");
            // Unlike the source search, an LDM tree with no ticked node means every node is
            // considered, so the search covers all entities.
            bool bIncludeAll = treeLDM.SelectionCount == 0;
            TreeListNodeIterator i = new TreeListNodeIterator(treeLDM.RootNode);
            while (i.Current != null)
            {
                if (bIncludeAll || i.Current.Selected)
                {
                    // Nodes without a FieldType value are skipped so that ToString is never called
                    // on null.
                    if (i.Current.GetValue("FieldType") != null)
                    {
                        string fieldType = i.Current.GetValue("FieldType").ToString();
                        long fieldKey = Convert.ToInt64(i.Current.Key);

                        if (fieldType == "Entity")
                        {
                            selectedEntityIds.Add(fieldKey);
                        }
                    }
                }
                i.GetNext();
            }


            lst.DataSource = MetadataHelper.GetListAttributesById(search, selectedEntityIds, selectedAttributeIds, true); 
            
            lst.DataBind();
        }

        protected void c_cbkAddToRecentUsed_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            if (e.Parameter.Length == 0) return;
            Dictionary<string, string> p = CallbackHelper.GetParameters(e.Parameter);
            // Rule type "A" stores the attribute value as given; any other type treats rulevalue
            // as an alternate rule id, which must parse as int. Both lists are appended to without
            // a duplicate check and written back to the session.
            if (p["ruletype"] == "A")
            {
                List<string> recentAttr = SessionCommon.RecentUsedAttributes;
                recentAttr.Add(p["rulevalue"]);
                SessionCommon.RecentUsedAttributes = recentAttr;
            }
            else
            {
                List<RuleList> recentFunc = SessionCommon.RecentUsedRules;
                LogicEngineAdmin leAdmin = new LogicEngineAdmin(__connectionString);
                LogicRule lg = leAdmin.GetRuleByAlternateId(Convert.ToInt32(p["rulevalue"]));
                RuleList li = new RuleList();
                li.RuleId = lg.RuleId;
                li.strRuleId = lg.RuleId.ToString();
                li.RuleName = lg.Name.ToString();
                // The display name is the part of the rule name before the first '-', followed by
                // the parameter descriptions in brackets; for example "Concat-x" with parameters
                // Left and Right gives "Concat(Left, Right)", and with no parameters just
                // "Concat".
                string[] arrRuleName = lg.Name.ToString().Split('-');
                li.RuleCleanName = arrRuleName[0];
                li.ruleParams = lg.GetExpectedParameters();
                if (li.ruleParams != null)
                {
                    string paramClean = string.Empty;
                    if (li.ruleParams.Count > 0)
                    {
                        paramClean += @"(";
                        for (int j = 0; j < li.ruleParams.Count; j++)
                        {
                            if (j > 0) paramClean += @", ";
                            paramClean += li.ruleParams[j].Description;
                        }
                        paramClean += @")";
                    }
                    li.RuleCleanName += paramClean;
                }
                li.RuleDesc = lg.Note.ToString();
                li.ParameterCount = lg.ExpectedParameterCount;
                recentFunc.Add(li);
                SessionCommon.RecentUsedRules = recentFunc;
            }
        }

        protected void cbpRecentList_CallBack(object source, CallbackEventArgsBase e)
        {
            // Navigation group 4 holds the recent-items panel; rebinding its list lets it show
            // entries added by the recent-used callback.
            ASPxListBox lstRecentFunctions = (ASPxListBox)navbarColValueSelectOptions.Groups[4].FindControl("cbpRecentList").FindControl("lstRecentFunctions");
            lstRecentFunctions.DataBind();

        }
    }
}
