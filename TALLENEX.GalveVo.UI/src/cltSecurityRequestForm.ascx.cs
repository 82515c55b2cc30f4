/*
 * Lets a user pick a vendor schema, choose or create a data-request template in a grid, edit it in
 * a Design view, edit its list of requested securities in a Request view, and save, copy,
 * deactivate, run or import it. State lives in session: the schema name, the active
 * DataRequestForm (a template plus FormData with a RequestItems table), the view index and the
 * filter-row flags. Page_Load restores the view and binds the schema combo and template grid.
 * LoadViewContent then shows the panels and fills them through per-vendor load methods. Saves
 * validate, copy the editors into template data, save, and reload the form by the returned id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.Data;
using TALLENEX.GalveVo.Service.DataRequest;
using TALLENEX.GalveVo.Service.Import.ImportHelpers;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;
using System.Collections;
using DevExpress.Data;
using TALLENEX.GalveVo.Utilities;
using System.Data;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using DevExpress.Web.ASPxClasses;
using DevExpress.Utils;
using DevExpress.Utils.Menu;

using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.TM.Framework.Metadata.Manager;

using TALLENEX.TM.Framework.DDL.SearchCriteria;
using TALLENEX.TM.Framework.DDL.SearchResults;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using System.Web.UI.HtmlControls;
using DevExpress.Web.ASPxCallback;
using DevExpress.Web.ASPxPopupControl;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxUploadControl;
using System.IO;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.UI
{
    public partial class cltSecurityRequestForm : BaseControl
    {
        /// <summary>
        /// Session key for the active view, stored as a boxed int taken from ViewsEnum. InitControl
        /// sets it to null on a fresh entry, and LoadLastView treats null as "keep the current
        /// view". cbkSave_Callback, cbkIsDirtySave_Callback and both vendor save methods unbox it
        /// directly, so they need it to have been written first.
        /// </summary>
        public const string ACTIVE_VIEW_INDEX = "cltSecurityRequestForm.ActiveViewIndex";
        /// <summary>
        /// View numbers cast to int and compared with mView.ActiveViewIndex. Because
        /// ActiveViewIndex picks views by position, this order must match the order of the views in
        /// the MultiView: Request is 0 and Design is 1.
        /// </summary>
        private enum ViewsEnum { Request = 0, Design };

        /// <summary>
        /// One DDLService shared by every template, form and lookup built in this control instance
        /// during a request. Each operation pairs it with its own SimpleDataAccess opened on the
        /// default connection string.
        /// </summary>
        private TALLENEX.TM.Framework.DDL.DDLService _ddlService = new TALLENEX.TM.Framework.DDL.DDLService();
        private VisualizationHelper __helper;
        /// <summary>
        /// Returns the assigned helper, or a new VisualizationHelper when none has been assigned.
        /// That new instance is not stored, so each read without an assignment yields a different
        /// object.
        /// </summary>
        public VisualizationHelper Helper
        {
            get
            {
                return __helper ?? new VisualizationHelper();
            }
            set { __helper = value; }
        }

        #region data member properties

        /// <summary>
        /// Per-request copy of the session form. Handlers refresh it from
        /// SessionCommon.ActiveDataRequestForm before use because the control is rebuilt on each
        /// request. Page_Load sets it, and the save, load and callback paths set it again after
        /// they replace the session form.
        /// </summary>
        private TALLENEX.GalveVo.Service.DataRequest.DataRequestForm _activeDataRequestForm;
        /// <summary>
        /// The getter reads straight from session, so it reflects a replacement made by
        /// LoadDataRequestIntoSession at once. The setter writes only the private field and leaves
        /// the session unchanged.
        /// </summary>
        public TALLENEX.GalveVo.Service.DataRequest.DataRequestForm ActiveDataRequestForm
        {
            get { return SessionCommon.ActiveDataRequestForm; }
            set { _activeDataRequestForm = value; }
        }

        /// <summary>
        /// Item lists for the combo editors in the requested-items grid, read from the cache by
        /// LoadRequestedGridColumn1Combo and LoadRequestedGridColumn3Combo. They stay null until
        /// one of those runs in the current request, and the third-column list is filled only for
        /// the "Bloomberg" schema.
        /// </summary>
        private List<string> _activeRequestedGridColumn1List;
        private List<string> _activeRequestedGridDataColumn3List;

        /// <summary>
        /// Builds a BloombergDataRequestTemplate on a fresh SimpleDataAccess for the default
        /// connection and returns its underlying schema id. LoadSecIdAndYellowLookups binds its
        /// lookup combos only when this id is positive, and LupObjDs_Inserting passes it as the
        /// schemaId of a new lookup.
        /// </summary>
        private long GetSchemaId_dreq()
        {
            cltSecurityRequestForm control = this;
            return new BloombergDataRequestTemplate(control._ddlService, new TALLENEX.TM.Framework.DDL.SimpleDataAccess(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString())).GetUnderlyingSchemaId();
        }
        /// <summary>
        /// The schema name chosen in cbxSchema and kept in session. It is null after InitControl
        /// until cbpReloadFormTemplates_Callback sets it. Every vendor branch in this control
        /// compares it with exact, case-sensitive string literals.
        /// </summary>
        private string GetSchemaName()
        {
            return SessionCommon.ActiveRequestFormSchemaName;
        }

        private int GetSelectedTemplateId()
        {
            ASPxGridView grd = FindTemplateGrid();

            List<object> vals = grd.GetSelectedFieldValues("Id");
            if (vals.Count == 0) return 0;
            // The grid can report several selected keys; the last one is treated as the current
            // template. An empty selection yields 0, which callers treat as "no template".
            return int.Parse(vals[vals.Count - 1].ToString());
        }

        /// <summary>
        /// Walks the control tree cbpMain, securityinputformSplitter, lhsCBP and
        /// cbpReloadFormTemplates down to grdFormTemplates. The chain must match the markup: if any
        /// id is renamed or moved, a FindControl returns null and the next call in the chain
        /// throws. Callers look the grid up again each time instead of keeping a reference.
        /// </summary>
        private ASPxGridView FindTemplateGrid()
        {
             return (ASPxGridView)cbpMain.FindControl("securityinputformSplitter").FindControl("lhsCBP").FindControl("cbpReloadFormTemplates").FindControl("grdFormTemplates");
        }

        #endregion

        #region page behavior

        /// <summary>
        /// Called through BaseControl to set the control up for its tab. A fresh entry puts the
        /// control in the Request view with no schema. Because no form is loaded, the next
        /// LoadViewContent then moves the user on to Design.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();
            // A postback that stays on this tab keeps its session state; only first entry or a
            // switch back from another tab resets the active schema, form and view.
            if (((pagACInvest)Page).LastLoadedTabControl == BasePage.ControlTabType.SecurityRequestForm && IsPostBack) return;

            
            // Clears the active schema, form and view index so a fresh entry starts in the Request
            // view with nothing loaded.
            SessionCommon.ActiveRequestFormSchemaName = null;
            SessionCommon.ActiveDataRequestForm = null;
            // Invalidating this dependency key also drops every cached list registered under it,
            // such as the requested-grid combo lists.
            Common.InvalidateCache("DataRequestDependencyCacheKey");
            Session[ACTIVE_VIEW_INDEX] = null;
            // The session key has just been cleared, so LoadLastView finds null and leaves this
            // Request index in place instead of overriding it.
            mView.ActiveViewIndex = (int)ViewsEnum.Request;
            
            // Hides the button named btnHidefilter in the requested-items grid's title template on
            // each fresh entry. The cast and the Visible assignment need that button to exist in
            // the template.
            ASPxButton btnHideFilter = (ASPxButton)grdRequestedItems.FindTitleTemplateControl("btnHidefilter");
            btnHideFilter.Visible = false;
        }

        /// <summary>
        /// Runs on every request, callbacks included. Each callback handler therefore starts with
        /// the view restored, the schema combo and template grid bound, and _activeDataRequestForm
        /// set from session. Any exception is logged and swallowed, which leaves the page partly
        /// loaded with no message to the user. lblMessage is emptied first so an old message never
        /// carries over.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                lblMessage.Text = "";
                // The view must be restored from session before content loads, because
                // LoadViewContent branches on mView.ActiveViewIndex.
                LoadLastView(mView);
                // The schema combo is bound on every load so its items are present for
                // cbpReloadFormTemplates_Callback, which reads its Text.
                LoadDataSourceSchemas();
                // The template grid is bound here, before any callback handler runs, because those
                // handlers read selected keys and row values from it.
                LoadFormTemplateListGrid();
                // Copied into the field so the handlers in this request read the same form
                // instance that the session holds.
                _activeDataRequestForm = SessionCommon.ActiveDataRequestForm;
                LoadViewContent(mView, _activeDataRequestForm);
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        #endregion

        #region Load master grid

        /// <summary>
        /// Binds grdFormTemplates to the templates of the session schema, using a SimpleDataAccess
        /// that lives only for this call. Callers that add, change or deactivate templates first
        /// invalidate the "FormTemplateList" cache entry, so the reload shows the change. Errors
        /// are only logged.
        /// </summary>
        protected void LoadFormTemplateListGrid()
        {
            try
            {
                using (var sda = new TALLENEX.TM.Framework.DDL.SimpleDataAccess(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
                {
                    ASPxGridView grd = FindTemplateGrid();

                    // With no vendor schema chosen the grid is left unbound, so it shows no
                    // templates.
                    if (GetSchemaName() != null && GetSchemaName() != "")
                    {
                        // The key field name "Id" must match the name passed to
                        // GetSelectedFieldValues and GetRowValues throughout this control, because
                        // selection works on these key values.
                        grd.KeyFieldName = "Id";
                        grd.DataSource = DataRequest.GetTemplateList(GetSchemaName(), _ddlService, sda);
                        grd.DataBind();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Handles client calls on the template grid. One parameter string can refresh the list
        /// and, when it is exactly "showFilterRow" or "hideFilterRow", toggle the filter row.
        /// Exceptions are not caught in this handler.
        /// </summary>
        protected void grdFormTemplates_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            // CallbackHelper parses the parameter string into named arguments. Only the presence
            // of "refresh" is tested, not its value.
            var args = CallbackHelper.GetParameters(e.Parameters);
            // A "refresh" argument drops the cached template list so the grid is rebuilt from the
            // database.
            if (args.ContainsKey("refresh"))
            {
                Common.InvalidateCache("FormTemplateList");
                LoadFormTemplateListGrid();
            }
            // The raw parameter is compared as well as parsed, so a plain "showFilterRow" or
            // "hideFilterRow" string toggles the filter row. The choice is kept in session so it
            // survives later callbacks.
            if (e.Parameters == "showFilterRow")
            {                
                SessionCommon.ShowTemplateGridFilterRow = true;
                (sender as ASPxGridView).Settings.ShowFilterRow = true;
            }
            else if (e.Parameters == "hideFilterRow")
            {
                SessionCommon.ShowTemplateGridFilterRow = false;
                (sender as ASPxGridView).Settings.ShowFilterRow = false;
            }
        }

        /// <summary>
        /// Reapplies the filter-row choice saved by grdFormTemplates_CustomCallback whenever
        /// auto-filtering runs, so filtering never changes whether the row is shown.
        /// </summary>
        protected void grdFormTemplates_ProcessColumnAutoFilter(object sender, ASPxGridViewAutoFilterEventArgs e)
        {
            (sender as ASPxGridView).Settings.ShowFilterRow = SessionCommon.ShowTemplateGridFilterRow;
        }

        /// <summary>
        /// Rebinds the template list after the page changes, because the grid's data source is
        /// assigned in code on each request.
        /// </summary>
        protected void grdFormTemplates_PageIndexChanged(object sender, EventArgs e)
        {
            // On a grid callback, paging drops the selection so that a row from the old page is
            // never taken as the current template.
            if (((ASPxGridView)sender).IsCallback)
            {               
               ((ASPxGridView)sender).Selection.UnselectAll();
            }
            LoadFormTemplateListGrid();
        }

        #endregion

        #region LHS methods

        /// <summary>
        /// Binds cbxSchema, the vendor schema combo, from the data source set up for it in markup.
        /// A failure is only logged.
        /// </summary>
        protected void LoadDataSourceSchemas()
        {
            try
            {
                cbxSchema.DataBind();
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Runs when the user picks a schema. The combo is looked up by its path inside cbpMain,
        /// and the local variable hides the field of the same name. After the new name is saved to
        /// session, the template list and the popup lookup values are rebuilt. The active form in
        /// session is left as it was.
        /// </summary>
        protected void cbpReloadFormTemplates_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            try {

                var args = CallbackHelper.GetParameters(e.Parameter);

                ASPxComboBox cbxSchema = (ASPxComboBox)cbpMain.FindControl("securityinputformSplitter").FindControl("lhsCBP").FindControl("cbxSchema");
                if (cbxSchema != null)
                {
                    ASPxGridView grd = FindTemplateGrid();

                    // A "clear" argument drops the template selection before the template list is
                    // reloaded for the newly chosen schema.
                    if (args.ContainsKey("clear")) grd.Selection.UnselectAll();


                    // The combo text becomes the schema name; the code compares it with
                    // "Bloomberg" and "Reuters" in many places.
                    SessionCommon.ActiveRequestFormSchemaName = cbxSchema.Text;
                    // The cached list is dropped before the reload so the grid does not reuse a
                    // list cached for the previous schema.
                    Common.InvalidateCache("FormTemplateList");
                    LoadFormTemplateListGrid();
                    LoadPopupLookupValues();
                }
            }
            catch (Exception ex)
            {
               LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        #endregion

        #region attribute functions

        /// <summary>
        /// Shows or hides the panels of one view. For Design, it also binds the lookup combos of
        /// whichever vendor panel stays visible. For example, with schema "Reuters" and isVisible
        /// true, cbpFormDesign and cbpReuters show, cbpBloomberg is hidden, and only the input
        /// list, connection, report template, schedule and id-type combos are bound. With isVisible
        /// false every panel of the view is hidden and nothing is bound. The SimpleDataAccess
        /// opened here serves the template objects built for the lookups and is disposed at the
        /// end.
        /// </summary>
        private void SetViewContentVisibility(ViewsEnum viewName, bool isVisible)
        {
            try
            {
                using (var sda = new TALLENEX.TM.Framework.DDL.SimpleDataAccess(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
                {
                    switch (viewName)
                    {
                        case ViewsEnum.Design:
                            // Both vendor panels are first set to the requested state, and then
                            // only the panel for the active schema stays visible. An unknown,
                            // non-empty schema name leaves both panels showing.
                            cbpFormDesign.Visible = isVisible;
                            cbpBloomberg.Visible = isVisible;
                            cbpReuters.Visible = isVisible;
                            var schema = GetSchemaName();
                            if (schema == "Bloomberg")
                            {
                                cbpBloomberg.Visible = isVisible;
                                cbpReuters.Visible = false;
                            }
                            else if (schema == "Reuters")
                            {
                                cbpReuters.Visible = isVisible;
                                cbpBloomberg.Visible = false;
                            }
                            else if (String.IsNullOrEmpty(schema))
                            {
                                cbpBloomberg.Visible = false;
                                cbpReuters.Visible = false;
                            }

                            // Lookup lists are bound only for the visible vendor panel, which
                            // avoids database round trips for the hidden one.
                            if (cbpBloomberg.Visible)
                            {
                                // These template objects only supply lookup data to the load
                                // methods. They are not stored and do not replace the template of
                                // the session form.
                                var dreq = new BloombergDataRequestTemplate(_ddlService, sda);
                                LoadPrograms(dreq);
                                LoadReplyFiles(dreq);
                                LoadConnections();
                                LoadSecIdAndYellowLookups();
                            }

                            if (cbpReuters.Visible)
                            {

                                ReutersDataRequestTemplate dreq = new ReutersDataRequestTemplate(_ddlService, sda);

                                LoadInputItemsList(dreq);
                                LoadReutersConnections();
                                LoadReportTemplatesList(dreq);
                                LoadSchedulesList(dreq);
                                LoadIdTypeLookup();
                            }
                            break;
                        // The Request case only toggles cbpRequestData and the schedule inputs. It
                        // binds no data; LoadDataRequestAndTemplateForm does that afterwards.
                        case ViewsEnum.Request:
                            cbpRequestData.Visible = isVisible;
                            // Only Bloomberg requests take a run date and time; for Reuters the
                            // scheduling inputs are hidden.
                            if (GetSchemaName() == "Bloomberg")
                            {
                                chkImmediate.Visible = true;
                                dtRunDate.Visible = true;
                                lblRunTime.Visible = true;
                                timeRun.Visible = true;
                            }
                            else
                            {
                                chkImmediate.Visible = false;
                                dtRunDate.Visible = false;
                                lblRunTime.Visible = false;
                                timeRun.Visible = false;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        #endregion

        #region methods
        /// <summary>
        /// Handles the main panel's commands. "select" reloads the template list and highlights the
        /// row with the given Id, and with "load" also loads it. "clear" drops the selection and
        /// resets the editors. "deactivate" retires the selected template. The keys are tested in
        /// that order, and the first two return, so one call runs only one of them. Nothing here is
        /// caught, so an exception reaches the callback.
        /// </summary>
        protected void cbpMain_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            var args = CallbackHelper.GetParameters(e.Parameter);
            if (args.ContainsKey("select"))
            {

                ASPxGridView grd = FindTemplateGrid();

                // The list is rebuilt before the row scan so the row indexes refer to current
                // data, including a template saved just before this call.
                Common.InvalidateCache("FormTemplateList");
                LoadFormTemplateListGrid();
                grd.Selection.UnselectAll();

                // Finds the row by comparing key values as strings, then moves the pager to the
                // page that holds the row. For example, with a page size of 10, row 23 gives page
                // 2.
                for (int i = 0; i < grd.VisibleRowCount; i++)
                {
                    if (grd.GetRowValues(i, "Id") != null)
                    {
                        // Each row's key is turned into text and compared with the "select"
                        // argument. For example, a row with Id 42 matches the argument "42".
                        string x = grd.GetRowValues(i, "Id").ToString();

                        if (x == args["select"])
                        {
                            grd.PageIndex = i / grd.SettingsPager.PageSize;
                            grd.Selection.SelectRow(i);
                            // "load" also pulls the template into session and redraws the content,
                            // while a bare "select" only highlights the row.
                            if (args.ContainsKey("load"))
                            {
                                // The session form is loaded only if it is still null; otherwise
                                // only its Template is replaced, and FormData is kept.
                                long val = Convert.ToInt64(args["select"]);
                                LoadDataRequestIntoSession(val);
                                _activeDataRequestForm = SessionCommon.ActiveDataRequestForm;
                                LoadViewContent(mView, _activeDataRequestForm);
                            }
                            break;
                        }
                    }
                }
                return;
            }

            // A clear leaves the session form in place. Only the grid selection and the editors
            // are reset.
            if (args.ContainsKey("clear"))
            {

                ASPxGridView grd = FindTemplateGrid();
                grd.Selection.UnselectAll();
                ClearAllFields();
                return;
            }

            // Deactivation goes through DataRequestTemplate.Deactivate with its own
            // SimpleDataAccess. With no selected row nothing happens. This branch clears neither
            // the editors nor the session form.
            if(args.ContainsKey("deactivate"))
            {
                ASPxGridView grd = FindTemplateGrid();
                List<object> vals = grd.GetSelectedFieldValues("Id");
                if (vals.Count > 0)
                {
                    using(TALLENEX.TM.Framework.DDL.SimpleDataAccess sda = new TALLENEX.TM.Framework.DDL.SimpleDataAccess(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
                    {
                        // Deactivation uses the last selected Id, the same rule as
                        // GetSelectedTemplateId.
                        DataRequestTemplate.Deactivate(Convert.ToInt32(vals[vals.Count - 1]), _ddlService, sda);
                    }
                    // The cache entry is dropped and the list reloaded so the grid reflects the
                    // template's new state.
                    Common.InvalidateCache("FormTemplateList");
                    LoadFormTemplateListGrid();
                    grd.Selection.UnselectAll();
                }
            }
        }
        /// <summary>
        /// Fills the current view from a form. Request with a form shows the request panel and
        /// loads the vendor editors and grid. Request with no form hands the user over to Design.
        /// Design with a named template shows and fills the vendor panel. SetButtonState runs last
        /// on every path that does not throw, so the toolbar matches the final view index.
        /// </summary>
        private void LoadViewContent(MultiView mv, TALLENEX.GalveVo.Service.DataRequest.DataRequestForm dataRequestForm)
        {
            try
            {
                switch (mv.ActiveViewIndex)
                {
                    case (int)ViewsEnum.Design:
                        // Reading dataRequestForm.Template.TemplateData assumes the form has a
                        // template. If it is null, the exception is caught below and logged, and
                        // the panels stay as they were.
                        if (dataRequestForm != null)
                        {
                            // The Design view is filled only when the loaded template has a form
                            // name; an unnamed template leaves the panels in their current state.
                            if (!string.IsNullOrEmpty(dataRequestForm.Template.TemplateData.FormName))
                            {
                                SetViewContentVisibility(ViewsEnum.Design, true);
                                LoadDataRequestAndTemplateForm(dataRequestForm);
                            }
                        }
                        else
                            SetViewContentVisibility(ViewsEnum.Design, false);
                        break;
                    case (int)ViewsEnum.Request:
                        if (dataRequestForm != null)
                        {
                                // The Request view is filled with the same loader as Design, so
                                // the vendor editors are populated even when only the request
                                // panel is visible.
                                SetViewContentVisibility(ViewsEnum.Request, true);
                                LoadDataRequestAndTemplateForm(dataRequestForm);
                        }
                        else
                        {
                            SetViewContentVisibility(ViewsEnum.Request, false);

                            // With nothing loaded, the Request view has nothing to show, so the
                            // control moves the user to Design to start a new template.
                            if (SessionCommon.ActiveDataRequestForm == null)
                            {
                                Session[ACTIVE_VIEW_INDEX] = (int)ViewsEnum.Design;
                                mView.ActiveViewIndex = (int)ViewsEnum.Design;
                                LoadLastView(mView);
                                SetViewContentVisibility(ViewsEnum.Design, true);
                                // Toolbar items are addressed by position: 2 is shown only in
                                // Design, and 3 and 4 only in Request. Reordering the menu markup
                                // breaks this.
                                mnuToolbarActions.Items[3].Visible = false;
                                mnuToolbarActions.Items[4].Visible = false;
                                mnuToolbarActions.Items[2].Visible = true;
                                mnuToolbarActions.Items[2].ClientEnabled = true;
                                txtName.Enabled = true;
                            }
                        }
                        break;
                    default:
                        break;
                }

                SetButtonState();
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Applies the toolbar and name-box state for the current view. In Request the name cannot
        /// be edited and toolbar items 3 and 4 show. In Design the name is editable, and item 2
        /// shows and is enabled on the client.
        /// </summary>
        private void SetButtonState()
        {
            if (mView.ActiveViewIndex == (int)ViewsEnum.Request)
            {
                mnuToolbarActions.Items[3].Visible = true;
                mnuToolbarActions.Items[4].Visible = true;
                mnuToolbarActions.Items[2].Visible = false;
                mnuToolbarActions.Items[2].ClientEnabled = false;
                txtName.Enabled = false;
                SetupRequestedGridFilter();
            }
            else
            {
                mnuToolbarActions.Items[3].Visible = false;
                mnuToolbarActions.Items[4].Visible = false;
                mnuToolbarActions.Items[2].Visible = true;
                mnuToolbarActions.Items[2].ClientEnabled = true;
                txtName.Enabled = true;
            }
        }

        /// <summary>
        /// Dispatches to the vendor loader by exact schema name. Any other name, null included,
        /// loads nothing, although the caller still applies the visibility it chose. Loader
        /// exceptions are logged here so the view still renders; one example is a stored program
        /// name that is missing from its combo.
        /// </summary>
        private void LoadDataRequestAndTemplateForm(TALLENEX.GalveVo.Service.DataRequest.DataRequestForm dataRequestForm)
        {
            try {
                if (dataRequestForm != null)
                {
                    var schema = GetSchemaName();
                    switch (schema)
                    {
                        case "Bloomberg":
                            LoadDataRequestAndTemplateForm_Bloomberg(dataRequestForm);
                            break;
                        case "Reuters":
                            LoadDataRequestAndTemplateForm_Reuters(dataRequestForm);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Puts a template into session by id. A new form is built from the database only when
        /// session holds none. A vendor template is then loaded for the same id and replaces the
        /// form's Template; the vendor class depends on the session schema. For example, after a
        /// save returns 57, the caller nulls the session form, and this call rebuilds both the form
        /// data and the template for 57.
        /// </summary>
        private void LoadDataRequestIntoSession(long templateId)
        {
            using (var sda = new TALLENEX.TM.Framework.DDL.SimpleDataAccess(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
            {
                // Reuses an existing session form, so callers that want a fresh FormData must set
                // SessionCommon.ActiveDataRequestForm to null first.
                if (SessionCommon.ActiveDataRequestForm == null)
                {
                    // The DataRequestForm returned by Load is the value stored in session.
                    SessionCommon.ActiveDataRequestForm = new TALLENEX.GalveVo.Service.DataRequest.DataRequestForm(_ddlService, sda).Load(templateId);
                }
                    // Any schema other than "Bloomberg" loads as a Reuters template.
                    if (GetSchemaName() == "Bloomberg")
                    {
                        BloombergDataRequestTemplate requestTemplate = new BloombergDataRequestTemplate(_ddlService, sda);
                        requestTemplate.Load(templateId);
                        SessionCommon.ActiveDataRequestForm.Template = requestTemplate;
                    }
                    else
                    {
                        ReutersDataRequestTemplate requestTemplate = new ReutersDataRequestTemplate(_ddlService, sda);
                        requestTemplate.Load(templateId);
                        SessionCommon.ActiveDataRequestForm.Template = requestTemplate;
                    }
            }
        }
        #endregion

        #region Main panel call back
        /// <summary>
        /// Highlights a template by Id after the template list is reloaded. It does not load the
        /// template into session or touch the editors. Exceptions are logged.
        /// </summary>
        protected void cbpLHS_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            try {
                // An empty parameter is ignored before parsing.
                if (string.IsNullOrEmpty(e.Parameter)) return;

                var args = CallbackHelper.GetParameters(e.Parameter);
                if (args.ContainsKey("select"))
                {

                    ASPxGridView grd = FindTemplateGrid();

                    Common.InvalidateCache("FormTemplateList");
                    LoadFormTemplateListGrid();
                    grd.Selection.UnselectAll();

                    for (int i = 0; i < grd.VisibleRowCount; i++)
                    {
                        if (grd.GetRowValues(i, "Id") != null)
                        {
                            string x = grd.GetRowValues(i, "Id").ToString();

                            if (x == args["select"])
                            {
                                grd.PageIndex = i / grd.SettingsPager.PageSize;
                                grd.Selection.SelectRow(i);                                
                                break;
                            }
                        }
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }            
        }

        /// <summary>
        /// Applies the saved view index, sets the mode link text and refreshes the toolbar. For
        /// example, with session holding 1, the Design view becomes active and the link reads "Data
        /// Request". With nothing stored, the current index stays and the text follows it.
        /// </summary>
        private void LoadLastView(MultiView mv)
        {
            try
            {
                object val = Session[ACTIVE_VIEW_INDEX];
                int viewIndex;
                if (val != null)
                {
                    // The cast assumes the session value was stored as a boxed int, which every
                    // writer in this control does.
                    viewIndex = (int)val;
                }
                else
                {
                    viewIndex = -1;
                }

                // Only indexes 0 to 2 are applied; null or any other stored value leaves the
                // current view as it is.
                if (viewIndex > -1 && viewIndex < 3)
                {
                    mv.ActiveViewIndex = viewIndex;    
                }

                // The link names the view the user would switch to, so it reads the opposite of
                // the current view.
                if (mv.ActiveViewIndex != (int)ViewsEnum.Request)
                {
                    hypViewMode.Text = "Data Request";
                }
                else
                {
                    hypViewMode.Text = "Form Design";
                }

                SetButtonState();
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Drives view switches and template loading for the content panel. The argument keys are
        /// tried in this order: "view", "loadtemplateAndrequestform", "loadnewtemplate",
        /// "reloadtemplate", "clear", "newtemplate", and only the first one present runs. Each
        /// branch that changes views writes the index to session before calling LoadLastView, so
        /// later requests restore the same view.
        /// </summary>
        protected void cbpContent_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            try
            {
                object val = Session[ACTIVE_VIEW_INDEX];
                int currentViewIndex = -1;
                if (val != null)
                {
                    currentViewIndex = (int)val;
                }

                var args = CallbackHelper.GetParameters(e.Parameter);
                if (args.ContainsKey("view"))
                {
                    _activeDataRequestForm = SessionCommon.ActiveDataRequestForm;
                    // The value compared is the link text set in LoadLastView. Any value other
                    // than "Data Request" is treated as a switch to Design.
                    if (args["view"] == "Data Request")
                    {
                        // Switching to Request is allowed only when the template passes validation
                        // (result 0); otherwise the view stays where it is.
                        if (IsValidTemplate() == 0)
                        {
                            Session[ACTIVE_VIEW_INDEX] = (int)ViewsEnum.Request;
                            mView.ActiveViewIndex = (int)ViewsEnum.Request;
                            LoadLastView(mView);
                        }
                    }
                    else
                    {
                        // Navigating to design view
                        if (_activeDataRequestForm.Template != null)
                        {
                            Session[ACTIVE_VIEW_INDEX] = (int)ViewsEnum.Design;
                            mView.ActiveViewIndex = (int)ViewsEnum.Design;
                            LoadLastView(mView);
                        }
                        else
                        {
                            // With no template on the session form, the Design request becomes a
                            // Request view instead.
                            Session[ACTIVE_VIEW_INDEX] = (int)ViewsEnum.Request;
                            mView.ActiveViewIndex = (int)ViewsEnum.Request;
                            LoadLastView(mView);
                        }
                    }
                    
                    // Content is redrawn only when a form exists. With none, the panels keep
                    // whatever the earlier steps and LoadLastView left.
                    if (_activeDataRequestForm != null)
                    {
                        LoadViewContent(mView, _activeDataRequestForm);
                    }
                }
                else if (args.ContainsKey("loadtemplateAndrequestform"))
                {
                    // The view switches to Request before the selection is checked. Loading then
                    // replaces the session form entirely, so unsaved request items from the
                    // previous template are discarded.
                    Session[ACTIVE_VIEW_INDEX] = (int)ViewsEnum.Request;
                    mView.ActiveViewIndex = (int)ViewsEnum.Request;
                    LoadLastView(mView);

                    ASPxGridView grd = FindTemplateGrid();
                    List<object> vals = grd.GetSelectedFieldValues("Id");
                    // With no template selected the view has already switched to Request, but no
                    // form is loaded.
                    if (vals.Count == 0)  return;
                    long selectedId = Convert.ToInt64(vals[vals.Count - 1]);
                    
                    // The editors are cleared first so values from the previous template do not
                    // survive in fields the new one leaves unset.
                    ClearAllFields();

                    // Nulled so that LoadDataRequestIntoSession builds a new form with the
                    // template's saved request items and drops any unsaved edits.
                    SessionCommon.ActiveDataRequestForm = null;

                    LoadDataRequestIntoSession(selectedId);
                    _activeDataRequestForm = SessionCommon.ActiveDataRequestForm;
                    LoadViewContent(mView, _activeDataRequestForm);

                }
                else if (args.ContainsKey("loadnewtemplate"))
                {
                    // Shows the Request view for the form already in session. It does not read the
                    // grid selection or reload anything from the database.
                    Session[ACTIVE_VIEW_INDEX] = (int)ViewsEnum.Request;
                    mView.ActiveViewIndex = (int)ViewsEnum.Request;
                    LoadLastView(mView);                   
                    _activeDataRequestForm = SessionCommon.ActiveDataRequestForm;
                    LoadViewContent(mView, _activeDataRequestForm);
                }
                else if (args.ContainsKey("reloadtemplate"))
                {
                    // Redraws the current view from session without changing the view index, which
                    // picks up changes such as a replaced Template.
                    _activeDataRequestForm = SessionCommon.ActiveDataRequestForm;
                    LoadViewContent(mView, _activeDataRequestForm);
                }
                else if (args.ContainsKey("clear"))
                {
                    // Clearing resets only the editors. The view, the session form and the grid
                    // selection stay as they are.
                    ClearAllFields();
                    txtName.Focus();
                    return;
                }
                else if (args.ContainsKey("newtemplate"))
                {
                    // mView.ActiveViewIndex is not set here; LoadLastView applies the Design index
                    // from session.
                    Session[ACTIVE_VIEW_INDEX] = (int)ViewsEnum.Design;
                    LoadLastView(mView);
                    SetViewContentVisibility(ViewsEnum.Design, true);
                    SessionCommon.ActiveDataRequestForm = null;
                    
                    ClearAllFields();
                    // "NEW" marks an unsaved template; saving with no grid selection goes down the
                    // add-new path.
                    lblID.Text = "NEW";
                    // The schema box shows the session schema name, the schema the new template
                    // will be saved under.
                    txtSchema.Text = GetSchemaName();
                    mnuToolbarActions.Items[2].Visible = true;
                    mnuToolbarActions.Items[3].Visible = false;
                    mnuToolbarActions.Items[4].Visible = false;
                    hypViewMode.Text = "Data Request";
                    txtName.Focus();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }
        #endregion        

        #region ClearAllFields

        /// <summary>
        /// Resets the editors of the current schema's vendor panel and the shared fields. Only the
        /// current schema's editors are reset; the other vendor's editors keep their values. The
        /// cached combo lists are dropped and any error markers are cleared.
        /// </summary>
        private void ClearAllFields()
        {
            lblMessage.Text = "";
            lblID.Text = "";
            txtName.Text = "";

            // Each vendor has its own editors to reset. The request labels get their
            // vendor-specific prefixes back with no values.
            if (GetSchemaName() == "Bloomberg")
            {
                cboProgram.SelectedIndex = -1;
                cboReplyFile.SelectedIndex = -1;
                cboConnection.SelectedIndex = -1;
                chkSecId.Checked = false;
                chkYellowKey.Checked = false;
                cboSecIdLUV.SelectedIndex = -1;
                cboYellowLUV.SelectedIndex = -1;
                ddeSecurity.Text = "";
                ddeYellow.Text = "";
                txtHeaderOptions.Text = "";
                txtFields.Text = "";

                txtBloombergSecId.Text = "";
                txtBloombergSecurity.Text = "";
                txtBloombergYellowKey.Text = "";

                lblRequestLabeltext1.Text = "Program: ";
                lblRequestLabeltext2.Text = "Reply File: ";
                lblRequestLabeltext3.Text = "Run Date: ";
            }
            else
            {
                cboReportTemplates.SelectedIndex = -1;
                cboReutersConnection.SelectedIndex = -1;
                cboScheduleList.SelectedIndex = -1;
                cboIdType.SelectedIndex = -1;
                cboInputItemsList.SelectedIndex = -1;
                ddeIdTypes.Text = "";
                // The Reuters show flags are reset to checked, so a new template shows every
                // attribute column by default.
                chkIdType.Checked = true;
                chkReutersShowId.Checked = true;
                chkReutersShowExchange.Checked = true;
                chkReutersShowSecurity.Checked = true;
                chkReutersUDI.Checked = true;
                chkReutersShowDescription.Checked = true;
                txtReutersIdType.Text = "";
                txtReutersIdentifier.Text = "";
                txtReutersExchange.Text = "";
                txtReutersDescription.Text = "";
                txtReutersUDI.Text = "";

                lblRequestLabeltext1.Text = "Input List: ";
                lblRequestLabeltext2.Text = "Report Template: ";
                lblRequestLabeltext3.Text = "Schedule: ";
            }
            // These are the no-schedule values that IsValidForm checks for, so a cleared form runs
            // immediately unless the user sets a date.
            chkImmediate.Checked = true;
            dtRunDate.Text = null;
            timeRun.Text = "00:00";
            
            // Drops the cached combo lists so the next edit rebuilds them from the new template.
            Common.InvalidateCache("RequestedGridColumn1List");
            Common.InvalidateCache("RequestedGridColumn3List");
            // reset=true only marks the editors as valid; it does not run validation.
            ValidateFields(true);
            
        }

        #endregion

        #region object - form template & data request

        /// <summary>
        /// Returns 0 when valid, -1 when an editor fails validation, -4 when a header-option line
        /// does not have exactly one '=', and -5 when the key is set but the value is blank.
        /// Callers send this code to the client as it is.
        /// </summary>
        private int IsValidTemplate()
        {
            // The message label is emptied here. The result code alone tells the caller what
            // failed.
            lblMessage.Text = "";
            int result = 0;

            // Any schema other than "Bloomberg", including null, is validated against the
            // cbpReuters editors. That branch can only yield 0 or -1.
            if (GetSchemaName() == "Bloomberg")
            {
                // While the vendor panel is hidden, container validation would skip its editors,
                // so each editor is validated on its own.
                if (cbpBloomberg.Visible) ASPxEdit.ValidateEditorsInContainer(cbpBloomberg);
                else
                {
                    txtName.Validate();
                    cboProgram.Validate();
                    cboReplyFile.Validate();
                    cboConnection.Validate();
                    cboSecIdLUV.Validate();
                    cboYellowLUV.Validate();
                    txtBloombergSecId.Validate();
                    txtBloombergSecurity.Validate();
                    txtHeaderOptions.Validate();
                    txtFields.Validate();
                }

                if (!txtName.IsValid ||
                    !cboProgram.IsValid ||
                    !cboReplyFile.IsValid ||
                    !cboConnection.IsValid ||
                    !cboSecIdLUV.IsValid ||
                    !cboYellowLUV.IsValid ||
                    !txtBloombergSecId.IsValid ||
                    !txtBloombergSecurity.IsValid ||
                    !txtHeaderOptions.IsValid ||
                    !txtFields.IsValid)
                {
                    result = -1;
                }
                else
                {
                    string line;                    
                    // StringReader splits on \n, \r\n or \r. Empty text yields no lines, so the
                    // check passes with 0. "=x" also passes, because only a non-empty key with an
                    // empty value is rejected. "a=b=c" splits into three parts and gives -4.
                    StringReader lineReader = new StringReader(txtHeaderOptions.Text);
                    // Stops at the first bad line. For example, "a=1\nb" gives -4, and "a=" gives
                    // -5. An empty line splits into one part and also gives -4.
                    while ((line = lineReader.ReadLine()) != null && result == 0)
                    {
                            List<string> options = line.Split('=').ToList();
                            if (options.Count() != 2) result = -4;
                            else if (options[0].Trim() != "" && options[1].Trim() == "") result = -5;
                    }
                }
            }
            else
            {
                // The editors are validated first so the IsValid checks below reflect the values
                // now in them.
                if (cbpReuters.Visible) ASPxEdit.ValidateEditorsInContainer(cbpReuters);
                else
                {
                    txtName.Validate();
                    cboInputItemsList.Validate();
                    cboInputListAction.Validate();
                    cboReutersConnection.Validate();
                    cboReportTemplates.Validate();
                    cboScheduleList.Validate();
                    cboIdType.Validate();
                    txtReutersIdType.Validate();
                    txtReutersIdentifier.Validate();
                    txtReutersExchange.Validate();
                    txtReutersDescription.Validate();
                    txtReutersUDI.Validate();
                }

                if (!txtName.IsValid ||                     
                    !cboInputItemsList.IsValid ||
                    !cboInputListAction.IsValid ||
                    !cboReutersConnection.IsValid ||
                    !cboReportTemplates.IsValid ||
                    !cboScheduleList.IsValid ||
                    !cboIdType.IsValid ||
                    !txtReutersIdType.IsValid ||
                    !txtReutersIdentifier.IsValid ||
                    !txtReutersExchange.IsValid ||
                    !txtReutersDescription.IsValid ||
                    !txtReutersUDI.IsValid)
                {
                    result = -1;
                }
                
            }
            // cbpContent_Callback only tests this code against 0, while the save callbacks return
            // it to the client.
            return result;
        }        

        /// <summary>
        /// With reset true, marks the current schema's editors valid, so no error markers remain
        /// after ClearAllFields. With false, runs IsValidTemplate only for its effect on the
        /// editors and discards the code. The schema test mirrors IsValidTemplate: any name other
        /// than "Bloomberg" uses the cbpReuters editors.
        /// </summary>
        private void ValidateFields(bool reset)
        {
            if (GetSchemaName() == "Bloomberg")
            {
                if (reset)
                {
                    txtName.IsValid = true;
                    cboProgram.IsValid = true;
                    cboReplyFile.IsValid = true;
                    cboConnection.IsValid = true;
                    txtBloombergSecId.IsValid = true;
                    txtBloombergSecurity.IsValid = true;
                    txtBloombergSecurity.IsValid = true;
                    cboSecIdLUV.IsValid = true;
                    cboYellowLUV.IsValid = true;
                    txtHeaderOptions.IsValid = true;
                    txtFields.IsValid = true;
                }
                else IsValidTemplate();
            }
            else
            {
                if (reset)
                {                  
                    txtName.IsValid = true;                                      
                    cboInputItemsList.IsValid = true;
                    cboInputListAction.IsValid = true;
                    cboReutersConnection.IsValid = true;
                    cboReportTemplates.IsValid = true;
                    cboScheduleList.IsValid = true;

                    txtReutersIdType.IsValid = true;
                    txtReutersIdentifier.IsValid = true;
                    txtReutersExchange.IsValid = true;
                    txtReutersDescription.IsValid = true;
                    txtReutersUDI.IsValid = true;
                }
                else IsValidTemplate();
            }
            
        }

        /// <summary>
        /// Returns the saved id, -3 for a duplicate name, or -1 when the schema is neither vendor.
        /// </summary>
        private long SaveFormTemplateAndForm()
        {
            // This -1 is returned unchanged when the schema matches neither vendor, so no save is
            // attempted.
            long newFormDataId = -1;
            // Resolves the connection combo's location id into the stored location object that the
            // vendor save methods put on the template. It is built on its own new DDLService, not
            // _ddlService.
            ImportDataFileFtpLocationAdmin importDataFileFtpLocationAdmin = new ImportDataFileFtpLocationAdmin(new TALLENEX.TM.Framework.DDL.DDLService());


            if (GetSchemaName() == "Bloomberg")
            {
                newFormDataId = SaveFormTemplateAndForm_Bloomberg(importDataFileFtpLocationAdmin);
            }
            else if (GetSchemaName() == "Reuters")
            {
                newFormDataId = SaveFormTemplateAndForm_Reuters(importDataFileFtpLocationAdmin);
            }

            return newFormDataId;
        }

        /// <summary>
        /// Checks the request side before a save or run. For example, with chkImmediate unchecked,
        /// no date and time "00:00", the box is checked again; then, if requestActioned is true and
        /// grdRequestedItems shows no rows, the result is false. With requestActioned false, the
        /// method adjusts the flag as needed and returns true.
        /// </summary>
        private bool IsValidForm(bool requestActioned)
        {
            // A request that is not immediate but has neither a date nor a time set is treated as
            // immediate.
            if (!chkImmediate.Checked && dtRunDate.Text == "" && timeRun.Text == "00:00")
                chkImmediate.Checked = true;

            // Running a request needs at least one requested item; saving does not.
            if (requestActioned && grdRequestedItems.VisibleRowCount == 0) return false;
           return true;
        }

        #endregion

        #region Toolbar Actions
        /// <summary>
        /// Toolbar callback that runs a request or imports its last data. e.Result carries a
        /// numeric code back to the client. Arguments other than "requestdata" and "importdata"
        /// leave the result at "0".
        /// </summary>
        protected void cbkRequest_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            // Commits any open grid row first, so the request or save sees the latest edits.
            CompleteRowEdit(grdRequestedItems);
            // The default of "0" is what the client receives from any branch that returns without
            // setting a code.
            e.Result = "0";

            var args = CallbackHelper.GetParameters(e.Parameter);
            if (args.ContainsKey("requestdata"))
            {
                if (IsValidTemplate() != 0)
                {
                    e.Result = "-1";
                    return;
                }
                if (!IsValidForm(true))
                {
                    e.Result = "-2";
                    return;
                }
                _activeDataRequestForm = SessionCommon.ActiveDataRequestForm;
                // Result codes sent to the client: -1 means an invalid template, -2 means no
                // items, 1 means the request was issued, 0 means it failed.
                e.Result = _activeDataRequestForm.Request(SessionCommon.UserName) ? "1" : "0";                
                return;
            }

            if (args.ContainsKey("importdata"))
            {             
                // ImportLastData runs on the field loaded in Page_Load. The form is then reloaded,
                // so its request items show what the import produced.
                _activeDataRequestForm.ImportLastData();
                ASPxGridView grd = FindTemplateGrid();
                List<object> vals = grd.GetSelectedFieldValues("Id");
                // With no template selected, the import has already run, but no reload happens and
                // the result stays "0".
                if (vals.Count == 0) return;//no row selected
                long val = Convert.ToInt64(vals[vals.Count - 1]);

                SessionCommon.ActiveDataRequestForm = null;
                LoadDataRequestIntoSession(val);
                _activeDataRequestForm = SessionCommon.ActiveDataRequestForm; 

                // The row count of the reloaded form decides between codes 2 and 3. The import
                // call itself reports nothing here.
                if (_activeDataRequestForm.FormData.RequestItems.Rows.Count > 0)
                    e.Result = "2";//there are requested items which means import was successful
                else
                    e.Result = "3";//there are no requested items which means no import processed
                return;                
            }
        }

        /// <summary>
        /// Save from the toolbar. In Design the template is validated first, and a failing code
        /// from IsValidTemplate is returned. Otherwise the result is the saved id, -3 for a
        /// duplicate name, or -1 for an unknown schema. In Request no template check runs:
        /// IsValidForm(false) only adjusts the immediate flag, and the save result is returned.
        /// </summary>
        protected void cbkSave_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            e.Result = "0";            
            // The unboxing cast throws if the view index was never stored in session.
            if (((int)Session[ACTIVE_VIEW_INDEX]) != (int)ViewsEnum.Request)
            {
               e.Result = IsValidTemplate().ToString();           
               if (e.Result == "0"){
                    e.Result = SaveFormTemplateAndForm().ToString();
                }
               return;
            }
            else// Data Request
            {

                if (!IsValidForm(false))
                {
                    e.Result = "-2";
                    return;
                }
                e.Result = SaveFormTemplateAndForm().ToString();
                return;
            }
        }

        /// <summary>
        /// Copies the selected template under a new name. The copy is built from the stored
        /// template, so unsaved edits in the editors are not carried over. With no selected row the
        /// result stays "0"; an invalid template returns its validation code, and a name clash
        /// returns -3.
        /// </summary>
        protected void cbkSaveAs_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            CompleteRowEdit(grdRequestedItems);
            e.Result = "0";

            var args = CallbackHelper.GetParameters(e.Parameter);
            // Only the "saveAs" argument, which carries the new name, starts the copy.
            if (args.ContainsKey("saveAs"))
            {
                e.Result = IsValidTemplate().ToString();                
                if (e.Result == "0")
                {                    
                    ASPxGridView grd = FindTemplateGrid();
                    List<object> vals = grd.GetSelectedFieldValues("Id");                   
                    if (vals.Count > 0)
                    {
                        long selectedTemplateId = Convert.ToInt64(vals[vals.Count - 1]);

                        // Save-as refuses any name already shown in the template grid and returns
                        // -3. Only visible rows are checked.
                        if (grd != null)
                            for (int i = 0; i < grd.VisibleRowCount; i++)
                            {
                                if (grd.GetRowValues(i, "FormName").ToString() == args["saveAs"])
                                {
                                    e.Result = "-3";
                                    return;
                                }
                            }

                        // After the save the session holds the new copy, but the grid selection
                        // still points at the source template's row.
                        using (TALLENEX.TM.Framework.DDL.SimpleDataAccess sda = new TALLENEX.TM.Framework.DDL.SimpleDataAccess(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
                        {
                            TALLENEX.GalveVo.Service.DataRequest.DataRequestForm dataRequestForm = new TALLENEX.GalveVo.Service.DataRequest.DataRequestForm(_ddlService, sda);
                            // Loading by id brings in the stored template and its form data. The
                            // form data is replaced by an empty one before saving.
                            dataRequestForm.Load(selectedTemplateId);
                            // Setting both Ids to 0 and using an empty FormData makes Save insert
                            // a copy without the source's request items.
                            dataRequestForm.Template.TemplateData.Id = 0;
                            dataRequestForm.Template.TemplateData.FormName = args["saveAs"];
                            dataRequestForm.FormData = new TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestFormData();
                            dataRequestForm.FormData.Id = 0;
                            e.Result = dataRequestForm.Save(SessionCommon.UserName).ToString();
                            SessionCommon.ActiveDataRequestForm = null;
                            // The new template id comes back as text in e.Result and is parsed
                            // again to load the copy.
                            LoadDataRequestIntoSession(Convert.ToInt64(e.Result));
                        }
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Overrides BaseControl's dirty-save handler. It behaves like cbkSave_Callback, but
        /// commits an open grid row first and, in Design, runs ValidateFields(false) before
        /// IsValidTemplate.
        /// </summary>
        public override void cbkIsDirtySave_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            CompleteRowEdit(grdRequestedItems);
            e.Result = "0";
            // The unboxing needs the view index to have been written to session; a missing value
            // throws here.
            if (((int)Session[ACTIVE_VIEW_INDEX]) != (int)ViewsEnum.Request)
            {
                // The auto-save before leaving runs full validation, so the editors show errors to
                // the user.
                ValidateFields(false);
                // IsValidTemplate runs a second time here to produce the code;
                // ValidateFields(false) already ran it once for the editors.
                e.Result = IsValidTemplate().ToString();
                if (e.Result == "0")
                {
                    e.Result = SaveFormTemplateAndForm().ToString();
                }
                return;
            }
            else// Data Request
            {

                if (!IsValidForm(false))
                {
                    e.Result = "-2";
                    return;
                }
                e.Result = SaveFormTemplateAndForm().ToString();
                return;
            }
        }
        #endregion

        #region requested grid

        /// <summary>
        /// Copies the attribute label text boxes into the session template, so label edits can
        /// reach the request grid before a save. It writes positions 0 to 2 for "Bloomberg" and 0
        /// to 4 otherwise. The template must already hold that many attributes, and session must
        /// hold a form.
        /// </summary>
        private void ReSyncRequestedAttributes()
        {
            _activeDataRequestForm = SessionCommon.ActiveDataRequestForm;

            if (GetSchemaName() == "Bloomberg")
            {
                // Attribute order is fixed by position: Bloomberg uses 0 SECID, 1 SECURITY and 2
                // YELLOWKEY; Reuters uses five positions. The lists built on save set this order.
                _activeDataRequestForm.Template.TemplateData.Attributes[0].FieldLabel = txtBloombergSecId.Text;
                _activeDataRequestForm.Template.TemplateData.Attributes[1].FieldLabel = txtBloombergSecurity.Text;
                _activeDataRequestForm.Template.TemplateData.Attributes[2].FieldLabel = txtBloombergYellowKey.Text;
            }
            else
            {
                _activeDataRequestForm.Template.TemplateData.Attributes[0].FieldLabel = txtReutersIdType.Text;
                _activeDataRequestForm.Template.TemplateData.Attributes[1].FieldLabel = txtReutersIdentifier.Text;
                _activeDataRequestForm.Template.TemplateData.Attributes[2].FieldLabel = txtReutersExchange.Text;
                _activeDataRequestForm.Template.TemplateData.Attributes[3].FieldLabel = txtReutersDescription.Text;
                _activeDataRequestForm.Template.TemplateData.Attributes[4].FieldLabel = txtReutersUDI.Text;
            }

            SessionCommon.ActiveDataRequestForm = _activeDataRequestForm;
        }

        /// <summary>
        /// Only the "updateRequestItems" argument does anything. The labels are synced, but the
        /// grid is not rebound here. Errors such as a missing session form are logged.
        /// </summary>
        protected void cbpAttributes_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            try
            {
                var args = CallbackHelper.GetParameters(e.Parameter);
                if (args.ContainsKey("updateRequestItems"))
                {
                    ReSyncRequestedAttributes();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Redraws the current view from the form that Page_Load read from session in this same
        /// request.
        /// </summary>
        protected void cbpRequestData_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            try
            {
                var args = CallbackHelper.GetParameters(e.Parameter);
                if (args.ContainsKey("loadtemplateAndrequestform"))
                {
                    LoadViewContent(mView, _activeDataRequestForm);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Works directly on the session form's RequestItems table. "clearall" removes every row,
        /// which is stored only when the form is saved. "refresh" rebinds the grid to the table. A
        /// missing session form makes either branch throw, since nothing here is caught.
        /// </summary>
        protected void cbpRequested_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            var args = CallbackHelper.GetParameters(e.Parameter);
            if (args.ContainsKey("clearall"))
            {
                // DataTable.Clear removes all rows but keeps the columns, so the grid still binds
                // to the same columns.
                SessionCommon.ActiveDataRequestForm.FormData.RequestItems.Clear();
                grdRequestedItems.DataSource = SessionCommon.ActiveDataRequestForm.FormData.RequestItems;
                grdRequestedItems.DataBind();
            }
            else if (args.ContainsKey("refresh"))
            {
                grdRequestedItems.DataSource = SessionCommon.ActiveDataRequestForm.FormData.RequestItems;
                grdRequestedItems.DataBind();
            }
        }

        /// <summary>
        /// Fills _activeRequestedGridColumn1List from the cache and builds the list first when it
        /// is absent. The template's own defaults are used when set; otherwise the items of the
        /// lookup selected in the vendor combo are used.
        /// </summary>
        private void LoadRequestedGridColumn1Combo(TALLENEX.GalveVo.Service.DataRequest.DataRequestForm dataRequestForm)
        {
            try
            {
                string resultList = "";
                // The list is built only when the cache lacks a List<string>, so its dependencies
                // must be invalidated whenever the lookup or the defaults change.
                if (!(Common.GetItem("RequestedGridColumn1List") is List<string>))
                {
                    if (GetSchemaName() == "Bloomberg")
                    {
                        // The cast needs the template data to be the Bloomberg type. A mismatch
                        // throws, the catch below logs it, and the list stays unset.
                        BloombergDataRequestTemplateData bloombergTemplateData = (BloombergDataRequestTemplateData)dataRequestForm.Template.TemplateData;
                        // Explicit default values take priority over the full lookup list. An
                        // empty default means every value under the chosen lookup is offered.
                        if (bloombergTemplateData.DefaultSecIds == "")
                        {
                            if (bloombergTemplateData.SecIdPath != null)
                            {
                                // Reads the lookup id from the combo, not from SecIdPath; the
                                // template value is only used to check that one was set.
                                long secIdPath = Convert.ToInt64(cboSecIdLUV.Value);
                                resultList = string.Join(";", DataRequest.GetTemplateSecLUVItemsList(secIdPath).Select(s => s.Text).ToArray());
                            }
                        }
                        else resultList = bloombergTemplateData.DefaultSecIds;
                    }
                    else
                    {
                        ReutersDataRequestTemplateData reutersTemplateData = (ReutersDataRequestTemplateData)dataRequestForm.Template.TemplateData;
                        // Only an empty-string default falls through to the lookup items. Any
                        // non-empty value is split into the list as it stands.
                        if (reutersTemplateData.DefaultIdentifierTypes == "")
                        {
                            if (reutersTemplateData.IdentifierTypeId != null)
                            {
                                long identifierTypeId = Convert.ToInt64(cboIdType.Value);
                                // Reuters offers codes, while Bloomberg offers display text.
                                resultList = string.Join(";", DataRequest.GetTemplateSecLUVItemsList(identifierTypeId).Select(s => s.Code).ToArray());
                            }
                        }
                        else resultList = reutersTemplateData.DefaultIdentifierTypes;
                    }

                    // For example, "A;B" is cached as ["A","B"]. An empty string is cached as a
                    // single empty entry.
                    Common.AddItemToCache("RequestedGridColumn1List", resultList.Split(';').ToList(), "DataRequestDependencyCacheKey");
                }

                // The list is read back from the cache rather than from resultList, so a list
                // cached by an earlier request is used when nothing was rebuilt.
                _activeRequestedGridColumn1List = (List<string>)Common.GetItem("RequestedGridColumn1List");
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Same cache pattern as the first column, for the third column and only for the
        /// "Bloomberg" schema; other schemas leave _activeRequestedGridDataColumn3List untouched.
        /// Both null and empty defaults fall back to the lookup chosen in cboYellowLUV. For
        /// example, with no defaults and no YellowKeyPath, the list is cached as one empty entry.
        /// </summary>
        private void LoadRequestedGridColumn3Combo(TALLENEX.GalveVo.Service.DataRequest.DataRequestForm dataRequestForm)
        {
            try
            {
                if (GetSchemaName() == "Bloomberg")
                {
                    string resultList = "";
                    if (!(Common.GetItem("RequestedGridColumn3List") is List<string>))
                    {
                        BloombergDataRequestTemplateData bloombergTemplateData = (BloombergDataRequestTemplateData)dataRequestForm.Template.TemplateData;
                        if (bloombergTemplateData.DefaultYellowKeys == null || bloombergTemplateData.DefaultYellowKeys == "")
                        {
                            if (bloombergTemplateData.YellowKeyPath != null)
                            {
                                long yellowKeyPath = Convert.ToInt64(cboYellowLUV.Value);
                                resultList = string.Join(";", DataRequest.GetTemplateYKeyLUVItemsList(yellowKeyPath).Select(s => s.Text).ToArray());
                            }
                        }
                        else resultList = bloombergTemplateData.DefaultYellowKeys;

                        // The entry is cached under the shared dependency key, so invalidating
                        // "DataRequestDependencyCacheKey" in InitControl also removes it.
                        Common.AddItemToCache("RequestedGridColumn3List", resultList.Split(';').ToList(), "DataRequestDependencyCacheKey");
                    }

                    // The as cast yields null if the cache holds something else under this key,
                    // and the editor then binds to no items.
                    _activeRequestedGridDataColumn3List = Common.GetItem("RequestedGridColumn3List") as List<string>;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        private void SetupRequestedGridFilter()
        {
        }

        protected void grdRequestedItems_InitNewRow(object sender, DevExpress.Web.Data.ASPxDataInitNewRowEventArgs e)
        {
            // The key of a new row is minus the current row count (0, -1, -2, ...), which keeps it
            // from colliding with stored ids.
            e.NewValues["ac id"] = grdRequestedItems.VisibleRowCount * (-1);
            // A new row copies the identifier type and sector from the last visible row to speed
            // up entry.
            if (grdRequestedItems.VisibleRowCount > 0)
            {
                // The values are copied from the last visible row. With a filter applied, that is
                // the last row that passes the filter.
                e.NewValues["security_id"] = grdRequestedItems.GetRowValues(grdRequestedItems.VisibleRowCount - 1, "security_id").ToString();
                e.NewValues["market_sector"] = grdRequestedItems.GetRowValues(grdRequestedItems.VisibleRowCount - 1, "market_sector").ToString();
            }

        }

        /// <summary>
        /// Checks a grid row before it is committed. Each error is attached to a column by
        /// position, and the row error lists the captions. For example, with both values missing,
        /// two parts of the form "- caption is required " are appended after "Unable to commit
        /// changes ".
        /// </summary>
        protected void grdRequestedItems_RowValidating(object sender, DevExpress.Web.Data.ASPxDataValidationEventArgs e)
        {
            string errormessage = "";
            var columns = (sender as ASPxGridView).Columns;
            // The identifier-type column is required only for Reuters, and only while it is
            // visible.
            if (GetSchemaName() != "Bloomberg")
            {
                // Columns are addressed by position here. Column 1 is the one bound to
                // security_id, matching the field tested.
                if (grdRequestedItems.Columns[1].Visible==true)
                if (e.NewValues["security_id"] == null)
                {
                    e.Errors.Add(columns[1], "");
                    errormessage += string.Format("- {0} is required ", grdRequestedItems.Columns[1].Caption);
                }
                
            }
            // The security value is required for every schema. The check tests for null only.
            if (e.NewValues["security"] == null)
            {
                e.Errors.Add(columns[2], "");
                errormessage += string.Format("- {0} is required ", grdRequestedItems.Columns[2].Caption);
            }

            // A non-empty Errors collection stops the grid before RowInserting or RowUpdating, so
            // a rejected row never reaches the session table.
            if (e.Errors.Count > 0)
            {
                e.RowError = "Unable to commit changes " + errormessage;
            }
        }

        /// <summary>
        /// Keeps the requested grid's filter row in the state chosen through its custom callback
        /// whenever auto-filtering runs.
        /// </summary>
        protected void grdRequestedItems_ProcessColumnAutoFilter(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewAutoFilterEventArgs e)
        {
            (sender as ASPxGridView).Settings.ShowFilterRow = SessionCommon.ShowRequestedGridFilterRow;
        }

        /// <summary>
        /// Client commands for the requested grid: show or hide the filter row, commit the open
        /// edit, or, for any other parameter, commit and reopen. Hiding also empties
        /// FilterExpression, so no rows stay filtered out by a filter row the user can no longer
        /// see.
        /// </summary>
        protected void grdRequestedItems_CustomCallback(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e)
        {
            if (e.Parameters == "showFilterRow")
            {
                SessionCommon.ShowRequestedGridFilterRow = true;
                grdRequestedItems.Settings.ShowFilterRow = true;
            }
            else if (e.Parameters == "hideFilterRow")
            {
                SessionCommon.ShowRequestedGridFilterRow = false;
                grdRequestedItems.Settings.ShowFilterRow = false;
                grdRequestedItems.FilterExpression = "";
            }
            else if (e.Parameters == "completeEdit")
            {
                CompleteRowEdit(sender as ASPxGridView);
            }
            else
            {
                string editMode = "";
                // Commits the open edit and then reopens the same kind of edit. A new row opens
                // another new row; an existing row reopens at its index.
                if ((sender as ASPxGridView).IsNewRowEditing || (sender as ASPxGridView).EditingRowVisibleIndex < 0) editMode = "NewRowUpdating";

                // For example, while row 4 is being edited, UpdateEdit writes it through
                // grdRequestedItems_RowUpdating, CancelEdit closes the editor, and StartEdit(4)
                // opens row 4 again.
                int insertIndex = (sender as ASPxGridView).EditingRowVisibleIndex;

                (sender as ASPxGridView).UpdateEdit();
                (sender as ASPxGridView).CancelEdit();
                if (editMode == "NewRowUpdating") (sender as ASPxGridView).AddNewRow();
                else (sender as ASPxGridView).StartEdit(insertIndex);

            }
        }        

        /// <summary>
        /// Commits an open edit or new row so the session table holds it before a request or save
        /// reads the form. The rebind always targets grdRequestedItems, whichever grid is passed.
        /// </summary>
        protected void CompleteRowEdit(ASPxGridView grd)
        {
            if (grd.IsNewRowEditing || grd.IsEditing)
            {
                grd.UpdateEdit();
                // UpdateEdit is cancelled in the row handlers, so the grid has to be rebound to
                // the session table to show the changes.
                grdRequestedItems.DataSource = SessionCommon.ActiveDataRequestForm.FormData.RequestItems;
                grdRequestedItems.DataBind();
            }
        }

        /// <summary>
        /// Rebinds to the session table after a cancel, so the grid shows the stored rows rather
        /// than the discarded edit.
        /// </summary>
        protected void grdRequestedItems_CancelRowEditing(object sender, DevExpress.Web.Data.ASPxStartRowEditingEventArgs e)
        {
            grdRequestedItems.DataSource = SessionCommon.ActiveDataRequestForm.FormData.RequestItems;
            grdRequestedItems.DataBind();
        }

        /// <summary>
        /// Binds the combo editors of the requested grid when a cell editor opens. The first
        /// column's list is built for every schema; the market_sector list is built only for
        /// "Bloomberg", whose loader shows that column. Both editors must be ASPxComboBox, or the
        /// cast throws.
        /// </summary>
        protected void grdRequestedItems_CellEditorInitialize(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewEditorEventArgs e)
        {
            if (e.Column.Name == "security_id")
            {
                LoadRequestedGridColumn1Combo(SessionCommon.ActiveDataRequestForm);

                DevExpress.Web.ASPxEditors.ASPxComboBox cbo = (DevExpress.Web.ASPxEditors.ASPxComboBox)e.Editor;
                cbo.DataSource = _activeRequestedGridColumn1List;
                cbo.DataBind();
            }
            if (e.Column.Name == "market_sector")
            {
                if (GetSchemaName() == "Bloomberg")
                {
                    LoadRequestedGridColumn3Combo(SessionCommon.ActiveDataRequestForm);

                    DevExpress.Web.ASPxEditors.ASPxComboBox cbo = (DevExpress.Web.ASPxEditors.ASPxComboBox)e.Editor;
                    cbo.DataSource = _activeRequestedGridDataColumn3List;
                    cbo.DataBind();
                }
            }
        }

        /// <summary>
        /// Gives each filter-row editor a client instance name equal to its column's field name, so
        /// client script can reach it by that name, such as "security".
        /// </summary>
        protected void grdRequestedItems_AutoFilterCellEditorInitialize(object sender, ASPxGridViewEditorEventArgs e)
        {
            e.Editor.ClientInstanceName = e.Column.FieldName;
        }

        /// <summary>
        /// For each data row, sets the first column's combo items so cell values render against the
        /// current list. LoadRequestedGridColumn1Combo reads the cache, so only the first call that
        /// finds no cached list builds one.
        /// </summary>
        protected void grdRequestedItems_HtmlRowCreated(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewTableRowEventArgs e)
        {

            if (e.RowType != DevExpress.Web.ASPxGridView.GridViewRowType.Data)
                return;
            // The as cast gives null when the column is not a combo column, and then nothing is
            // set.
            DevExpress.Web.ASPxGridView.GridViewDataComboBoxColumn cboCol = (sender as ASPxGridView).Columns["security_id"] as DevExpress.Web.ASPxGridView.GridViewDataComboBoxColumn;
            if (cboCol != null)
            {
                LoadRequestedGridColumn1Combo(SessionCommon.ActiveDataRequestForm);
                cboCol.PropertiesComboBox.DataSource = _activeRequestedGridColumn1List;
            }
        }

        /// <summary>
        /// Adds the row to the session table instead of letting the grid insert it. For example,
        /// with two rows shown, the new row gets "ac id" -2, the same value InitNewRow proposed,
        /// and request_id is set to 0.
        /// </summary>
        protected void grdRequestedItems_RowInserting(object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e)
        {
            System.Data.DataTable dt = SessionCommon.ActiveDataRequestForm.FormData.RequestItems;
            DataRow row = dt.NewRow();

            row["security_id"] = e.NewValues["security_id"];
            row["security"] = e.NewValues["security"];
                row["market_sector"] = e.NewValues["market_sector"];
                row["description"] = e.NewValues["description"];                
                row["user_def_id"] = e.NewValues["user_def_id"];

                // Matches the negative key from InitNewRow, so a row that is not yet saved can
                // still be found for deletion.
                row["ac id"] = grdRequestedItems.VisibleRowCount * (-1);
                row["request_id"] = 0;

            // The row goes into the table the grid is rebound to below, and the table is written
            // back to the session form.
            dt.Rows.Add(row);
            SessionCommon.ActiveDataRequestForm.FormData.RequestItems = dt;

            // Cancelling stops the grid's own data source from running; the row is only kept in
            // the session table until the form is saved.
            e.Cancel = true;
            (sender as ASPxGridView).CancelEdit();
            grdRequestedItems.DataSource = dt;
            grdRequestedItems.DataBind();
        }

        /// <summary>
        /// Writes the edited values into the session row at the editing row's visible index, then
        /// cancels the grid's own update and rebinds.
        /// </summary>
        protected void grdRequestedItems_RowUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e)
        {
            System.Data.DataTable dt = SessionCommon.ActiveDataRequestForm.FormData.RequestItems;
            // Relies on the visible index matching the DataTable row index, which holds only while
            // the grid is unsorted and unfiltered.
            DataRow row = dt.Rows[grdRequestedItems.EditingRowVisibleIndex];

            row["security_id"] = e.NewValues["security_id"];
            row["security"] = e.NewValues["security"];
            row["market_sector"] = e.NewValues["market_sector"];
            row["description"] = e.NewValues["description"];
            row["user_def_id"] = e.NewValues["user_def_id"];
            SessionCommon.ActiveDataRequestForm.FormData.RequestItems = dt;

            e.Cancel = true;
            (sender as ASPxGridView).CancelEdit();
            grdRequestedItems.DataSource = dt;
            grdRequestedItems.DataBind();
        }

        /// <summary>
        /// Removes the row whose "ac id" matches the deleted key, comparing both as text, then
        /// rebinds. If no row matches, nothing is removed.
        /// </summary>
        protected void grdRequestedItems_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
        {
            for (int i = 0; i < grdRequestedItems.VisibleRowCount; i++)
            {
                // Matches on the "ac id" key but removes by visible index, so the same
                // unsorted-grid rule applies.
                if (grdRequestedItems.GetRowValues(i, "ac id").ToString() == e.Keys[0].ToString())
                {
                    System.Data.DataRow row = SessionCommon.ActiveDataRequestForm.FormData.RequestItems.Rows[i];
                    SessionCommon.ActiveDataRequestForm.FormData.RequestItems.Rows.Remove(row);
                    break;
                }
            }
            // Cancelling stops the grid's own delete; the row has already left the session table
            // above.
            e.Cancel = true;
            (sender as ASPxGridView).CancelEdit();
            grdRequestedItems.DataSource = SessionCommon.ActiveDataRequestForm.FormData.RequestItems;
            grdRequestedItems.DataBind();
        }       
        #endregion

        #region Bloomberg

        #region Bloomberg - data

        /// <summary>
        /// Binds the program combo with names as text and long ids as values. cbProgram_CallBack
        /// rebinds it after adding a program, and the loader selects an entry by its name.
        /// </summary>
        protected void LoadPrograms(BloombergDataRequestTemplate bloombergDataRequestTemplate)
        {
            try
            {
                cboProgram.DataSource = DataRequest.GetProgramList(bloombergDataRequestTemplate);
                cboProgram.TextField = "Name";
                cboProgram.ValueField = "Id";
                // ValueType long makes Value come back as a long; the save converts it with
                // Convert.ToInt32.
                cboProgram.ValueType = typeof(long);
                cboProgram.DataBind();
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Binds the reply-file combo in the same way as the program combo: names as text, long ids
        /// as values.
        /// </summary>
        protected void LoadReplyFiles(BloombergDataRequestTemplate bloombergDataRequestTemplate)
        {
            try
            {
                cboReplyFile.DataSource = DataRequest.GetReplyFileList(bloombergDataRequestTemplate);
                cboReplyFile.TextField = "Name";
                cboReplyFile.ValueField = "Id";
                cboReplyFile.ValueType = typeof(long);
                cboReplyFile.DataBind();
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Binds the connection combo with int location ids as values. cbConnection_CallBack
        /// converts its argument with Convert.ToInt32, so FindByValue compares the same type.
        /// </summary>
        protected void LoadConnections()
        {
            try
            {
                cboConnection.DataSource = DataRequest.GetConnectionList();
                cboConnection.TextField = "Name";
                cboConnection.ValueField = "LocationId";
                cboConnection.ValueType = typeof(int);
                cboConnection.DataBind();
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Binds both lookup combos from GetLUVList, with long ids as values, so LoadSecurityIds
        /// and LoadYellowKeys can convert Value with Convert.ToInt64. When GetSchemaId_dreq returns
        /// 0 or less, the combos are not bound here.
        /// </summary>
        protected void LoadSecIdAndYellowLookups()
        {
            try
            {
                // Lookup lists are bound only when the schema id lookup returns a positive id.
                if (GetSchemaId_dreq() > 0)
                {
                    cboSecIdLUV.DataSource = DataRequest.GetLUVList();
                    cboSecIdLUV.TextField = "Name";
                    cboSecIdLUV.ValueField = "ID";
                    cboSecIdLUV.ValueType = typeof(long);
                    cboSecIdLUV.DataBind();

                    cboYellowLUV.DataSource = DataRequest.GetLUVList();
                    cboYellowLUV.TextField = "Name";
                    cboYellowLUV.ValueField = "ID";
                    cboYellowLUV.ValueType = typeof(long);
                    cboYellowLUV.DataBind();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }
        #endregion

        #region Bloomberg - functions

        /// <summary>
        /// Fills the list box inside the ddeSecurity drop-down with the items of the lookup chosen
        /// in cboSecIdLUV. Each item shows Text and returns Code. With no lookup chosen it does
        /// nothing, so the list box keeps what it had.
        /// </summary>
        protected void LoadSecurityIds()
        {
            try
            {
                if (cboSecIdLUV.Text != "")
                {
                    // The list box is found inside the drop-down edit by its id, so the id must
                    // match the markup.
                    ASPxListBox lstSecurity = (ASPxListBox)ddeSecurity.FindControl("lstSecurity");

                    var luv = DataRequest.GetTemplateSecLUVItemsList(Convert.ToInt64(cboSecIdLUV.Value));

                    // Drops entries whose Id is -1 before binding the list box.
                    lstSecurity.DataSource = luv.Where(l => l.Id != -1); 

                    lstSecurity.TextField = "Text";
                    lstSecurity.ValueField = "Code";
                    lstSecurity.ValueType = typeof(string);
                    lstSecurity.DataBind();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Same steps as LoadSecurityIds for the yellow-key lookup in cboYellowLUV and the list box
        /// inside ddeYellow.
        /// </summary>
        protected void LoadYellowKeys()
        {
            try
            {
                if (cboYellowLUV.Text != "")
                {
                    ASPxListBox lstYellow = (ASPxListBox)ddeYellow.FindControl("lstYellow");
                    var luv = DataRequest.GetTemplateYKeyLUVItemsList(Convert.ToInt64(cboYellowLUV.Value));
                    
                    lstYellow.DataSource = luv.Where(l => l.Id != -1);

                    lstYellow.TextField = "Text";
                    lstYellow.ValueField = "Code";
                    lstYellow.ValueType = typeof(string);
                    lstYellow.DataBind();

                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }
        #endregion

        #region Bloomberg - call back functionality

        /// <summary>
        /// Adds a program named by the "addprogram" argument, then selects it. For example, adding
        /// "Daily" stores it, drops the "ProgramListKey" cache entry, rebinds cboProgram, selects
        /// the item whose text is "Daily" and clears any error on the combo.
        /// </summary>
        protected void cbProgram_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {

            // An empty parameter returns before any database work.
            if (e.Parameter.Length == 0) return;
            using (var sda = new TALLENEX.TM.Framework.DDL.SimpleDataAccess(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
            {
                var param = CallbackHelper.GetParameters(e.Parameter);

                // The Design panels are made visible first so the vendor combos are bound in this
                // callback before the new item is selected.
                SetViewContentVisibility(ViewsEnum.Design, true);
  
                BloombergDataRequestTemplate dataRequestTemplate = new BloombergDataRequestTemplate(_ddlService, sda);
                // The new program is written to the database through the template object before
                // the list is rebound.
                dataRequestTemplate.AddProgram(param["addprogram"].ToString());
            
				Common.InvalidateCache("ProgramListKey");
                LoadPrograms(dataRequestTemplate);
                // Selects the new entry by its text. FindByText returns null if the name is
                // missing, and .Index then throws.
                cboProgram.SelectedIndex = cboProgram.Items.FindByText(param["addprogram"]).Index;
                 cboProgram.IsValid= true;
            }
        }

        /// <summary>
        /// Same flow as cbProgram_CallBack for reply files, driven by the "addreplyfile" argument
        /// and the "ReplyFileListKey" cache entry.
        /// </summary>
        protected void cbReplyFile_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {

            if (e.Parameter.Length == 0) return;
            using (var sda = new TALLENEX.TM.Framework.DDL.SimpleDataAccess(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
            {
                var param = CallbackHelper.GetParameters(e.Parameter);

                SetViewContentVisibility(ViewsEnum.Design, true);

                BloombergDataRequestTemplate dataRequestTemplate = new BloombergDataRequestTemplate(_ddlService, sda);
                dataRequestTemplate.AddReplyFile(param["addreplyfile"].ToString());
            
				Common.InvalidateCache("ReplyFileListKey");
                LoadReplyFiles(dataRequestTemplate);
                cboReplyFile.SelectedIndex = cboReplyFile.Items.FindByText(param["addreplyfile"]).Index;
                cboReplyFile.IsValid = true;
            }
        }

        /// <summary>
        /// Rebinds the connection combo after a connection change and selects the location id
        /// passed in "refresh". No SimpleDataAccess is opened, because the connection list comes
        /// from DataRequest.GetConnectionList alone.
        /// </summary>
        protected void cbConnection_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {

            if (e.Parameter.Length == 0) return;
           
                var param = CallbackHelper.GetParameters(e.Parameter);

                SetViewContentVisibility(ViewsEnum.Design, true);

			    // Dropping "ConnectionListKey" makes LoadConnections read the list afresh.
			    Common.InvalidateCache("ConnectionListKey");
                LoadConnections();
                // An empty "refresh" value only reloads the list and keeps no selection.
                if (param["refresh"] != "")
                {
                    int val = Convert.ToInt32(param["refresh"]);
                    cboConnection.SelectedIndex = cboConnection.Items.FindByValue(val).Index;
                }
                // The error state is cleared after the list changes, whether or not an entry was
                // selected.
                cboConnection.IsValid = true;
        }

        /// <summary>
        /// Runs when another security lookup is chosen. It drops the lookup items and the
        /// first-column list from the cache, refills the list box, and empties the session
        /// template's default ids. That change is stored only when the template is saved.
        /// </summary>
        protected void cbSecurity_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;
            
            var paramArgs = CallbackHelper.GetParameters(e.Parameter);
            SetViewContentVisibility(ViewsEnum.Design, true);
			Common.InvalidateCache("TemplateSecLUVItemsListKey");
			Common.InvalidateCache("RequestedGridColumn1List");
            LoadSecurityIds();
            // When session holds no form, only the list box is refreshed.
            _activeDataRequestForm = SessionCommon.ActiveDataRequestForm;
            if (_activeDataRequestForm != null)
            {
                BloombergDataRequestTemplateData bloombergTemplateData = (BloombergDataRequestTemplateData)_activeDataRequestForm.Template.TemplateData;
                // Picking a different lookup clears the saved defaults, so the full new list is
                // offered.
                bloombergTemplateData.DefaultSecIds = "";
            }        
        }

        /// <summary>
        /// Refreshes lookup-related editors by argument key, tested in this order. "refreshLists"
        /// rebinds both lookup combos. "refreshSecIdFields" and "refreshYellowKeyFields" select the
        /// lookup whose id is in "Id" and reload its values. "refreshGridSecLists" and
        /// "refreshGridYKeyLists" copy drop-down text into the session template's defaults. For
        /// example, "refreshSecIdFields" with Id 12 selects the cboSecIdLUV item whose value is 12
        /// as a long.
        /// </summary>
        protected void cbpRefreshValues_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;
           
                var param = CallbackHelper.GetParameters(e.Parameter);

                if (param.ContainsKey("refreshLists"))
                {
                    LoadSecIdAndYellowLookups();
                }
                else
                {
                    if (param.ContainsKey("refreshSecIdFields"))
                    {
                        SetViewContentVisibility(ViewsEnum.Design, true);
                        // The id is converted to long to match the value type set in
                        // LoadSecIdAndYellowLookups. A missing item makes FindByValue return null,
                        // and the Index read throws.
                        cboSecIdLUV.SelectedIndex = cboSecIdLUV.Items.FindByValue(Convert.ToInt64(param["Id"])).Index;

						Common.InvalidateCache("TemplateSecLUVItemsListKey");
						Common.InvalidateCache("RequestedGridColumn1List");
                        LoadSecurityIds();
                    }
                    else
                    {
                        if (param.ContainsKey("refreshYellowKeyFields"))
                        {
                            SetViewContentVisibility(ViewsEnum.Design, true);
                            // Same selection rule for the yellow-key lookup, with its own two
                            // cache entries dropped.
                            cboYellowLUV.SelectedIndex = cboYellowLUV.Items.FindByValue(Convert.ToInt64(param["Id"])).Index;

							Common.InvalidateCache("TemplateYKeyLUVItemsListKey");
							Common.InvalidateCache("RequestedGridColumn3List");
                            LoadYellowKeys();
                        }
                        else
                        {
                            if (param.ContainsKey("refreshGridSecLists"))
                            {
                                SetViewContentVisibility(ViewsEnum.Design, true);
                                // Runs while either box has text. Only the security defaults are
                                // copied here; yellow keys have their own branch.
                                if (ddeSecurity.Text != null || ddeYellow.Text != null)
                                {
                                    _activeDataRequestForm = SessionCommon.ActiveDataRequestForm;

                                    if (_activeDataRequestForm != null)
                                    {
                                        BloombergDataRequestTemplateData bloombergTemplateData = (BloombergDataRequestTemplateData)_activeDataRequestForm.Template.TemplateData;
                                        Common.InvalidateCache("TemplateSecLUVItemsListKey");
										Common.InvalidateCache("RequestedGridColumn1List");
                                        bloombergTemplateData.DefaultSecIds = ddeSecurity.Text;
                                        LoadSecurityIds();
                                    }
                                }
                            }
                            else
                            {
                                if (param.ContainsKey("refreshGridYKeyLists"))
                                {

                                    SetViewContentVisibility(ViewsEnum.Design, true);
                                    // The yellow-key defaults are written to the session template
                                    // without reloading the list box. The third-column cache entry
                                    // is dropped so the grid editor rebuilds from these defaults.
                                    if (ddeYellow.Text != null)
                                    {
                                        _activeDataRequestForm = SessionCommon.ActiveDataRequestForm;

                                        if (_activeDataRequestForm != null)
                                        {
                                            BloombergDataRequestTemplateData bloombergTemplateData = (BloombergDataRequestTemplateData)_activeDataRequestForm.Template.TemplateData;
                                            Common.InvalidateCache("TemplateYKeyLUVItemsListKey");
											Common.InvalidateCache("RequestedGridColumn3List");
                                            bloombergTemplateData.DefaultYellowKeys = ddeYellow.Text;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            
        }

        /// <summary>
        /// Counterpart of cbSecurity_CallBack for yellow keys. It drops both yellow-key caches,
        /// refills the list box from cboYellowLUV and empties the session template's default yellow
        /// keys.
        /// </summary>
        protected void cbYellow_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;
           
                var paramArgs = CallbackHelper.GetParameters(e.Parameter);
                SetViewContentVisibility(ViewsEnum.Design, true);
                Common.InvalidateCache("TemplateYKeyLUVItemsListKey");
				Common.InvalidateCache("RequestedGridColumn3List");
                LoadYellowKeys();
                // When session holds no form, only the list box is refreshed.
                _activeDataRequestForm = SessionCommon.ActiveDataRequestForm;
                if (_activeDataRequestForm != null)
                {
                    BloombergDataRequestTemplateData bloombergTemplateData = (BloombergDataRequestTemplateData)_activeDataRequestForm.Template.TemplateData;
                    bloombergTemplateData.DefaultYellowKeys = "";
                }            
        }
        #endregion

        #region Bloomberg - Save form template and form

        /// <summary>
        /// Saves a "Bloomberg" template and form. With a template row selected, the session form is
        /// updated: in Design the editors are copied into its template data, and in Request its
        /// items and run time are set. With no row selected, a new template with a fixed attribute
        /// list is built and saved. Either way the returned id reloads the session form, while -3
        /// returns early and leaves session untouched.
        /// </summary>
        private long SaveFormTemplateAndForm_Bloomberg(ImportDataFileFtpLocationAdmin importDataFileFtpLocationAdmin)
        {
            long newFormDataId = 0;

            string newtemplatename = txtName.Text.Trim();
            ASPxGridView grd = FindTemplateGrid();
            List<object> vals = grd.GetSelectedFieldValues("Id");
            // Whether a grid row is selected, not whether session holds a form, decides between
            // updating and adding.
            bool selectedDataReqTemplateRow = vals.Count == 0 ? false : true;
            if (selectedDataReqTemplateRow)
            {
                _activeDataRequestForm = SessionCommon.ActiveDataRequestForm;
                // In Design the name must not belong to another template among the visible rows.
                // The update keeps the existing attribute objects and only changes their labels.
                if (((int)Session[ACTIVE_VIEW_INDEX]) != (int)ViewsEnum.Request)
                {
                    if (grd != null && _activeDataRequestForm.Template.TemplateData != null)
                        for (int i = 0; i < grd.VisibleRowCount; i++)
                        {
                            if (grd.GetRowValues(i, "FormName").ToString() == newtemplatename)
                            {
                                // A name clash is allowed only with the template being edited. The
                                // cast assumes the Id column is an int.
                                if ((int)grd.GetRowValues(i, "Id") != _activeDataRequestForm.Template.TemplateData.Id)
                                    return -3;
                            }
                        }
                    TALLENEX.GalveVo.Framework.ContractModel.DataRequest.BloombergDataRequestTemplateData templateData = (TALLENEX.GalveVo.Framework.ContractModel.DataRequest.BloombergDataRequestTemplateData)_activeDataRequestForm.Template.TemplateData;
                    templateData.FormName = newtemplatename;
                    templateData.SchemaName = GetSchemaName();
                    templateData.HeaderOptions = txtHeaderOptions.Text;
                    // An empty combo has a null Value, which Convert turns into 0, so an unset
                    // program, reply file or lookup is stored with id 0.
                    templateData.Connection = importDataFileFtpLocationAdmin.GetFileFtpLocationById(Convert.ToInt64(cboConnection.Value));
                    templateData.Fields = txtFields.Text;
                    // Program and reply file are stored with both the selected id and the shown
                    // text, and the loader later reselects them by that text.
                    templateData.Program = new TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestProgramData() { Id = Convert.ToInt32(cboProgram.Value), Name = cboProgram.Text };
                    templateData.ReplyFile = new GalveVo.Framework.ContractModel.DataRequest.DataRequestTemplateReplyFileData() { Id = Convert.ToInt32(cboReplyFile.Value), Name = cboReplyFile.Text };
                    // The defaults stored here are the drop-down edits' text, which
                    // LoadRequestedGridColumn1Combo and LoadRequestedGridColumn3Combo later split
                    // on ';'.
                    templateData.SecIdPath = Convert.ToInt64(cboSecIdLUV.Value);
                    templateData.DefaultSecIds = ddeSecurity.Text;
                    templateData.DefaultYellowKeys = ddeYellow.Text;
                    templateData.YellowKeyPath = Convert.ToInt64(cboYellowLUV.Value);
                    // Saving from Design always marks the template active again.
                    templateData.Inactive = false;
                    templateData.Attributes[0].FieldLabel = txtBloombergSecId.Text.Trim();
                    templateData.Attributes[1].FieldLabel = txtBloombergSecurity.Text.Trim();
                    templateData.Attributes[2].FieldLabel = txtBloombergYellowKey.Text.Trim();
                }
                else
                {
                    // Assigns the session request items back to themselves, because the field and
                    // the session hold the same form.
                    _activeDataRequestForm.FormData.RequestItems = SessionCommon.ActiveDataRequestForm.FormData.RequestItems;
                    // The date and time are joined into one string and parsed under the current
                    // culture.
                    if (dtRunDate.Text != "")
                        _activeDataRequestForm.FormData.RunDateTime = Convert.ToDateTime(dtRunDate.Text + " " + timeRun.Text);
                }
                // The form's Save result, converted to long, becomes the id reloaded below.
                newFormDataId = Convert.ToInt64(_activeDataRequestForm.Save(SessionCommon.UserName));
            }
            else // add new
            {
                using (var sda = new TALLENEX.TM.Framework.DDL.SimpleDataAccess(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
                {
                    // Add-new checks every visible row's name: no row may share it, and rows with
                    // a null name are skipped.
                    if (grd != null)
                        for (int i = 0; i < grd.VisibleRowCount; i++)
                        {
                            if (grd.GetRowValues(i, "FormName") != null)
                            {
                                if (grd.GetRowValues(i, "FormName").ToString() == newtemplatename)
                                    return -3;
                            }
                        }
                    // This form supplies a fresh vendor TemplateData and a FormData to fill. The
                    // save itself goes through a separate parameterless DataRequestForm that pairs
                    // that FormData with templateBB.
                    TALLENEX.GalveVo.Service.DataRequest.DataRequestForm dataRequestForm = new TALLENEX.GalveVo.Service.DataRequest.DataRequestForm(_ddlService, sda);                   
                    dataRequestForm.Template = new BloombergDataRequestTemplate(_ddlService, sda);
                    TALLENEX.GalveVo.Framework.ContractModel.DataRequest.BloombergDataRequestTemplateData templateData =
                        (TALLENEX.GalveVo.Framework.ContractModel.DataRequest.BloombergDataRequestTemplateData)dataRequestForm.Template.TemplateData;
                    templateData.FormName = newtemplatename;
                    templateData.SchemaName = GetSchemaName();
                    templateData.HeaderOptions = txtHeaderOptions.Text;                    
                    templateData.Connection = importDataFileFtpLocationAdmin.GetFileFtpLocationById(Convert.ToInt64(cboConnection.Value));
                    templateData.Fields = txtFields.Text;
                    templateData.Program = new TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestProgramData() { Id = Convert.ToInt32(cboProgram.Value), Name = cboProgram.Text };
                    templateData.ReplyFile = new GalveVo.Framework.ContractModel.DataRequest.DataRequestTemplateReplyFileData() { Id = Convert.ToInt32(cboReplyFile.Value), Name = cboReplyFile.Text };
                    templateData.SecIdPath = Convert.ToInt64(cboSecIdLUV.Value);
                    templateData.DefaultSecIds = ddeSecurity.Text;
                    templateData.DefaultYellowKeys = ddeYellow.Text;
                    templateData.YellowKeyPath = Convert.ToInt64(cboYellowLUV.Value);
                    templateData.Inactive = false;
                    // The attribute order must match the positional indexing used elsewhere: 0
                    // SECID, 1 SECURITY, 2 YELLOWKEY, 3 request_id.
                    List<TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestTemplateAttributeData> listAttributes = new List<TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestTemplateAttributeData>()                    
                    {
                  new TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestTemplateAttributeData(){Id=0, FieldName= "SECID", FieldLabel = txtBloombergSecId.Text.Trim(),UnderlyingColumnName="security_id", Show = true},
                 new TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestTemplateAttributeData(){Id=0, FieldName= "SECURITY", FieldLabel = txtBloombergSecurity.Text.Trim(),UnderlyingColumnName="security", Show = true},
                  new TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestTemplateAttributeData(){Id=0, FieldName= "YELLOWKEY", FieldLabel = txtBloombergYellowKey.Text.Trim(), UnderlyingColumnName="yellowkey", Show = true},
                  new TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestTemplateAttributeData(){Id=0, FieldName= "request_id", FieldLabel = "request_id", UnderlyingColumnName="request_id", Show = true}                    
                    };
                    templateData.Attributes = listAttributes;
                    DataTable dtItems = new DataTable();

                    // Carries over any items entered before the first save; with no session form
                    // the table starts empty.
                    if (SessionCommon.ActiveDataRequestForm != null)
                        dataRequestForm.FormData.RequestItems = SessionCommon.ActiveDataRequestForm.FormData.RequestItems;
                    else
                        dataRequestForm.FormData.RequestItems = dtItems;
                    if (dtRunDate.Text != "")
                        dataRequestForm.FormData.RunDateTime = Convert.ToDateTime(dtRunDate.Text + " " + timeRun.Text);
                    BloombergDataRequestTemplate templateBB = new TALLENEX.GalveVo.Service.DataRequest.BloombergDataRequestTemplate(_ddlService, sda)
                    {
                        TemplateData = templateData
                    };
                    // The new id is the Save result of this parameterless form, converted to long.
                    newFormDataId = Convert.ToInt64(new DataRequestForm()
                    {
                        FormData = dataRequestForm.FormData,
                        Template = templateBB
                    }.Save(SessionCommon.UserName));
                }
            }
            // The form is reloaded from the saved id so the session holds the stored state. For
            // -3, this line is never reached.
            SessionCommon.ActiveDataRequestForm = null;
            LoadDataRequestIntoSession(newFormDataId);

            return newFormDataId;
        }

        /// <summary>
        /// Fills the "Bloomberg" editors and the request grid from a form. The lookup combos are
        /// bound first, because entries are then selected by name or id from their items. If a
        /// stored program, reply file or connection name is missing from its combo, FindByText
        /// returns null and the Index read throws. LoadDataRequestAndTemplateForm logs that, and
        /// the rest is not filled.
        /// </summary>
        private void LoadDataRequestAndTemplateForm_Bloomberg(TALLENEX.GalveVo.Service.DataRequest.DataRequestForm dataRequestForm)
        {
            if (dataRequestForm != null)
            {
                if (dataRequestForm.Template != null)
                {
                    BloombergDataRequestTemplate dataRequestTemplate = dataRequestForm.Template as BloombergDataRequestTemplate;
                    // The program and reply-file lists are bound through the form's own template
                    // object.
                    LoadPrograms(dataRequestTemplate);
                    LoadReplyFiles(dataRequestTemplate);
                    LoadConnections();
                    LoadSecIdAndYellowLookups();
                    txtName.Enabled = true;

                    BloombergDataRequestTemplateData bloombergTemplateData = (BloombergDataRequestTemplateData)dataRequestTemplate.TemplateData;
                    // lblID shows the stored template id, which replaces "NEW" once a template has
                    // been saved and reloaded.
                    lblID.Text = bloombergTemplateData.Id.ToString();
                    txtSchema.Text = bloombergTemplateData.SchemaName;
                    txtName.Text = bloombergTemplateData.FormName;

                    // Program, reply file and connection are reselected by name, and each is
                    // skipped when its stored object is null.
                    if (bloombergTemplateData.Program != null)
                    {
                        cboProgram.SelectedIndex = cboProgram.Items.FindByText(bloombergTemplateData.Program.Name).Index;
                    }

               
                    if (bloombergTemplateData.ReplyFile != null)
                    {
                        cboReplyFile.SelectedIndex = cboReplyFile.Items.FindByText(bloombergTemplateData.ReplyFile.Name).Index;
                    }

                    if (bloombergTemplateData.Connection != null)
                    {
                        cboConnection.SelectedIndex = cboConnection.Items.FindByText(bloombergTemplateData.Connection.Name).Index;
                    }

                    // Lookup selections are guarded, so a stored lookup id that is absent from the
                    // combo leaves it unselected. A null SecIdPath converts to 0.
                    if (cboSecIdLUV.Items.FindByValue(Convert.ToInt64(bloombergTemplateData.SecIdPath)) != null)
                    {
                        cboSecIdLUV.SelectedIndex = cboSecIdLUV.Items.FindByValue(Convert.ToInt64(bloombergTemplateData.SecIdPath)).Index;
              
                    }

                    // Null defaults leave the check box and list as they were. An empty string
                    // unchecks the box without loading the list.
                    if (bloombergTemplateData.DefaultSecIds != null)
                        {
                            // A non-empty defaults string checks the box and restores the default
                            // selection.
                            chkSecId.Checked = bloombergTemplateData.DefaultSecIds.Length > 0 ? true : false;
                            if (bloombergTemplateData.DefaultSecIds.Length > 0)
                            {
                                LoadSecurityIds();
                                ddeSecurity.Text = bloombergTemplateData.DefaultSecIds;
                            }                        
                    }                      

                    if (cboYellowLUV.Items.FindByValue(Convert.ToInt64(bloombergTemplateData.YellowKeyPath)) != null)
                    {
                        cboYellowLUV.SelectedIndex = cboYellowLUV.Items.FindByValue(Convert.ToInt64(bloombergTemplateData.YellowKeyPath)).Index;
                       
                    }

                    if (bloombergTemplateData.DefaultYellowKeys != null)
                    {
                        chkYellowKey.Checked = bloombergTemplateData.DefaultYellowKeys.Length > 0 ? true : false;
                        if (bloombergTemplateData.DefaultYellowKeys.Length > 0)
                        {
                            LoadYellowKeys();
                            ddeYellow.Text = bloombergTemplateData.DefaultYellowKeys;
                        }
                    }

                    // Assumes at least three attributes whenever any exist.
                    if (dataRequestForm.Template.TemplateData.Attributes.Count > 0)
                    {
                        txtBloombergSecId.Text = dataRequestForm.Template.TemplateData.Attributes[0].FieldLabel.Trim();
                        txtBloombergSecurity.Text = dataRequestForm.Template.TemplateData.Attributes[1].FieldLabel.Trim();
                        txtBloombergYellowKey.Text = dataRequestForm.Template.TemplateData.Attributes[2].FieldLabel.Trim();
                    }
                    
                
                    // Null header options and fields show as empty text.
                    txtHeaderOptions.Text = bloombergTemplateData.HeaderOptions != null ? bloombergTemplateData.HeaderOptions : "";                
                    txtFields.Text = bloombergTemplateData.Fields != null ? bloombergTemplateData.Fields : "";

                    // The request labels repeat the chosen program and reply file for the Request
                    // view.
                    lblRequestLabeltext1.Text = "Program: " + ((bloombergTemplateData.Program != null) ? bloombergTemplateData.Program.Name : "");
                    lblRequestLabeltext2.Text = "Reply File: " + ((bloombergTemplateData.ReplyFile != null) ? bloombergTemplateData.ReplyFile.Name : "");
                    lblRequestLabeltext3.Text = "Run Date: ";

                }

                // The grid is bound whether or not the form has a template, but the caption lines
                // below read the template and need at least three attributes.
                grdRequestedItems.DataSource = dataRequestForm.FormData.RequestItems;
                grdRequestedItems.DataBind();

                // update the column captions
                grdRequestedItems.Columns["security_id"].Caption = dataRequestForm.Template.TemplateData.Attributes[0].FieldLabel.Trim();
                grdRequestedItems.Columns["security"].Caption = dataRequestForm.Template.TemplateData.Attributes[1].FieldLabel.Trim();
                grdRequestedItems.Columns["market_sector"].Caption = dataRequestForm.Template.TemplateData.Attributes[2].FieldLabel.Trim();
                // Bloomberg shows the market-sector column at position 3 and hides the
                // Reuters-only columns 4 to 6.
                grdRequestedItems.Columns[3].Visible = true;
                grdRequestedItems.Columns[4].Visible = false;
                grdRequestedItems.Columns[5].Visible = false;
                grdRequestedItems.Columns[6].Visible = false;

                // Both combo lists are prepared here, so the grid's editors and row rendering can
                // take them from the cache.
                LoadRequestedGridColumn1Combo(dataRequestForm);
                LoadRequestedGridColumn3Combo(dataRequestForm);
            }
        }
        #endregion

        #endregion

        #region IB

        #region IB - data
        /// <summary>
        /// Binds the input-list combo with descriptions as text and long ids as values.
        /// cbInputItemsList_CallBack rebinds it after adding an entry.
        /// </summary>
        protected void LoadInputItemsList(ReutersDataRequestTemplate reutersDataRequestTemplate)
        {
            try
            {
                cboInputItemsList.DataSource = DataRequest.GetInputItemsList(reutersDataRequestTemplate);
                cboInputItemsList.TextField = "Description";
                cboInputItemsList.ValueField = "Id";
                cboInputItemsList.ValueType = typeof(long);
                cboInputItemsList.DataBind();
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Binds cboReutersConnection from the same connection list as cboConnection, with int
        /// location ids as values.
        /// </summary>
        protected void LoadReutersConnections()
        {
            try
            {
                cboReutersConnection.DataSource = DataRequest.GetConnectionList();
                cboReutersConnection.TextField = "Name";
                cboReutersConnection.ValueField = "LocationId";
                cboReutersConnection.ValueType = typeof(int);
                cboReutersConnection.DataBind();
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Binds the report-template combo with descriptions as text and long ids as values.
        /// </summary>
        protected void LoadReportTemplatesList(ReutersDataRequestTemplate reutersDataRequestTemplate)
        {
            try
            {
                cboReportTemplates.DataSource = DataRequest.GetReportTemplateList(reutersDataRequestTemplate);
                cboReportTemplates.TextField = "Description";
                cboReportTemplates.ValueField = "Id";
                cboReportTemplates.ValueType = typeof(long);
                cboReportTemplates.DataBind();
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Binds the schedule combo with descriptions as text and long ids as values.
        /// </summary>
        protected void LoadSchedulesList(ReutersDataRequestTemplate reutersDataRequestTemplate)
        {
            try
            {
                cboScheduleList.DataSource = DataRequest.GetScheduleList(reutersDataRequestTemplate);
                cboScheduleList.TextField = "Description";
                cboScheduleList.ValueField = "Id";
                cboScheduleList.ValueType = typeof(long);
                cboScheduleList.DataBind();
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Binds the id-type lookup combo from GetLUVList without setting text or value fields
        /// here, so it uses the fields already set on the combo. LoadIdTypes and the "Reuters" save
        /// read its Value with Convert.ToInt64.
        /// </summary>
        protected void LoadIdTypeLookup()
        {
            try
            {
                cboIdType.DataSource = DataRequest.GetLUVList();
                cboIdType.DataBind();
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }
        #endregion

        #region IB - functions

        /// <summary>
        /// Fills the list inside ddeIdTypes with the items of the lookup chosen in cboIdType.
        /// Unlike the security list, it shows Code and returns the int Id; entries with Id -1 are
        /// left out.
        /// </summary>
        protected void LoadIdTypes()
        {
            try
            {
                if (cboIdType.Text != "")
                {
                    ASPxListBox lstIdTypes = (ASPxListBox)ddeIdTypes.FindControl("lstIdTypes");
                    var luv = DataRequest.GetTemplateSecLUVItemsList(Convert.ToInt64(cboIdType.Value));

                    lstIdTypes.DataSource = luv.Where(l => l.Id != -1); 

                    lstIdTypes.TextField = "Code";
                    lstIdTypes.ValueField = "Id";
                    lstIdTypes.ValueType = typeof(int);
                    lstIdTypes.DataBind();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }
        #endregion

        #region IB - Call back functionality

        /// <summary>
        /// Adds an input list named by "addinputitem", drops "InputItemsListKey", then rebinds and
        /// selects the new entry by text, in the same flow as cbProgram_CallBack.
        /// </summary>
        protected void cbInputItemsList_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;
            using (var sda = new TALLENEX.TM.Framework.DDL.SimpleDataAccess(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
            {
                var param = CallbackHelper.GetParameters(e.Parameter);

                SetViewContentVisibility(ViewsEnum.Design, true);

                ReutersDataRequestTemplate reutersDataRequestTemplate = new ReutersDataRequestTemplate(_ddlService, sda);
                reutersDataRequestTemplate.AddInputList(param["addinputitem"].ToString());

				Common.InvalidateCache("InputItemsListKey");
                LoadInputItemsList(reutersDataRequestTemplate);
                cboInputItemsList.SelectedIndex = cboInputItemsList.Items.FindByText(param["addinputitem"]).Index;
                cboInputItemsList.IsValid = true;
            }
        }

        /// <summary>
        /// Rebinds cboReutersConnection and selects the location id given in "refresh", as
        /// cbConnection_CallBack does for the other panel.
        /// </summary>
        protected void cbReutersConnection_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;
      
                var param = CallbackHelper.GetParameters(e.Parameter);

                SetViewContentVisibility(ViewsEnum.Design, true);

                Common.InvalidateCache("ConnectionListKey");
                LoadReutersConnections();
                // An empty "refresh" value only reloads the list and keeps no selection.
                if (param["refresh"] != "")
                {
                    int val = Convert.ToInt32(param["refresh"]);
                    cboReutersConnection.SelectedIndex = cboReutersConnection.Items.FindByValue(val).Index;
                }
                cboReutersConnection.IsValid = true;
        }

        /// <summary>
        /// Adds a report template named by "addreport", drops "ReportTemplateListKey" and selects
        /// the new entry after the rebind.
        /// </summary>
        protected void cbReportTemplate_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;
            using (var sda = new TALLENEX.TM.Framework.DDL.SimpleDataAccess(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
            {
                var param = CallbackHelper.GetParameters(e.Parameter);

                SetViewContentVisibility(ViewsEnum.Design, true);

                ReutersDataRequestTemplate reutersDataRequestTemplate = new ReutersDataRequestTemplate(_ddlService, sda);
                reutersDataRequestTemplate.AddReportTemplate(param["addreport"].ToString());
				
				Common.InvalidateCache("ReportTemplateListKey");
                LoadReportTemplatesList(reutersDataRequestTemplate);
                cboReportTemplates.SelectedIndex = cboReportTemplates.Items.FindByText(param["addreport"]).Index;
                cboReportTemplates.IsValid = true;
            }
        }

        /// <summary>
        /// Adds a schedule named by "addSchedule", drops "ScheduleListKey" and selects the new
        /// entry after the rebind.
        /// </summary>
        protected void cbSchedule_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;
            using (var sda = new TALLENEX.TM.Framework.DDL.SimpleDataAccess(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
            {
                var param = CallbackHelper.GetParameters(e.Parameter);

                SetViewContentVisibility(ViewsEnum.Design, true);

                ReutersDataRequestTemplate reutersDataRequestTemplate = new ReutersDataRequestTemplate(_ddlService, sda);
                reutersDataRequestTemplate.AddSchedule(param["addSchedule"].ToString());
				
				Common.InvalidateCache("ScheduleListKey");
                LoadSchedulesList(reutersDataRequestTemplate);
                cboScheduleList.SelectedIndex = cboScheduleList.Items.FindByText(param["addSchedule"]).Index;
                cboScheduleList.IsValid = true;
            }
        }

        /// <summary>
        /// Runs when another id-type lookup is chosen. It drops the lookup items and first-column
        /// caches and refills the ddeIdTypes list. Unlike the security counterpart, it leaves the
        /// template's default identifier types as they are.
        /// </summary>
        protected void cbIdTypes_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;
 
                var paramArgs = CallbackHelper.GetParameters(e.Parameter);
                SetViewContentVisibility(ViewsEnum.Design, true);
				Common.InvalidateCache("TemplateSecLUVItemsListKey");
				Common.InvalidateCache("RequestedGridColumn1List");
                LoadIdTypes();
        }

        /// <summary>
        /// Handles "refreshIdTypeFields", which selects the lookup whose id is in "Id" and reloads
        /// its items. It also handles "refreshGridSecLists", which stores the drop-down text as the
        /// session template's default identifier types. Other keys do nothing.
        /// </summary>
        protected void cbpRefreshIdTypeValues_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;
           
                var param = CallbackHelper.GetParameters(e.Parameter);

                if (param.ContainsKey("refreshIdTypeFields"))
                {
                    SetViewContentVisibility(ViewsEnum.Design, true);
                    cboIdType.SelectedIndex = cboIdType.Items.FindByValue(Convert.ToInt64(param["Id"])).Index;
					Common.InvalidateCache("RequestedGridColumn1List");
                    LoadIdTypes();
                }
                else
                {
                    if (param.ContainsKey("refreshGridSecLists"))
                    {
                        SetViewContentVisibility(ViewsEnum.Design, true);
                        // The guard tests ddeSecurity while the value is read from ddeIdTypes.
                        if (ddeSecurity.Text != null)
                        {
                            _activeDataRequestForm = SessionCommon.ActiveDataRequestForm;

                            if (_activeDataRequestForm != null)
                            {
                                ReutersDataRequestTemplateData reutersTemplateData = (ReutersDataRequestTemplateData)_activeDataRequestForm.Template.TemplateData;
								Common.InvalidateCache("RequestedGridColumn1List");
                                reutersTemplateData.DefaultIdentifierTypes = ddeIdTypes.Text;
                                LoadIdTypes();
                            }
                        }
                    }
                }
        }
        #endregion

        #region IB - save form template and form functionality

        /// <summary>
        /// Saves a "Reuters" template and form with the same structure as
        /// SaveFormTemplateAndForm_Bloomberg. It adds the input list, action, report template,
        /// schedule, id type and the five attribute show flags. The whole body runs inside one
        /// SimpleDataAccess, and the session form is cleared before that is disposed. A -3 return
        /// leaves session unchanged.
        /// </summary>
        private long SaveFormTemplateAndForm_Reuters(ImportDataFileFtpLocationAdmin importDataFileFtpLocationAdmin)
        {
            long newFormDataId = 0;

            using (var sda = new TALLENEX.TM.Framework.DDL.SimpleDataAccess(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
            {
                string newtemplatename = txtName.Text.Trim();
                ASPxGridView grd = FindTemplateGrid();
                List<object> vals = grd.GetSelectedFieldValues("Id");
                bool selectedDataReqTemplateRow = vals.Count == 0 ? false : true;
                if (selectedDataReqTemplateRow)
                {
                    _activeDataRequestForm = SessionCommon.ActiveDataRequestForm;
                    // As in the other vendor save, the view index decides whether Design edits or
                    // Request items are written.
                    if (((int)Session[ACTIVE_VIEW_INDEX]) != (int)ViewsEnum.Request)
                    {
                        if (grd != null)
                            for (int i = 0; i < grd.VisibleRowCount; i++)
                            {
                                if (grd.GetRowValues(i, "FormName").ToString() == newtemplatename)
                                {
                                    if ((int)grd.GetRowValues(i, "Id") != _activeDataRequestForm.Template.TemplateData.Id)
                                    {
                                        return -3;
                                    }
                                }
                            }
                        TALLENEX.GalveVo.Framework.ContractModel.DataRequest.ReutersDataRequestTemplateData templateData = (TALLENEX.GalveVo.Framework.ContractModel.DataRequest.ReutersDataRequestTemplateData)_activeDataRequestForm.Template.TemplateData;
                        templateData.FormName = newtemplatename;
                        templateData.SchemaName = GetSchemaName();
                        templateData.Connection = importDataFileFtpLocationAdmin.GetFileFtpLocationById(Convert.ToInt64(cboReutersConnection.Value));
                        templateData.InputListItem = new GalveVo.Framework.ContractModel.DataRequest.DataRequestInputListItemData() { Id = Convert.ToInt32(cboInputItemsList.Value), Description = cboInputItemsList.Text };
                        // Enum.Parse uses the combo value's text, so the combo values must be
                        // InputListActions member names.
                        templateData.InputListAction = (TALLENEX.GalveVo.Framework.ContractModel.DataRequest.InputListActions)Enum.Parse(typeof(TALLENEX.GalveVo.Framework.ContractModel.DataRequest.InputListActions), cboInputListAction.Value.ToString());
                        templateData.ReportTemplate = new GalveVo.Framework.ContractModel.DataRequest.DataRequestReportTemplateItemData() { Id = Convert.ToInt32(cboReportTemplates.Value), Description = cboReportTemplates.Text };
                        templateData.Schedule = new GalveVo.Framework.ContractModel.DataRequest.DataRequestScheduleItemData() { Id = Convert.ToInt32(cboScheduleList.Value), Description = cboScheduleList.Text };
                        templateData.IdentifierTypeId = Convert.ToInt64(cboIdType.Value);
                        templateData.DefaultIdentifierTypes = ddeIdTypes.Text;
                        templateData.Inactive = false;
                        templateData.Attributes[0].FieldLabel = txtReutersIdType.Text.Trim();
                        templateData.Attributes[1].FieldLabel = txtReutersIdentifier.Text.Trim();
                        templateData.Attributes[2].FieldLabel = txtReutersExchange.Text.Trim();
                        templateData.Attributes[3].FieldLabel = txtReutersDescription.Text.Trim();
                        templateData.Attributes[4].FieldLabel = txtReutersUDI.Text.Trim();
                        // The show flags are saved with the labels. The loader later uses them for
                        // column visibility and required-field checks.
                        templateData.Attributes[0].Show = chkReutersShowId.Checked;
                        templateData.Attributes[1].Show = chkReutersShowSecurity.Checked;
                        templateData.Attributes[2].Show = chkReutersShowExchange.Checked;
                        templateData.Attributes[3].Show = chkReutersShowDescription.Checked;
                        templateData.Attributes[4].Show = chkReutersUDI.Checked;
                    }
                    else
                    {
                        // In Request only the items and run time change. Template fields edited in
                        // Design but not yet saved are not written here.
                        _activeDataRequestForm.FormData.RequestItems = SessionCommon.ActiveDataRequestForm.FormData.RequestItems;
                        if (dtRunDate.Text != "")
                            _activeDataRequestForm.FormData.RunDateTime = Convert.ToDateTime(dtRunDate.Text + " " + timeRun.Text);
                    }
                    newFormDataId = Convert.ToInt64(_activeDataRequestForm.Save(SessionCommon.UserName));
                }
                else // add new
                {
                    // As in the other add-new path, any visible row with the same name blocks the
                    // save with -3.
                    if (grd != null)
                        for (int i = 0; i < grd.VisibleRowCount; i++)
                        {
                            if (grd.GetRowValues(i, "FormName") != null)
                            {
                                if (grd.GetRowValues(i, "FormName").ToString() == newtemplatename)
                                {
                                    return -3;
                                }
                            }
                        }
                    // Built to obtain a fresh ReutersDataRequestTemplateData and FormData. The
                    // save runs through the separate parameterless DataRequestForm below.
                    TALLENEX.GalveVo.Service.DataRequest.DataRequestForm dataRequestForm = new TALLENEX.GalveVo.Service.DataRequest.DataRequestForm(_ddlService, sda);
                    dataRequestForm.Template = new ReutersDataRequestTemplate(_ddlService, sda);
                    TALLENEX.GalveVo.Framework.ContractModel.DataRequest.ReutersDataRequestTemplateData templateData =
                        (TALLENEX.GalveVo.Framework.ContractModel.DataRequest.ReutersDataRequestTemplateData)dataRequestForm.Template.TemplateData;
                    templateData.FormName = newtemplatename;
                    templateData.SchemaName = GetSchemaName();
                    templateData.Connection = importDataFileFtpLocationAdmin.GetFileFtpLocationById(Convert.ToInt64(cboReutersConnection.Value));
                    templateData.InputListItem = new GalveVo.Framework.ContractModel.DataRequest.DataRequestInputListItemData() { Id = Convert.ToInt32(cboInputItemsList.Value), Description = cboInputItemsList.Text };
                    templateData.InputListAction = (TALLENEX.GalveVo.Framework.ContractModel.DataRequest.InputListActions)Enum.Parse(typeof(TALLENEX.GalveVo.Framework.ContractModel.DataRequest.InputListActions), cboInputListAction.Value.ToString());
                    if (cboInputListAction.Value != null)
                        templateData.ReportTemplate = new GalveVo.Framework.ContractModel.DataRequest.DataRequestReportTemplateItemData() { Id = Convert.ToInt32(cboReportTemplates.Value), Description = cboReportTemplates.Text };
                    templateData.Schedule = new GalveVo.Framework.ContractModel.DataRequest.DataRequestScheduleItemData() { Id = Convert.ToInt32(cboScheduleList.Value), Description = cboScheduleList.Text };
                    templateData.IdentifierTypeId = Convert.ToInt64(cboIdType.Value);
                    templateData.DefaultIdentifierTypes = ddeIdTypes.Text;
                    templateData.Inactive = false;
                    templateData.Attributes[0].FieldLabel = txtReutersIdType.Text.Trim();
                    templateData.Attributes[1].FieldLabel = txtReutersIdentifier.Text.Trim();
                    templateData.Attributes[2].FieldLabel = txtReutersExchange.Text.Trim();
                    templateData.Attributes[3].FieldLabel = txtReutersDescription.Text.Trim();
                    templateData.Attributes[4].FieldLabel = txtReutersUDI.Text.Trim();
                    // The attribute order must match positions 0 to 4 used elsewhere; request_id
                    // comes last and is hidden.
                    List<TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestTemplateAttributeData> listAttributes = new List<TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestTemplateAttributeData>()                   
                    {
                  new TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestTemplateAttributeData(){Id=0, FieldName= "IdentifierType", FieldLabel = txtReutersIdType.Text.Trim(), UnderlyingColumnName="security_id", Show=chkReutersShowId.Checked},
                  new TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestTemplateAttributeData(){Id=0, FieldName= "Identifier", FieldLabel = txtReutersIdentifier.Text.Trim(),UnderlyingColumnName="security", Show=chkReutersShowSecurity.Checked},
                  new TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestTemplateAttributeData(){Id=0, FieldName= "Exchange", FieldLabel = txtReutersExchange.Text.Trim(), UnderlyingColumnName="yellowkey", Show = chkReutersShowExchange.Checked},
                  new TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestTemplateAttributeData(){Id=0, FieldName= "Description", FieldLabel = txtReutersDescription.Text.Trim(), UnderlyingColumnName="description", Show = chkReutersShowDescription.Checked},
                  new TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestTemplateAttributeData(){Id=0, FieldName= "UserDefinedIdentifier", FieldLabel = txtReutersUDI.Text.Trim(), UnderlyingColumnName="user_def_id", Show = chkReutersUDI.Checked},                    
                  new TALLENEX.GalveVo.Framework.ContractModel.DataRequest.DataRequestTemplateAttributeData(){Id=0, FieldName= "request_id", FieldLabel = "request_id", UnderlyingColumnName="request_id", Show = false}
                    };
                    templateData.Attributes = listAttributes;
                    DataTable dtItems = new DataTable();
                    if (SessionCommon.ActiveDataRequestForm != null)
                        dataRequestForm.FormData.RequestItems = SessionCommon.ActiveDataRequestForm.FormData.RequestItems;
                    else
                        dataRequestForm.FormData.RequestItems = dtItems;
                    if (dtRunDate.Text != "")
                        dataRequestForm.FormData.RunDateTime = Convert.ToDateTime(dtRunDate.Text + " " + timeRun.Text);
                    ReutersDataRequestTemplate templateRt = new TALLENEX.GalveVo.Service.DataRequest.ReutersDataRequestTemplate(_ddlService, sda)
                    {
                        TemplateData = templateData
                    };
                    // The new id comes from Save on a parameterless form that pairs the prepared
                    // FormData with templateRt.
                    newFormDataId = Convert.ToInt64(new DataRequestForm()
                    {
                        FormData = dataRequestForm.FormData,
                        Template = templateRt
                    }.Save(SessionCommon.UserName));
                }
                // Cleared inside the using block so that the reload builds a new form instead of
                // reusing the old one.
                SessionCommon.ActiveDataRequestForm = null;
            }

            // The reload opens its own SimpleDataAccess, because the one above has already been
            // disposed.
            LoadDataRequestIntoSession(newFormDataId);

            return newFormDataId;
        }

        /// <summary>
        /// Fills the "Reuters" editors, request labels, run date and request grid from a form.
        /// Combos are bound before selection, and each selection is guarded, so an item missing
        /// from its combo leaves that combo unselected.
        /// </summary>
        private void LoadDataRequestAndTemplateForm_Reuters(TALLENEX.GalveVo.Service.DataRequest.DataRequestForm dataRequestForm)
        {
            if (dataRequestForm != null)
            {
                if (dataRequestForm.Template != null)
                {
                    ReutersDataRequestTemplate dataRequestTemplate = dataRequestForm.Template as ReutersDataRequestTemplate;
                    LoadInputItemsList(dataRequestTemplate);
                    LoadConnections();
                    LoadReportTemplatesList(dataRequestTemplate);
                    LoadSchedulesList(dataRequestTemplate);
                    LoadIdTypeLookup();
                    txtName.Enabled = true;

                    ReutersDataRequestTemplateData reutersTemplateData = (ReutersDataRequestTemplateData)dataRequestTemplate.TemplateData;
                    lblID.Text = reutersTemplateData.Id.ToString();
                    txtSchema.Text = reutersTemplateData.SchemaName;
                    txtName.Text = reutersTemplateData.FormName;

                    if (cboInputItemsList.Items.FindByText(reutersTemplateData.InputListItem.Description) != null)
                    {
                        cboInputItemsList.SelectedIndex = cboInputItemsList.Items.FindByText(reutersTemplateData.InputListItem.Description).Index;
                    }

                    // The action is matched by the text that GetName returns for the stored value.
                    if (cboInputListAction.Items.FindByText(reutersTemplateData.InputListAction.GetName()) != null)
                    {
                        cboInputListAction.SelectedIndex = cboInputListAction.Items.FindByText(reutersTemplateData.InputListAction.GetName()).Index;
                    }

                    if (cboReutersConnection.Items.FindByText(reutersTemplateData.Connection.Name) != null)
                    {
                        cboReutersConnection.SelectedIndex = cboReutersConnection.Items.FindByText(reutersTemplateData.Connection.Name).Index;
                    }

                    if (cboReportTemplates.Items.FindByText(reutersTemplateData.ReportTemplate.Description) != null)
                    {
                        cboReportTemplates.SelectedIndex = cboReportTemplates.Items.FindByText(reutersTemplateData.ReportTemplate.Description).Index;
                    }

                    if (cboScheduleList.Items.FindByText(reutersTemplateData.Schedule.Description) != null)
                    {
                        cboScheduleList.SelectedIndex = cboScheduleList.Items.FindByText(reutersTemplateData.Schedule.Description).Index;
                    }

                    // A null IdentifierTypeId converts to 0, and it is selected only if the combo
                    // has an item with that value.
                    if (cboIdType.Items.FindByValue(Convert.ToInt64(reutersTemplateData.IdentifierTypeId)) != null)
                    {

                        cboIdType.SelectedIndex = cboIdType.Items.FindByValue(Convert.ToInt64(reutersTemplateData.IdentifierTypeId)).Index;
                    }

                    // Null defaults skip this block. An empty string unchecks chkIdType, and a
                    // non-empty one loads the list and restores the text.
                    if (reutersTemplateData.DefaultIdentifierTypes != null)
                    {
                        chkIdType.Checked = reutersTemplateData.DefaultIdentifierTypes.Length > 0 ? true : false;
                        if (reutersTemplateData.DefaultIdentifierTypes.Length > 0)
                        {
                            LoadIdTypes();
                            ddeIdTypes.Text = reutersTemplateData.DefaultIdentifierTypes;
                        }

                    }

                    if (dataRequestForm.Template.TemplateData.Attributes.Count > 0)
                    {
                        txtReutersIdType.Text = dataRequestForm.Template.TemplateData.Attributes[0].FieldLabel.Trim();
                        txtReutersIdentifier.Text = dataRequestForm.Template.TemplateData.Attributes[1].FieldLabel.Trim();
                        txtReutersExchange.Text = dataRequestForm.Template.TemplateData.Attributes[2].FieldLabel.Trim();
                        txtReutersDescription.Text = dataRequestForm.Template.TemplateData.Attributes[3].FieldLabel.Trim();
                        txtReutersUDI.Text = dataRequestForm.Template.TemplateData.Attributes[4].FieldLabel.Trim();
                        chkReutersShowId.Checked = dataRequestForm.Template.TemplateData.Attributes[0].Show;
                        chkReutersShowSecurity.Checked = dataRequestForm.Template.TemplateData.Attributes[1].Show;
                        chkReutersShowExchange.Checked = dataRequestForm.Template.TemplateData.Attributes[2].Show;
                        chkReutersShowDescription.Checked = dataRequestForm.Template.TemplateData.Attributes[3].Show;
                        chkReutersUDI.Checked = dataRequestForm.Template.TemplateData.Attributes[4].Show;
                        // The required flags follow the show boxes, as the custom Validation
                        // handlers below do, so the label of a hidden column can be left blank.
                        txtReutersExchange.ValidationSettings.RequiredField.IsRequired = chkReutersShowExchange.Checked;
                        txtReutersDescription.ValidationSettings.RequiredField.IsRequired = chkReutersShowDescription.Checked;
                        txtReutersUDI.ValidationSettings.RequiredField.IsRequired = chkReutersUDI.Checked;
                    }

                    // The request labels show the chosen input list, report template and schedule,
                    // or just their prefixes when unset.
                    lblRequestLabeltext1.Text = "Input List: " + ((reutersTemplateData.InputListItem != null) ? reutersTemplateData.InputListItem.Description : "");
                    lblRequestLabeltext2.Text = "Report Template: " + ((reutersTemplateData.ReportTemplate != null) ? reutersTemplateData.ReportTemplate.Description : "");
                    lblRequestLabeltext3.Text = "Schedule: " + ((reutersTemplateData.Schedule != null) ? reutersTemplateData.Schedule.Description : "");
                }
                // The run date is shown only when one is stored; otherwise the date and time
                // editors keep their current text.
                if (dataRequestForm.FormData != null)
                {
                    if (dataRequestForm.FormData.RunDateTime != null)
                    {
                        // Written in dd/MM/yyyy. Saving parses it back under the current culture.
                        dtRunDate.Text = dataRequestForm.FormData.RunDateTime.Value.ToString("dd/MM/yyyy");
                        timeRun.Text = dataRequestForm.FormData.RunDateTime.Value.ToString("HH:mm");
                    }
                }
                // Each grid column takes its caption and visibility from the attribute at the
                // matching position, so the grid mirrors the template's labels and show flags.
                grdRequestedItems.DataSource = dataRequestForm.FormData.RequestItems;
                grdRequestedItems.DataBind();
                grdRequestedItems.Columns["security_id"].Caption = dataRequestForm.Template.TemplateData.Attributes[0].FieldLabel.Trim();
                grdRequestedItems.Columns["security_id"].Visible = dataRequestForm.Template.TemplateData.Attributes[0].Show;
                grdRequestedItems.Columns["security"].Caption = dataRequestForm.Template.TemplateData.Attributes[1].FieldLabel.Trim();
                grdRequestedItems.Columns["security"].Visible = dataRequestForm.Template.TemplateData.Attributes[1].Show;
                // Position 4 is the Reuters exchange column; the Bloomberg sector column at 3 is
                // hidden below.
                grdRequestedItems.Columns[4].Caption = dataRequestForm.Template.TemplateData.Attributes[2].FieldLabel.Trim();
                grdRequestedItems.Columns[4].Visible = dataRequestForm.Template.TemplateData.Attributes[2].Show;
                grdRequestedItems.Columns["description"].Caption = dataRequestForm.Template.TemplateData.Attributes[3].FieldLabel.Trim();
                grdRequestedItems.Columns["description"].Visible = dataRequestForm.Template.TemplateData.Attributes[3].Show;
                grdRequestedItems.Columns["user_def_id"].Caption = dataRequestForm.Template.TemplateData.Attributes[4].FieldLabel.Trim();
                grdRequestedItems.Columns["user_def_id"].Visible = dataRequestForm.Template.TemplateData.Attributes[4].Show;

                grdRequestedItems.Columns[3].Visible = false;
                // Only the first column's list is prepared here; the third-column list is built
                // only for the "Bloomberg" schema.
                LoadRequestedGridColumn1Combo(dataRequestForm);
            }
        }

        protected void txtReutersExchange_Validation(object sender, ValidationEventArgs e)
        {
            // A field is required only while its show box is checked. An empty or null value then
            // fails.
            if (!chkReutersShowExchange.Checked) e.IsValid = true;
            else
            {
                if (e.Value != null && e.Value.ToString() != "") e.IsValid = true;
                else e.IsValid = false;
            }
        }

        /// <summary>
        /// Same rule as the exchange validator, tied to chkReutersShowDescription.
        /// </summary>
        protected void txtReutersDescription_Validation(object sender, ValidationEventArgs e)
        {
            if (!chkReutersShowDescription.Checked) e.IsValid = true;
            else
            {
                if (e.Value != null && e.Value.ToString() != "") e.IsValid = true;
                else e.IsValid = false;
            }
        }

        /// <summary>
        /// Same rule as the exchange validator, tied to chkReutersUDI.
        /// </summary>
        protected void txtReutersUDI_Validation(object sender, ValidationEventArgs e)
        {
            if (!chkReutersUDI.Checked) e.IsValid = true;
            else
            {
                if (e.Value != null && e.Value.ToString() != "") e.IsValid = true;
                else e.IsValid = false;
            }
        }
        #endregion

        #endregion

        #region LookUp Functionality

        #region LookUp - load
        /// <summary>
        /// Rebinds the lookup section after a schema change, a page change, and each insert, update
        /// or delete in the lookup handlers, so it shows current data. Errors are only logged.
        /// </summary>
        protected void LoadPopupLookupValues()
        {
            try
            {
                Gv.DataBind();
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }

        }
        #endregion

        #region LookUp - call back

        /// <summary>
        /// Rebinds the lookup values when the popup's callback panel refreshes; the parameter is
        /// not read.
        /// </summary>
        protected void cbpPopSelectLookup_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            LoadPopupLookupValues();
        }

        protected void CbPnl_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            var myArgs = CallbackHelper.GetParameters(e.Parameter);
        }
        #endregion

        #region ObjectDatasource for Lookups/LookupValues - event handlers

        /// <summary>
        /// Adds the schema id to the insert call, so each new lookup is created under the schema
        /// from GetSchemaId_dreq. The id is looked up again on every insert.
        /// </summary>
        protected void LupObjDs_Inserting(object sender, ObjectDataSourceMethodEventArgs e)
        {
            ((IDictionary)e.InputParameters)["schemaId"] = GetSchemaId_dreq();
        }

        #endregion

        #region General event handlers

        protected void CustomErrorText(object sender, ASPxGridViewCustomErrorTextEventArgs e)
        {
            // Shows the inner exception's message when there is one, because data-source errors
            // wrap the real cause.
            e.ErrorText = e.Exception.InnerException == null ? e.Exception.Message : e.Exception.InnerException.Message;
        }
        /// <summary>
        /// Rebinds the lookup section when the page changes.
        /// </summary>
        protected void GV_PageIndexChanged(object sender, EventArgs e)
        {
            LoadPopupLookupValues();
        }
        #endregion


        #region Lookup grid - event handlers

        /// <summary>
        /// Passes the key of the row being edited to the data source as its "id" update parameter,
        /// so the update call receives it.
        /// </summary>
        protected void Gv_StartRowEditing(object sender, DevExpress.Web.Data.ASPxStartRowEditingEventArgs e)
        {
            LupObjDs.UpdateParameters["id"].DefaultValue = e.EditingKeyValue.ToString();
        }

        protected void Gv_InitNewRow(object sender, DevExpress.Web.Data.ASPxDataInitNewRowEventArgs e)
        {
            // Throws when the user lacks create permission, which stops the new row from opening.
            ProcessPermission.ThrowIfNotAllowed("Lookup.Create");
        }

        /// <summary>
        /// A missing or non-string name is sent as an empty string rather than null.
        /// </summary>
        protected void Gv_RowInserting(object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e)
        {
            LupObjDs.InsertParameters["name"].DefaultValue = e.NewValues["Name"] as string ?? string.Empty;
        }

        /// <summary>
        /// Same rule for updates: the name parameter never receives null.
        /// </summary>
        protected void Gv_RowUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e)
        {
            LupObjDs.UpdateParameters["name"].DefaultValue = e.NewValues["Name"] as string ?? string.Empty;
        }

        /// <summary>
        /// After a lookup is added, calls Refresh on the DDL manager held in session and drops the
        /// "LUVListKey" cache entry so lists built from lookups are rebuilt. The lookup section is
        /// then rebound.
        /// </summary>
        protected void Gv_RowInserted(object sender, DevExpress.Web.Data.ASPxDataInsertedEventArgs e)
        {
            SessionCommon.DdlManagerInstance.Refresh();
			Common.InvalidateCache("LUVListKey");
            LoadPopupLookupValues();
        }

        /// <summary>
        /// Same refresh sequence after a delete.
        /// </summary>
        protected void Gv_RowDeleted(object sender, DevExpress.Web.Data.ASPxDataDeletedEventArgs e)
        {
            SessionCommon.DdlManagerInstance.Refresh();
			Common.InvalidateCache("LUVListKey");
            LoadPopupLookupValues();
        }

        /// <summary>
        /// Same refresh sequence after an update.
        /// </summary>
        protected void Gv_RowUpdated(object sender, DevExpress.Web.Data.ASPxDataUpdatedEventArgs e)
        {
            SessionCommon.DdlManagerInstance.Refresh();
			Common.InvalidateCache("LUVListKey");
            LoadPopupLookupValues();
        }
        #endregion

        #region LookUp Values Grid - event handlers

        protected void ValGv_RowValidating(object sender, DevExpress.Web.Data.ASPxDataValidationEventArgs e)
        {

        }

        /// <summary>
        /// The master key, code and text become insert parameters. Missing or non-string code and
        /// text are sent as empty strings.
        /// </summary>
        protected void ValGv_RowInserting(object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e)
        {
            var detailGrid = sender as ASPxGridView;

            // Ties the new value to the lookup in the master row of the detail grid.
            LupValObjDs.InsertParameters["attributeLookupId"].DefaultValue = detailGrid.GetMasterRowKeyValue().ToString();

            LupValObjDs.InsertParameters["code"].DefaultValue = e.NewValues["Code"] as string ?? string.Empty;
            LupValObjDs.InsertParameters["text"].DefaultValue = e.NewValues["Text"] as string ?? string.Empty;
        }

        /// <summary>
        /// The first key of the deleted row becomes the "id" delete parameter.
        /// </summary>
        protected void ValGv_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
        {
            LupValObjDs.DeleteParameters["id"].DefaultValue = e.Keys[0].ToString();
        }

        /// <summary>
        /// Every detail grid shares LupValObjDs, so before each select the parameter is set to the
        /// key of that grid's master row. Without this, one grid could show another lookup's
        /// values.
        /// </summary>
        protected void ValGv_BeforePerformDataSelect(object sender, EventArgs e)
        {
            var detailGrid = sender as ASPxGridView;

            LupValObjDs.SelectParameters["attributeLookupId"].DefaultValue = detailGrid.GetMasterRowKeyValue().ToString();
        }

        /// <summary>
        /// Key, code and text become update parameters. Missing or non-string code and text are
        /// sent as empty strings.
        /// </summary>
        protected void ValGv_RowUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e)
        {
            LupValObjDs.UpdateParameters["id"].DefaultValue = e.Keys[0].ToString();
            LupValObjDs.UpdateParameters["code"].DefaultValue = e.NewValues["Code"] as string ?? string.Empty;
            LupValObjDs.UpdateParameters["text"].DefaultValue = e.NewValues["Text"] as string ?? string.Empty;
        }

        /// <summary>
        /// Reloads the values of one lookup on a "refresh" argument, after setting the master key
        /// again for the shared data source. A null sender or an empty parameter does nothing.
        /// </summary>
        protected void ValGv_CustomCallback(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e)
        {
            var detailGrid = sender as ASPxGridView;

            if (detailGrid == null) return;
            if (string.IsNullOrEmpty(e.Parameters)) return;
            var args = CallbackHelper.GetParameters(e.Parameters);

            if (args.ContainsKey("refresh"))
            {
                LupValObjDs.SelectParameters["attributeLookupId"].DefaultValue = detailGrid.GetMasterRowKeyValue().ToString();
                LupValObjDs.Select();
            }
        }
        #endregion

        #region LookUp Grid - Import csv - event handlers

        /// <summary>
        /// Replaces a lookup's values with those in an uploaded CSV file. The target is the last
        /// selected "ID"; with none selected nothing happens and no error is shown. Every failure,
        /// an invalid upload included, becomes e.ErrorText with e.IsValid set to false.
        /// </summary>
        protected void Upload_FileUploadComplete(object sender, FileUploadCompleteEventArgs e)
        {
            try
            {
                if (!e.UploadedFile.IsValid)
                {
                    throw new ApplicationException("The file selected is not valid for this operation.");
                }

                long selectedLUId;
                List<object> vals = Gv.GetSelectedFieldValues("ID");
                if (vals.Count > 0)
                {
                    selectedLUId = Convert.ToInt64(vals[vals.Count - 1]);

                    // The values are deleted through the DDL manager held in session and committed
                    // together before the import runs.
                    var ddl = SessionCommon.DdlManagerInstance;
                    var l = ddl.Get<TALLENEX.TM.Framework.DDL.AttributeLookup>(selectedLUId);
                    try
                    {
                        // Importing replaces the lookup: all current values are deleted and
                        // committed before the CSV loads. Any failure in the delete step reports
                        // the message below.
                        foreach (var lkv in l.LookupValues)
                        {
                            lkv.Delete();
                        }

                        ddl.Commit();
                    }
                    catch (Exception)
                    {
                        throw new Exception("One or more lookup codes cannot be removed because they have been used in a vendor - system lookup value pair");
                    }

                    // If the import fails after the delete has been committed, the lookup is left
                    // empty.
                    GuiLookupValue.ImportCsv((int)selectedLUId, e.UploadedFile.FileBytes);
                    // Refresh is called on the same manager after the import.
                    ddl.Refresh();
                }
            }
            catch (Exception ex)
            {
                // Errors go back to the upload control as text instead of being thrown.
                e.ErrorText = ex.Message;
                e.IsValid = false;
            }            
        }
        #endregion

        #endregion
    }
}
