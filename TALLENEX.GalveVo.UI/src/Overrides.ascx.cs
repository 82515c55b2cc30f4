/*
 * Shows a tab-hosted grid of overrides with a detail panel, and lets the user page, filter, expire
 * and export overrides. Page_Init restores two values from Session: the include-expired flag and
 * the page size. It also hooks the server-mode data source, so every grid query goes through
 * Overrides_Selecting and OverrideService.ListAllOverrides. The callbacks read a key/value
 * parameter string through CallbackHelper and choose an action by its first key: show details,
 * expire an override, list related overrides, or change the filter or page size. The selected
 * override ID is written to Session by SetDetailsData and read back by Page_Load on later
 * requests, so the detail control keeps showing it.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using TALLENEX.GalveVo.Presentation.Helpers;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxGridView.Export;
using System.Web.SessionState;
using DevExpress.Data.Linq;
using DevExpress.Web.ASPxCallback;
using System.Linq;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxTabControl;
using TALLENEX.GalveVo.Service.Composition;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.GalveVo.Service.StateMachine;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlOverrides : BaseControl
    {
        /// <summary>
        /// Session key that holds the include-expired flag; it is cleared by InitialiseGrid, set by
        /// the DefaultFilter grid callback and read back in Page_Init.
        /// </summary>
        public const string DefaultFilter = "ctlOverrides.ShowExpired";
        /// <summary>
        /// Format string whose {0} is filled with the grid's ID, giving a per-grid Session key for
        /// the chosen page size.
        /// </summary>
        public const string PageSizeKey = "ctlOverrides.{0}.PageSizeKey";
        /// <summary>
        /// Format string whose {0} is filled with the grid's ID, giving the Session key that holds
        /// the override currently shown in the detail panel.
        /// </summary>
        public const string OverrideIdKey = "ctlOverrides.{0}.Id";
        /// <summary>
        /// Activity used in Page_Load to look up the work item of the selected override;
        /// SetDetailsData casts the same enum member to long itself.
        /// </summary>
        public const int ActivityIdKey = (int)ActivityType.TransactionAnalyser;

        /// <summary>
        /// Request-level copy of the include-expired flag; Page_Init restores it from Session and
        /// Overrides_Selecting and SummaryCBP_Callback pass it as IncludeExpired.
        /// </summary>
        private bool _showExpired;
        private ExceptionData _excData;
        private List<long> _rowIds;
        private string _colName; 
        private string _cellValue;
        private long _cvId;
        private CompositionService _compService;
        /// <summary>
        /// Created on demand by the callbacks; Overrides_Selecting replaces it with a new instance
        /// on every query.
        /// </summary>
        private OverrideService _ovdService;
        /// <summary>
        /// ID of the override shown in the detail panel; it is loaded from Session in Page_Load and
        /// replaced in SetDetailsData.
        /// </summary>
        private long? _overrideId;

        #region Properties
        /// <summary>
        /// Each setter returns early when the value is unchanged, so assigning an equal value is a
        /// no-op; none of these properties reads or writes Session.
        /// </summary>
        public bool ShowExpired
        {
            set
            {
                if (_showExpired == value)
                    return;
                _showExpired = value;
            }
            get { return _showExpired; }
        }

        public ExceptionData ExcData
        {
            set
            {
                if (_excData == value)
                    return;
                _excData = value;
            }
            get { return _excData; }
        }

        public List<long> RowIds
        {
            set
            {
                if (_rowIds == value)
                    return;
                _rowIds = value;
            }
            get { return _rowIds; }
        }

        public string ColName
        {
            set
            {
                if (_colName == value)
                    return;
                _colName = value;
            }
            get { return _colName; }
        }

        public string CellValue
        {
            set
            {
                if (_cellValue == value)
                    return;
                _cellValue = value;
            }
            get { return _cellValue; }
        }

        public long CvId
        {
            set
            {
                if (_cvId == value)
                    return;
                _cvId = value;
            }
            get { return _cvId; }
        }

        public CompositionService CompService
        {
            set
            {
                if (_compService == value)
                    return;
                _compService = value;
            }
            get { return _compService; }
        }

        public OverrideService OvdService
        {
            set
            {
                if (_ovdService == value)
                    return;
                _ovdService = value;
            }
            get { return _ovdService; }
        }

        public long? OverrideId
        {
            set
            {
                if (_overrideId == value)
                    return;
                _overrideId = value;
            }
            get { return _overrideId; }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// When the host page reports that Overrides was the last loaded tab, this returns before
        /// InitialiseGrid, so the Session filter, page size and grid selection survive. The cast
        /// requires the control to sit on a pagACInvest page.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();

            //If we're coming back to the transactions tab, we want to preserve the current state to allow the user
            // to navigate new data without having to log back in. As a result, we can skip the initialisation of the grid.
            if (((pagACInvest)this.Page).LastLoadedTabControl == BasePage.ControlTabType.Overrides)
                return;

            InitialiseGrid();
        }

        /// <summary>
        /// Resets the grid to its first-visit state: the include-expired flag goes to false, the
        /// tab at index 2 is shown, the page size is stored as 20, and the selection and focus are
        /// cleared. If the tab at index 2 is not named tabOverrides, no grid is chosen and the page
        /// size and selection are left alone.
        /// </summary>
        protected void InitialiseGrid()
        {
            ASPxGridView activeGrid = null;

            // Clearing the Session key matters because Page_Init would otherwise restore the old
            // flag on the next request.
            Session[ctlOverrides.DefaultFilter] = null;
            this._showExpired = false;

            //Make sure we open up on the correct tab
            pgcEditForm.ActiveTabIndex = 2;

            string activeTabName = pgcEditForm.ActiveTabPage.Name;
            switch (activeTabName)
            {
                case "tabOverrides":
                    activeGrid = this.gvwCompositionOverrides;
                    break;
            }

            if (activeGrid == null)
                return; 

            // Stored now so that Page_Init applies a page size of 20 on the following requests.
            Session[string.Format(ctlOverrides.PageSizeKey, activeGrid.ID)] = 20;

            //Make sure that the correct grid index is reset
            activeGrid.Selection.UnselectAll();
            activeGrid.FocusedRowIndex = -1;
        }


        /// <summary>
        /// Runs before the data source queries, so the include-expired flag and page size restored
        /// here are in place when Overrides_Selecting runs.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            GlobalizationUtil.setThreadCulture(HttpContext.Current.Request);

            //When we're loading the page, we want to preserve the state from our last visit on the page
            var filterObj = Session[ctlOverrides.DefaultFilter];
            // A stored value that does not parse leaves _showExpired false, because TryParse
            // writes false on failure.
            if (filterObj != null) bool.TryParse(filterObj.ToString(), out this._showExpired);

            // The stored value is unboxed as int, which matches what InitialiseGrid and the
            // ChangePageSize callback store.
            if (Session[string.Format(ctlOverrides.PageSizeKey, this.gvwCompositionOverrides.ID)] != null)
                gvwCompositionOverrides.SettingsPager.PageSize =
                        (int)Session[string.Format(ctlOverrides.PageSizeKey, this.gvwCompositionOverrides.ID)];
            else
                gvwCompositionOverrides.SettingsPager.PageSize = 20;

            // Without this subscription the server-mode source would have no queryable to work on.
            dsOverrides.Selecting += new EventHandler<LinqServerModeDataSourceSelectEventArgs>(Overrides_Selecting);
        }
        /// <summary>
        /// Supplies the grid's data. It lists all overrides with no activity filter, includes
        /// expired ones only when ShowExpired is set, and names OverrideId as the row key so the
        /// grid can identify rows.
        /// </summary>
        protected void Overrides_Selecting(object sender, LinqServerModeDataSourceSelectEventArgs e)
        {
            _ovdService = new OverrideService();

            ListAllOverridesRequest req = new ListAllOverridesRequest()
            {
                ActivityId = null,
                IncludeExpired = this.ShowExpired
            };
            ListAllOverridesResponse resp = _ovdService.ListAllOverrides(req);

            e.QueryableSource = resp.OverrideDefinitions.AsQueryable();
            e.KeyExpression = "OverrideId";
        }

        /// <summary>
        /// Rebuilds the detail panel from the override ID kept in Session, because a new request
        /// starts with _overrideId unset. The panel is always put in View mode. Any failure is
        /// logged and swallowed, so the page still renders.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                this._overrideId = this.GetCurrentExceptionId();

                if (this._overrideId.HasValue)
                {
                    this.overrideDetail.OverrideId = this._overrideId.Value;
                    // A missing work item is only logged, and WorkItemId keeps whatever value the
                    // detail control already had.
                    WorkItem wrkItem = WorkItemHelper.GetWorkItemByOverrideId(this._overrideId.Value,
                                                                              ctlOverrides.ActivityIdKey,
                                                                              ContextType.CompositionOverrideCreated);
                    if (wrkItem != null)
                        this.overrideDetail.WorkItemId = wrkItem.WorkItemId;
                    else
                        LoggingManager.Debug("wrkItem is null.");
                }

                this.overrideDetail.OperationMode = OverrideDetail.OperationModeEnum.View;

            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Detail-panel callback. Only the first parameter key decides the action: "d" shows
        /// details, "c" clears them, and "expire" expires an override. Unknown keys do nothing, and
        /// all failures are logged, never rethrown.
        /// </summary>
        protected void compExcDetailsCBP_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            try
            {
                if (!String.IsNullOrEmpty(e.Parameter))
                {
                    var parts = CallbackHelper.GetParameters(e.Parameter);
                    if (parts != null && parts.Count > 0)
                    {
                        switch (parts.Keys.FirstOrDefault())
                        {
                            case "d"://Details
                                long visibleIndex;
                                // The parsed number is passed as SetDetailsData's index, which
                                // that method stores as the override ID.
                                if (Int64.TryParse(parts["d"], out visibleIndex))
                                    this.SetDetailsData(pgcEditForm.ActiveTabPage.Name, visibleIndex);
                                else
                                    LoggingManager.Debug("Override details: Cannot parse visibleIndex.");
                                break;
                            case "c"://clear details
                                // For tabOverrides, ClearDetails has no action, so the panel keeps
                                // its content.
                                this.ClearDetails(pgcEditForm.ActiveTabPage.Name);
                                break;
                            case "expire":
                                try
                                {
                                    long ovdId = 0;
                                    if (this._ovdService == null)
                                        _ovdService = new OverrideService();

                                    // The panel is refreshed only when the ID parses. After
                                    // expiry, SetDetailsData reloads the same override so the
                                    // panel shows its new state.
                                    if (!String.IsNullOrEmpty(parts["expire"]) && Int64.TryParse(parts["expire"], out ovdId))
                                    {
                                        this._ovdService.ExpireOverride(new ExpireOverrideRequest()
                                        {
                                            OverrideId = ovdId,
                                            UserId = SessionCommon.UserName
                                        });

                                        this.SetDetailsData(pgcEditForm.ActiveTabPage.Name, ovdId);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An expiry failure is logged here so it does not reach the
                                    // outer handler; the panel is not refreshed in that case.
                                    LoggingManager.LogGalveVoSystemError("Expire Override:", ex);
                                }
                                break;
                        }
                    }
                    else
                        LoggingManager.Debug("Override details: parts is null.");
                }
                else
                    LoggingManager.Debug("Override details: callback parameter is null or empty.");
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Summary-panel callback. On the tabOverrides tab with a first key of "RelatedOverrides",
        /// it replaces the grid's rows with the overrides for one process and target attribute. Any
        /// other tab or key leaves the grid unchanged.
        /// </summary>
        protected void SummaryCBP_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            try
            {
                if (!String.IsNullOrEmpty(e.Parameter))
                {
                    var parts = CallbackHelper.GetParameters(e.Parameter);
                    if (parts != null && parts.Count > 0)
                    {
                        switch (pgcEditForm.ActiveTabPage.Name)
                        {
                            case "tabOverrides":
                                switch (parts.Keys.FirstOrDefault())
                                {
                                    case "RelatedOverrides":
                                        long procId = 0;
                                        // The parameter must also carry a numeric procId and a
                                        // non-empty attrName; if it does not, the grid is left as
                                        // it is and the gap is logged.
                                        if (!String.IsNullOrEmpty(parts["RelatedOverrides"]) &&
                                            !String.IsNullOrEmpty(parts["procId"]) && Int64.TryParse(parts["procId"], out procId)
                                            && !String.IsNullOrEmpty(parts["attrName"]))
                                        {
                                            if (this._ovdService == null)
                                                this._ovdService = new OverrideService();

                                            ListColumnOverridesRequest req = new ListColumnOverridesRequest()
                                            {
                                                ProcessId = procId,
                                                TargetAttributeName = parts["attrName"],
                                                IncludeExpired = this.ShowExpired
                                            };
                                            ListColumnOverridesResponse resp = this._ovdService.ListColumnOverrides(req);

                                            // The data-source link must be cleared before
                                            // DataSource is set, so the grid binds to this list
                                            // and not to dsOverrides.
                                            gvwCompositionOverrides.DataSourceID = null;
                                            gvwCompositionOverrides.DataSource = resp.OverrideDefinitions.AsQueryable();

                                            gvwCompositionOverrides.DataBind();
                                        }
                                        else
                                            LoggingManager.Debug("RelatedOverrides: Parameters missing or cannot be parsed.");
                                        break;
                                }
                                break;
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Returns null when the Session key is absent. A stored value is a boxed long written by
        /// SetDetailsData, which unboxes to long?.
        /// </summary>
        private long? GetCurrentExceptionId()
        {
            long? exceptionId = null;
            exceptionId = (long?)Session[string.Format(OverrideIdKey, gvwCompositionOverrides.ID)];
            return exceptionId;
        }

        /// <summary>
        /// Looks up the exception by ID and finds its composition rule and the rule column named by
        /// the exception's target attribute. It loads the logic rule by version ID only when that
        /// column has a positive rule ID and the exception carries a rule version.
        /// </summary>
        private void PrepareRuleDetails(string tabName, int exceptionID)
        {
            if (string.IsNullOrEmpty(tabName))
                return;

            // Substring(3) drops the first three characters of the tab name, for example
            // "tabOverrides" becomes "Overrides". A non-empty name shorter than three characters
            // would throw here.
            ExceptionData exceptionData = new ExceptionHelper().GetExceptionById(exceptionID, tabName.Substring(3));

            CompositionRuleHelper helper = new CompositionRuleHelper();
            CompositionRule compRule = helper.GetCompositionRuleByVersionedRuleId(Convert.ToInt32(exceptionData.CompositionId));

            CompositionRuleColumn updateColumn = compRule.Columns.Where(c => c.Name == exceptionData.TargetAttributeName).FirstOrDefault();
            if (updateColumn == null)
                return;

            if (updateColumn.ColumnRuleEntry.RuleId > 0)
            {
                if (exceptionData.RuleVersionId != null)
                {
                    LogicEngineAdmin admin = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());

                    LogicRule rule = admin.GetRuleByVersionId((int)exceptionData.RuleVersionId);
                }
            }
        }

        /// <summary>
        /// Makes the given ID the selected override. It stores the ID in Session for later
        /// Page_Load calls, passes it and its work item to the detail control, and calls
        /// SetupForm(true). Only the tabOverrides tab is handled, and errors are logged.
        /// </summary>
        private void SetDetailsData(string tabName, long index)
        {
            try
            {
                switch (tabName)
                {
                    case "tabOverrides":
                        this._overrideId = index;
                        Session[string.Format(ctlOverrides.OverrideIdKey, gvwCompositionOverrides.ID)] = this._overrideId.Value;
                        this.overrideDetail.OverrideId = this._overrideId.Value;

                        WorkItem wrkItem = WorkItemHelper.GetWorkItemByOverrideId(index, (long)ActivityType.TransactionAnalyser, ContextType.CompositionOverrideCreated);
                        // A missing work item clears WorkItemId instead of keeping the previous
                        // override's value.
                        this.overrideDetail.WorkItemId = wrkItem != null ? (long?)wrkItem.WorkItemId : null;

                        this.overrideDetail.SetupForm(true);
                        break;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        private void ClearDetails(string tabName)
        {
            switch (tabName)
            {
                case "tabOverrides":
                    break;
            }
        }

        /// <summary>
        /// Rebinds the grid that belongs to the active tab. If the tab is not tabOverrides,
        /// activeGrid stays null and DataBind throws. That exception is rethrown to the caller,
        /// cbpOverrides_Callback, which does not catch it.
        /// </summary>
        protected void BindExceptionGrid()
        {
            ASPxGridView activeGrid = null;

            switch (pgcEditForm.ActiveTabPage.Name)
            {
                case "tabOverrides":
                    activeGrid = this.gvwCompositionOverrides;
                    break;
            }

            try
            {
                //Call the DataBind() after the related SelectParameters have been populated.
                activeGrid.DataBind();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Grid callback that updates the include-expired flag or the page size and then rebinds.
        /// Both the Session value and the field are set, so this request's rebind and Page_Init on
        /// later requests agree.
        /// </summary>
        protected void Exceptions_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            var gridView = sender as ASPxGridView;

            if (!String.IsNullOrEmpty(e.Parameters))
            {
                var parts = CallbackHelper.GetParameters(e.Parameters);
                if (parts != null && parts.Count > 0)
                {
                    switch (parts.Keys.FirstOrDefault())
                    {
                        case "DefaultFilter":
                            try
                            {
                                Session[ctlOverrides.DefaultFilter] = this.chkIncExpired.Checked;
                                this._showExpired = this.chkIncExpired.Checked;
                            }
                            catch (Exception ex)
                            {
                                LoggingManager.LogGalveVoSystemError("[DefaultFilter]:", ex);
                            }
                            break;
                        case "ChangePageSize":
                            try
                            {
                                int pageSize;
                                if (!int.TryParse(parts["ChangePageSize"], out pageSize))
                                    return;

                                gridView.SettingsPager.PageSize = pageSize;
                                // Keyed by the grid's ID, matching the key that Page_Init reads.
                                Session[string.Format(ctlOverrides.PageSizeKey, gridView.ID)] = pageSize;

                                //Make sure that the correct grid index is reset
                                gridView.Selection.UnselectAll();
                                gridView.FocusedRowIndex = -1;
                            }
                            catch (Exception ex)
                            {
                                LoggingManager.LogGalveVoSystemError("[ChangePageSize]:", ex);
                            }

                            break;
                    }
                }
            }

            // Runs after either action, or when the parameter is empty or has an unknown key, so
            // the grid always requeries through Overrides_Selecting.
            gridView.DataBind();
        }

        /// <summary>
        /// Used by the markup to mark the page-size option that matches the grid. For example, with
        /// a pager size of 20 the option for 20 gets "selected='selected'" and the others get an
        /// empty string. Every tab name compares against the same grid.
        /// </summary>
        protected string WriteSelectedIndex(int pageSize)
        {
            switch (pgcEditForm.ActiveTabPage.Name)
            {
                case "tabOverrides":
                    return pageSize == gvwCompositionOverrides.SettingsPager.PageSize ? "selected='selected'" : String.Empty;
                default:
                    return pageSize == gvwCompositionOverrides.SettingsPager.PageSize ? "selected='selected'" : String.Empty;
            }
        }

        /// <summary>
        /// Writes the active tab's grid to the response as an Excel, CSV or PDF file. The landscape
        /// layout and font are set before each write, and PDF also gets 1-unit margins and keeps
        /// group row states. The Filter, ExportToXML and ColumnsChooser items do nothing on the
        /// server.
        /// </summary>
        protected void mnuToolbar_ItemClick(object source, DevExpress.Web.ASPxMenu.MenuItemEventArgs e)
        {
            ASPxGridViewExporter activeExportGrid = null;
            switch (pgcEditForm.ActiveTabPage.Name)
            {
                case "tabOverrides":
                    activeExportGrid = this.gridExportOverrides;
                    break;
            }

            // Any tab other than tabOverrides has no exporter, so the click is ignored.
            if (activeExportGrid == null)
                return;

            switch (e.Item.Name)
            {
                case "ExportToExcel":
                    activeExportGrid.Landscape = true;
                    activeExportGrid.Styles.Default.Font.Name = "Gill Sans MT";
                    activeExportGrid.Styles.Default.Font.Size = new FontUnit("8pt");
                    activeExportGrid.WriteXlsToResponse();
                    break;
                case "ExportToCSV":
                    activeExportGrid.Landscape = true;
                    activeExportGrid.Styles.Default.Font.Name = "Gill Sans MT";
                    activeExportGrid.Styles.Default.Font.Size = new FontUnit("8pt");
                    activeExportGrid.WriteCsvToResponse();
                    break;
                case "ExportToPDF":
                    activeExportGrid.Landscape = true;
                    activeExportGrid.LeftMargin = 1;
                    activeExportGrid.RightMargin = 1;
                    activeExportGrid.TopMargin = 1;
                    activeExportGrid.BottomMargin = 1;
                    activeExportGrid.PreserveGroupRowStates = true;
                    activeExportGrid.Styles.Default.Font.Name = "Gill Sans MT";
                    activeExportGrid.Styles.Default.Font.Size = new FontUnit("8pt");
                    activeExportGrid.WritePdfToResponse();
                    break;
                case "Filter":
                    //Do nothing, the code for the selected item will be handled by the java script included on the page
                    break;
                case "ExportToXML":
                    //Do nothing, the code for the selected item will be handled by the java script included on the page
                    break;
                case "ColumnsChooser":
                    //Do nothing, the code for the selected item will be handled by the java script included on the page
                    break;

            }
        }
        #endregion

        #region Exception Comment Filtering
        /// <summary>
        /// HTML-encodes the text first and then turns each Environment.NewLine into a &lt;br /&gt;
        /// tag, so the inserted tags are not encoded. A line break that differs from
        /// Environment.NewLine is left as it is, and a null container throws.
        /// </summary>
        protected static string GetCommentsWithNewLines(object container)
        {
            return HttpUtility.HtmlEncode(container.ToString()).Replace(Environment.NewLine, "<br />");
        }
        /// <summary>
        /// Rebinds the grid when the callback panel posts back; the callback parameter is ignored.
        /// </summary>
        protected void cbpOverrides_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            this.BindExceptionGrid();
        }

        /// <summary>
        /// Returns a row's Comment text to the client. A parameter of -1 means the first selected
        /// row, so at least one row must be selected; any other value is a visible row index. A
        /// non-numeric parameter throws in Convert.ToInt32.
        /// </summary>
        protected void cbkFormatAllComments_Callback(object source, CallbackEventArgs e)
        {
            int index = Convert.ToInt32(e.Parameter);
            if (index != -1)
            {

#pragma warning disable 612,618
                // Convert.ToString turns a null comment into an empty string instead of throwing.
                e.Result = Convert.ToString(gvwCompositionOverrides.GetRowValues(index, "Comment"));
#pragma warning restore 612,618
            }
            else
            {
#pragma warning disable 612,618
                List<object> values = gvwCompositionOverrides.GetSelectedFieldValues("Comment");
#pragma warning restore 612,618
                e.Result = (String)values[0];
            }
        }

        /// <summary>
        /// Returns a row's ExceptionMessage in the same way as the comment callback: -1 reads the
        /// first selected row, any other value is a visible row index.
        /// </summary>
        protected void cbkFormatAllExpValues_Callback(object source, CallbackEventArgs e)
        {
            int index = Convert.ToInt32(e.Parameter);
            if (index != -1)
            {
#pragma warning disable 612,618
                // Unlike the comment callback, this calls ToString directly, so a null
                // ExceptionMessage throws.
                e.Result = gvwCompositionOverrides.GetRowValues(index, "ExceptionMessage").ToString();
#pragma warning restore 612,618
            }
            else
            {
#pragma warning disable 612,618
                List<object> values = gvwCompositionOverrides.GetSelectedFieldValues("ExceptionMessage");
#pragma warning restore 612,618
                e.Result = (string)values[0];
            }
        }

        /// <summary>
        /// Clears focus after paging, so no row stays focused from the previous page.
        /// </summary>
        protected void gvwCompositionOverrides_PageIndexChanged(object sender, EventArgs e)
        {
            var gridView = (ASPxGridView)sender;
            //Make sure that the correct grid index is reset
            gridView.FocusedRowIndex = -1;
        }

        /// <summary>
        /// Adds "Empty" and "Not Empty" entries to every column's header filter, at positions 1 and
        /// 2. For a field named Comment the queries are "[Comment] is null OR [Comment] = ''" and
        /// its negation. Inserting at position 2 requires the list to already hold at least one
        /// item.
        /// </summary>
        protected void Exceptions_HeaderFilterFillItems(object sender, ASPxGridViewHeaderFilterEventArgs e)
        {
            FilterValue emptyFilterItem = new FilterValue("Empty", null);
            emptyFilterItem.Query = String.Format("[{0}] is null OR [{0}] = ''", e.Column.FieldName);

            FilterValue notEmptyFilterItem = new FilterValue("Not Empty", null);
            notEmptyFilterItem.Query = String.Format("[{0}] is not null AND [{0}] != ''", e.Column.FieldName);

            e.Values.Insert(1, emptyFilterItem);
            e.Values.Insert(2, notEmptyFilterItem);
        }

        /// <summary>
        /// Leaves the grid's default auto-filter handling unchanged.
        /// </summary>
        protected void gvwCompositionOverrides_ProcessColumnAutoFilter(object sender, ASPxGridViewAutoFilterEventArgs e)
        {

        }

        /// <summary>
        /// Leaves row rendering unchanged.
        /// </summary>
        protected void Exceptions_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
        {

        }

        /// <summary>
        /// Leaves data cell rendering unchanged.
        /// </summary>
        protected void Exceptions_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
        {

        }

        #endregion

        #region Transaction Analyser Popup Methods
        /// <summary>
        /// Leaves the parameter callback panel's content unchanged.
        /// </summary>
        protected void cbpParams_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {

        }
        #endregion

        /// <summary>
        /// Sets no Result, so the client callback receives no data.
        /// </summary>
        protected void cbHelper_Callback(object source, CallbackEventArgs e)
        {

        }
    }
}
