/*
 * A web control for browsing entity history. The user picks a schema, an entity, a date and time
 * range and, optionally, some attributes. The control then queries history rows through HstObjDs
 * and shows them in Gv, where they can be paged, exported to Excel or CSV, or double-clicked to
 * see the mapping rules behind a value. The queried DataView is kept in Session["ViewHistoryRows"]
 * and rebound on every Page_Load. Session["ViewHistoryRowKeyFieldName"] is set only by a
 * successful select and gates exporting. The rule popup reads the same cached rows, then caches
 * the rule table per user so ruleDetailsCBP_Callback can later show any rule in it.
 */
namespace TALLENEX.GalveVo.UI
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using TALLENEX.GalveVo.Framework.LogicEngine;
    using TALLENEX.GalveVo.Service.Mapping.LogicRules;
    using TALLENEX.GalveVo.Utilities.Logging.Manager;
    using TALLENEX.TM.Framework.DDL;
    using TALLENEX.TM.Framework.DDL.QueryBuilder;
    using DevExpress.Web.ASPxCallbackPanel;
    using DevExpress.Web.ASPxClasses;
    using DevExpress.Web.ASPxEditors;
    using DevExpress.Web.ASPxGridView;
    using DevExpress.Web.ASPxGridView.Export;
    using DevExpress.Web.ASPxMenu;
    using DevExpress.Web.ASPxPanel;
    using DevExpress.Web.ASPxPopupControl;
    using DevExpress.Web.ASPxRoundPanel;
    using DevExpress.Web.ASPxSplitter;
    using DevExpress.Web.ASPxTreeList;
    using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

    public class ctlViewHistory : BaseControl
    {
        /// <summary>
        /// Columns that history queries carry besides entity attributes. gv_HtmlDataCellPrepared
        /// never attaches the rule popup to cells in these columns.
        /// </summary>
        private readonly string[] _fixedFields = new string[] { "user_id", "log_date", "log_time", "Source" };

        /// <summary>
        /// Per-user cache key for the rule history table, which popupCBP_Callback writes and
        /// ruleDetailsCBP_Callback reads back.
        /// </summary>
        private const string RuelsHistoryKey = "ctlViewHistory.RuelsHistoryKey.DataTable";

        /// <summary>
        /// Dependency key passed together with RuelsHistoryKey when the rule table is added to the
        /// user cache.
        /// </summary>
        private const string RuelsHistoryDependencyKey = "ctlViewHistory.RuelsHistoryDependencyKey.DataTable";

        protected ObjectDataSource dsSchemas;
        protected ObjectDataSource EntObjDs;
        protected ObjectDataSource HstObjDs;
        protected ObjectDataSource dsEntityAttributes;
        protected ASPxPopupControl RulePopup;
        protected PopupControlContentControl PopupControlContentControl1;
        protected ASPxCallbackPanel popupCBP;
        protected ASPxGridView gvPopUpRules;
        protected ASPxCallbackPanel ruleDetailsCBP;
        protected ASPxGridView grdRule;
        protected ASPxGridView grdRuleEmpty;
        protected ASPxPopupControl RuleDetailsPopup;
        protected ASPxRoundPanel Rpnl;
        protected PanelContent Pnl1;
        protected ASPxSplitter viewHistorySplitter;
        protected SplitterContentControl Pane1;
        protected ASPxCallbackPanel SrchCbPnl;
        protected PanelContent Pnl2;
        protected ASPxLabel ASPxLabel1;
        protected ASPxComboBox cboSchema;
        protected ASPxLabel EntLbl;
        protected ASPxComboBox EntCbo;
        protected ASPxLabel FromLbl;
        protected ASPxDateEdit FromDtEdit;
        protected ASPxLabel ASPxLabel3;
        protected ASPxTimeEdit FromDtTime;
        protected ASPxLabel ToLbl;
        protected ASPxDateEdit ToDtEdit;
        protected ASPxLabel ASPxLabel4;
        protected ASPxTimeEdit ToDtTime;
        protected ASPxLabel ASPxLabel2;
        protected ASPxCallbackPanel cbpEntityAttributes;
        protected ASPxTreeList tvEntityAttributes;
        protected ASPxButton ClearBtn;
        protected ASPxButton ApplyBtn;
        protected SplitterContentControl Pane2;
        protected ASPxCallbackPanel GvCbPnl;
        protected PanelContent PanelContent1;
        protected ASPxGridViewExporter GvExp;
        protected ASPxGridView Gv;

        /// <summary>
        /// Resets the control's session state and default times, unless the page's last loaded tab
        /// is already ViewHistory, in which case the existing results are kept.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();

            // See if we are shifting to another tab. If so, don't execute on load
            if (((pagACInvest)Page).LastLoadedTabControl == BasePage.ControlTabType.ViewHistory)
                return;

            // Clearing both keys drops earlier results, so Page_Load has nothing to rebind and
            // both export menu items do nothing until a new select runs.
            Session["ViewHistoryRows"] = null;  // use to cache the queried data for exporting. export won't exist due to databind.                       
            Session["ViewHistoryRowKeyFieldName"] = null;

            // Together with the seconds added in SelectAndBindViewHistoryGrid, these defaults
            // cover the whole day, 00:00:00 through 23:59:59.
            FromDtTime.Text = "00:00";
            ToDtTime.Text = "23:59";
        }

        // Use Page_Load to rebind Gv Data Source.
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Without this rebind on each request, the grid would be empty after a postback,
                // and expand/collapse, exporting and GetDataRow in popupCBP_Callback would have no
                // rows to work on.
                if (Session["ViewHistoryRows"] != null)
                {
                    // bind the cached data so that the gv client side events (expand/collapse) to work.
                    Gv.DataSource = (System.Data.DataView)Session["ViewHistoryRows"];
                    Gv.DataBind();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, which leaves the grid unbound for this
                // request.
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        #region Events
        /// <summary>
        /// Handles grid callbacks whose parameter string CallbackHelper splits into named values;
        /// only "noRecords", the requested page size, is acted on.
        /// </summary>
        protected void Gv_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            if (e.Parameters.Length == 0)
                return;

            Dictionary<string, string> cmdParams = CallbackHelper.GetParameters(e.Parameters);
            if (cmdParams.ContainsKey("noRecords"))
            {
                var grid = sender as ASPxGridView;
                if (grid == null)
                    return;

                int pageSize;
                // A page size that does not parse as an integer leaves the page size unchanged.
                if (!Int32.TryParse(cmdParams["noRecords"], out pageSize))
                    return;

                grid.SettingsPager.PageSize = pageSize;

                // The size is kept per grid under its ID plus "PageSize", for example
                // "GvPageSize".
                Session[grid.ID + "PageSize"] = pageSize;

                // Rebinding applies the new page size, and clearing selection and focus stops a
                // row index from the old paging staying highlighted.
                grid.DataBind();
                grid.Selection.UnselectAll();
                grid.FocusedRowIndex = -1;
            }
        }

        /// <summary>
        /// Both export items use the same exporter settings and differ only in output format.
        /// </summary>
        protected void mnuToolbar_ItemClick(Object source, MenuItemEventArgs e)
        {
            try
            {
                switch (e.Item.Name)
                {
                    case "ExportToExcel":
                        // The key field name is only stored after SelectAndBindViewHistoryGrid has
                        // bound a result, so it serves as the "a query has run" flag.
                        if (Session["ViewHistoryRowKeyFieldName"] != null)
                        {
                            GvExp.Landscape = true;
                            GvExp.Styles.Default.Font.Name = "Gill Sans MT";
                            GvExp.Styles.Default.Font.Size = new FontUnit("8pt");
                            // Group rows keep the expanded or collapsed state they have in the
                            // grid, which the exporter can see because Page_Load rebound the
                            // cached rows.
                            GvExp.PreserveGroupRowStates = true;
                            GvExp.WriteXlsToResponse();
                        }
                        break;
                    case "ExportToCSV":
                        if (Session["ViewHistoryRowKeyFieldName"] != null)
                        {
                            GvExp.Landscape = true;
                            GvExp.Styles.Default.Font.Name = "Gill Sans MT";
                            GvExp.Styles.Default.Font.Size = new FontUnit("8pt");
                            GvExp.PreserveGroupRowStates = true;
                            GvExp.WriteCsvToResponse();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Grid-side half of the search panel commands. "select" runs the query; "clear" empties
        /// the grid and the session cache.
        /// </summary>
        protected void GvCbPnl_CallBack(object source, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
                return;

            // if there was 'clear' event on search control, clear the grid, as well.
            Dictionary<string, string> cmdParams = CallbackHelper.GetParameters(e.Parameter);
            if (cmdParams.ContainsKey("cmd"))
            {
                if (cmdParams["cmd"] == "select")
                {
                    Gv.FilterExpression = string.Empty;
                    // The query runs only when the page validators pass; otherwise the grid keeps
                    // its earlier rows, minus any filter.
                    if (Page.IsValid)
                        SelectAndBindViewHistoryGrid();
                }
                else if (cmdParams["cmd"] == "clear")
                {
                    Gv.FilterExpression = string.Empty;
                    // Dropping the cached rows keeps later Page_Load calls from rebinding the old
                    // result.
                    Session["ViewHistoryRows"] = null;
                    Gv.DataSource = null;
                    Gv.DataBind();
                }
            }
        }

        /// <summary>
        /// Search-side half of the commands. It resets editors only; clearing the grid itself is
        /// handled by GvCbPnl_CallBack.
        /// </summary>
        protected void SrchCbPnl_CallBack(object source, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
                return;

            Dictionary<string, string> cmdParams = CallbackHelper.GetParameters(e.Parameter);
            if (cmdParams.ContainsKey("cmd"))
            {
                if (cmdParams["cmd"] == "clear")
                {
                    EntCbo.SelectedIndex = -1;
                    FromDtEdit.Value = ToDtEdit.Value = null;
                    tvEntityAttributes.UnselectAll();
                    tvEntityAttributes.ClearNodes();
                    Gv.FilterExpression = string.Empty;
                }
                else if (cmdParams["cmd"] == "clearattributes")
                {
                    // Unlike "clear", this keeps the attribute tree's nodes and the entity and
                    // date choices; only the attribute selection is reset.
                    tvEntityAttributes.UnselectAll();
                    Gv.FilterExpression = string.Empty;
                }
            }
        }

        /// <summary>
        /// Builds the history SQL from the search form, runs it through HstObjDs and binds and
        /// caches the result. It returns silently when the entity or either date is missing.
        /// </summary>
        protected void SelectAndBindViewHistoryGrid()
        {
            // no proper params.
            if (EntCbo.SelectedItem == null)
                return;

            if (FromDtEdit.Value == null || ToDtEdit.Value == null)
                return;

            long entityId = long.Parse(EntCbo.Value.ToString());

            // The date comes from the date editor and the time from the time editor. A From time
            // of 08:30 gives 08:30:00, and a To time of 17:45 gives 17:45:59, so the whole last
            // minute is included.
            DateTime fromDate = new DateTime(FromDtEdit.Date.Year, FromDtEdit.Date.Month, FromDtEdit.Date.Day, FromDtTime.DateTime.Hour,
                    FromDtTime.DateTime.Minute, 0);
            DateTime toDate = new DateTime(ToDtEdit.Date.Year, ToDtEdit.Date.Month, ToDtEdit.Date.Day, ToDtTime.DateTime.Hour,
                    ToDtTime.DateTime.Minute, 59);

            var entity = SessionCommon.DdlManagerInstance.Get<Entity>(entityId);
            var selectedNodes = tvEntityAttributes.GetSelectedNodes();

            SelectQueryExpression selectQuery;
            // With attributes selected, only those columns are queried, plus the entity's first
            // primary key attribute, which is placed first if it was not picked. For example,
            // picking Name and Code with key Id gives Id, Name, Code.
            if (selectedNodes.Count > 0)
            {
                // if selecting attributes, then select date range filter based on selection
                List<Attribute> attributes = new List<Attribute>();
                List<string> selectedAttributes = new List<string>();
                // Each node's FieldName must match a key in entity.Attributes for the lookup below
                // to find the attribute.
                selectedNodes.ForEach(n => selectedAttributes.Add(n.GetValue("FieldName").ToString()));

                if (entity.PrimaryKeyAttributes.Count > 0)
                {
                    string pkName = entity.PrimaryKeyAttributes[0].Name;
                    if (selectedAttributes.Where(a => a == pkName).FirstOrDefault() == null)
                    {
                        // if the PK column was not selected, then add it since we always select it
                        attributes.Add(entity.Attributes[pkName]);
                        selectedAttributes.Remove(pkName);
                    }
                }
                
                selectedAttributes.ForEach(attrName => attributes.Add(entity.Attributes[attrName]));

                selectQuery = new SelectQueryExpression(attributes, entity.EntityLabel, fromDate, toDate);

            }
            else
            {
                selectQuery = new SelectQueryExpression(entity, entity.EntityLabel, fromDate, toDate);
            }
            // The log date and user id columns are added whichever branch built the query.
            selectQuery.AddHistoryLogDate(); 
            selectQuery.AddHistoryUserId();

            // The final SQL reaches the data source as the default value of its "query" select
            // parameter.
            HstObjDs.SelectParameters["query"].DefaultValue = HistoryHelper.AddMoreInfoToTheQuery(selectQuery.ToString(), entity, SessionCommon.DdlService);
            // Rewrites an exact "[label].[log_date] [log_time]" fragment into CONVERT style 8, so
            // log_time shows only the hh:mm:ss part of the log date. If the fragment's text
            // differs, nothing is replaced.
            HstObjDs.SelectParameters["query"].DefaultValue = HstObjDs.SelectParameters["query"].DefaultValue
                .Replace(String.Format("[{0}].[log_date] [log_time]", entity.EntityLabel),
                            String.Format("CONVERT(nvarchar(10),[{0}].[log_date], 8) as [log_time]", entity.EntityLabel));

            var data = (DataView)HstObjDs.Select();

            // Columns are cleared before binding so that columns from an earlier entity or
            // attribute choice do not remain.
            Gv.Columns.Clear();
            
            Session["ViewHistoryRows"] = data;
            Gv.DataSource = data;
            Gv.DataBind();

            // If the entity has no primary key, KeyFieldName keeps whatever value it already had.
            if (entity.PrimaryKeyAttributes.Count > 0)
                Gv.KeyFieldName = entity.PrimaryKeyAttributes[0].Name;

            // Storing the key name, which is not null, enables both export items.
            Session["ViewHistoryRowKeyFieldName"] = Gv.KeyFieldName;
        }

        /// <summary>
        /// Loads the rule history for one double-clicked cell. The parameter "index~n|field~name"
        /// comes from the script built in gv_HtmlDataCellPrepared.
        /// </summary>
        protected void popupCBP_Callback(object sender, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0 || EntCbo.Value == null)
                return;


            Dictionary<string, string> cmdParams = CallbackHelper.GetParameters(e.Parameter);
            if (cmdParams.ContainsKey("index") && cmdParams.ContainsKey("field"))
            {
                int index = int.Parse(cmdParams["index"]);
                string field = cmdParams["field"];
                if (String.IsNullOrEmpty(field))
                    return;

                long entityId = long.Parse(EntCbo.Value.ToString());
                string entityPkField = HistoryHelper.GetEntityPrimaryKeyFieldName(entityId);
                
                // Rebinding the cached rows means the visible index from the client refers to the
                // same row set the user double-clicked.
                Gv.DataSource = (System.Data.DataView)Session["ViewHistoryRows"];
                Gv.DataBind();

                var row = Gv.GetDataRow(index);
                // The row's primary key value must parse as a long; it identifies which entity
                // object's rules to fetch.
                long entityObjId = long.Parse(row[entityPkField].ToString());

                DataTable dt = HistoryHelper.GetMappingHistoryRules(entityId, entityObjId, field);
                gvPopUpRules.DataSource = dt;
                gvPopUpRules.KeyFieldName = "rule_id";
                gvPopUpRules.DataBind();


                // With no rules, the popup grid shows empty and the rule detail grids are left as
                // they were.
                if (dt.Rows.Count > 0)
                {
                    // cache the returned mapping history rule table (UNIQUE for user) for later retrieval
                    Presentation.Helpers.Common.AddUserItemToCache(ctlViewHistory.RuelsHistoryKey, dt, ctlViewHistory.RuelsHistoryDependencyKey, SessionCommon.UserName);


                    // The first rule is shown straight away. Its conditional_rule_version_id
                    // decides which detail view renders it, the same choice
                    // ruleDetailsCBP_Callback makes for the other rules.
                    int ruleId = Int32.Parse(dt.Rows[0]["rule_id"].ToString());
                    if (String.IsNullOrEmpty(dt.Rows[0]["conditional_rule_version_id"].ToString()))
                    {
                        ShowConditionalRuleDetails(ruleId, null);
                    }
                    else
                    {
                        int condId = Int32.Parse(dt.Rows[0]["conditional_rule_version_id"].ToString());
                        ShowRuleDetails(ruleId, condId);
                    }
                }
            }

        }


        /// <summary>
        /// Adds the double-click rule popup to data cells, and only when the selected schema's text
        /// is "ldm" in any letter case.
        /// </summary>
        protected void gv_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
        {
            string entityType = cboSchema.SelectedItem.Text;
            if (entityType.ToLower() == "ldm")
            {
                string clientScript = String.Format("RulePopup.Show(); popupCBP.PerformCallback('index~{0}|field~{1}');", e.VisibleIndex, e.DataColumn.FieldName);
                // Besides skipping fixed fields, only columns whose index is above 4 qualify, so
                // columns 0 to 4 never open the popup and column 5 is the first that can.
                if (!_fixedFields.Contains(e.DataColumn.FieldName) && e.DataColumn.Index > _fixedFields.Length)
                    e.Cell.Attributes.Add("onDblClick", clientScript);
            }
        }


        /// <summary>
        /// Shows a rule the user picks in the popup, read from the per-user cache that
        /// popupCBP_Callback filled. If that cache holds nothing, the callback does nothing.
        /// </summary>
        protected void ruleDetailsCBP_Callback(object sender, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
                return;

            Dictionary<string, string> cmdParams = CallbackHelper.GetParameters(e.Parameter);
            if (cmdParams.ContainsKey("ruleId"))
            {
                int ruleId = int.Parse(cmdParams["ruleId"]);
                DataTable ds = (DataTable)Presentation.Helpers.Common.GetUserItem(ctlViewHistory.RuelsHistoryKey, SessionCommon.UserName);

                if (ds != null && ds.Rows.Count > 0)
                {
                    // Field<int> requires rule_id to be stored as an int in the cached table.
                    var rule = ds.AsEnumerable().Where(r => r.Field<int>("rule_id") == ruleId).FirstOrDefault();
                    if (rule == null)
                        return;

                    if (String.IsNullOrEmpty(rule["conditional_rule_version_id"].ToString()))
                    {
                        // historic mapping rules didn't use conditional rules.
                        ShowConditionalRuleDetails(ruleId, null);
                    }
                    else
                    {
                        int condId = Convert.ToInt32(rule["conditional_rule_version_id"]);
                        ShowRuleDetails(ruleId, condId);
                    }
                }
            }
        }


        /// <summary>
        /// Renders a conditional rule read-only in grdRule. When lg is null, the rule is loaded
        /// using ruleId as its version id.
        /// </summary>
        private void ShowConditionalRuleDetails(int ruleId, TALLENEX.GalveVo.Framework.LogicEngine.LogicRule lg)
        {
            // only one rule exists - loaded on the previous screen
            if (lg == null)
            {
                var a = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
                lg = a.GetRuleByVersionId(ruleId);
            }

            // A rule that is not conditional has nothing to show here, so the empty placeholder
            // grid is displayed instead.
            if (lg.RuleType == Framework.ContractModel.LogicEngine.DataTypes.RuleType.Conditional)
            {
                // make the editing area visible
                var crule = new ConditionalRule(lg);
                int count = 0;
                List<RuleBuilder> list = new List<RuleBuilder>();
                // Each condition becomes one RuleBuilder row, numbered from 0 in RuleID. A closing
                // row with ElseDefault set carries the default return rule and actions, so two
                // conditions give rows 0 and 1 plus default row 2.
                foreach (var r in crule.Conditions)
                {
                    RuleBuilder rb = new RuleBuilder();

                    if (r.TrueActions.Count > 0)
                        rb.FirstTrueAction = r.TrueActions[0];

                    if (r.FalseActions.Count > 0)
                        rb.FirstFalseAction = r.FalseActions[0];

                    rb.ConditionRule = r.ConditionRule;
                    rb.ElseDefault = false;
                    rb.ParentID = ruleId;
                    rb.TrueReturnRule = r.TrueReturnRule;
                    rb.TrueActions = r.TrueActions;
                    rb.FalseReturnRule = r.FalseReturnRule;
                    rb.FalseActions = r.FalseActions;
                    crule.Scopes.Clear();
                    rb.RuleID = count;
                    list.Add(rb);
                    count++;
                }

                RuleBuilder rb2 = new RuleBuilder();
                rb2.TrueReturnRule = crule.DefaultReturnRule;

                if (crule.DefaultActions.Count > 0)
                    rb2.FirstTrueAction = crule.DefaultActions[0];

                rb2.ParentID = ruleId;
                rb2.ElseDefault = true;
                rb2.RuleID = count;
                list.Add(rb2);


                // One template column renders each RuleBuilder row through
                // RuleBuilderTemplateReadOnly.
                grdRule.DataSource = list;
                grdRule.Columns.Clear();

                GridViewDataColumn gvd = new GridViewDataColumn();
                RuleBuilderTemplateReadOnly template = new RuleBuilderTemplateReadOnly(grdRule);
                gvd.DataItemTemplate = template;
                grdRule.Columns.Add(gvd);
                grdRule.Visible = true;
                grdRuleEmpty.Visible = false;
                grdRule.DataBind();
            }
            else
            {
                grdRule.Visible = false;
                grdRuleEmpty.Visible = true;
            }
        }

        /// <summary>
        /// Shows a rule that has a conditional version id. If that version loads as a conditional
        /// rule, it is rendered as one; otherwise ruleId is loaded and shown as a mapping rule.
        /// </summary>
        private void ShowRuleDetails(int ruleId, int condId)
        {
            LogicEngineAdmin a = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
            // try if this was a conditional rule
            LogicRule lg = a.GetRuleByVersionId(condId);
            if (lg != null && lg.RuleType == Framework.ContractModel.LogicEngine.DataTypes.RuleType.Conditional)
            {
                ShowConditionalRuleDetails(condId, lg);
                return;
            }

            // if not, then should be a mapping rule               
            lg = a.GetRuleByVersionId(ruleId); // for mapping rules, we read a top level rule

            // The mapping rule's ComplexRule is wrapped in a single SimpleRuleEntry, so grdRule
            // shows exactly one row through RuleEntryTemplate.
            var mrule = new MappingRule(lg);

            SimpleRuleEntry s = new SimpleRuleEntry();
            s.ruleEntry = mrule.ComplexRule;
            s.ParentID = mrule.ComplexRule.RuleId;
            s.ElseDefault = false;
            s.RuleID = 0;

            grdRule.DataSource = new List<SimpleRuleEntry> { s };
            grdRule.Columns.Clear();

            RuleEntryTemplate template = new RuleEntryTemplate(grdRule);
            GridViewDataColumn gvd = new GridViewDataColumn();
            gvd.DataItemTemplate = template;
            grdRule.Columns.Add(gvd);

            grdRule.DataBind();
            grdRule.Visible = true;
            grdRuleEmpty.Visible = false;
        }

        #endregion

        #region Object Data Source Events

        /// <summary>
        /// Cancelling when no entity is selected keeps the attribute tree from querying with a
        /// missing entity id.
        /// </summary>
        protected void dsEntityAttributes_Selecting(Object sender, ObjectDataSourceSelectingEventArgs e)
        {
            if (EntCbo.SelectedItem == null)
            {
                e.Cancel = true;
                return;
            }
            var entId = long.Parse(EntCbo.Value.ToString());
            e.InputParameters["entityId"] = entId;
        }

        /// <summary>
        /// The entity list depends on the chosen schema, and no query runs until one is picked.
        /// </summary>
        protected void EntObjDs_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            if (cboSchema.SelectedItem == null)
            {
                e.Cancel = true;
                return;
            }
            long schemaId = long.Parse(cboSchema.Value.ToString());
            e.InputParameters["schemaId"] = schemaId;
        }

        #endregion
    }
}
