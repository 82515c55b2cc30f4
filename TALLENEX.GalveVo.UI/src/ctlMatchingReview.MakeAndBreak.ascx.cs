/*
 * Supports the make-and-break part of the matching review control. It fills the pickers for
 * bucket-row entities, source entities, actions and scopes, and builds grids that page sideways
 * through their data columns. It applies the chosen make or break action and handles callbacks
 * from the summary grid. The methods share state through fields and Session. LoadBucketRowEntities
 * and LoadSourceOptionEntities set _bucketRowEntity and _sourceChoiceRowEntity, which
 * LoadMakeBreakGrid reads by Id. Loading the bucket-row grid fills _sourceRowValues, which
 * ApplyMakeAndBreakAction later sends on. Most methods log any exception and rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Service.Matching;
using TALLENEX.GalveVo.Service.Tagging;

using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.Matching;
using TALLENEX.GalveVo.Utilities.Lookups;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.Metadata.Service;

using DevExpress.Web.ASPxDataView;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxTreeList;
using DevExpress.Web.ASPxPopupControl;
using DevExpress.XtraPivotGrid;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlMatchingReview : BaseControl
    {
        /// <summary>
        /// Loads the bucket row entities.
        /// </summary>
        public void LoadBucketRowEntities(LightBucketRow lightBucketRow)
        {
            try
            {
                // The method returns early without binding anything when the row, its entity or
                // the entity's schema is missing, so the combo keeps whatever it held before.
                if (lightBucketRow == null || lightBucketRow.EntityObject == null || lightBucketRow.EntityObject.Schema == null)
                {
                    LoggingManager.Debug("lightBucketRow is null or one of its properties is null");
                    return;
                }

                // The entity, schema, bucket and active-cycle ids together choose the source
                // entities of interest offered for this bucket row.
                List<EntityView> lstEntityView = MatchingManager.GetSourceEntitiesOfInterestForBucketRow(lightBucketRow.EntityObject.Id, lightBucketRow.EntityObject.Schema.Id, lightBucketRow.BucketId, lightBucketRow.AcId);

                this.cbxBucketRowEntities.DataSource = lstEntityView;
                // The values are typed as Int64 so that FindByValue below can match them against
                // the long Id kept in _bucketRowEntity.
                this.cbxBucketRowEntities.ValueType = typeof(Int64);
                this.cbxBucketRowEntities.ValueField = "EntityId";

                // Columns are cleared before they are added, so repeated loads do not stack
                // duplicate columns. The schema and entity ids stay hidden, and only their labels
                // are shown.
                this.cbxBucketRowEntities.Columns.Clear();
                this.cbxBucketRowEntities.Columns.Add(new ListBoxColumn() { Caption = "SchemaId", FieldName = "SchemaId", Visible = false });
                this.cbxBucketRowEntities.Columns.Add(new ListBoxColumn() { Caption = "Schema", FieldName = "SchemaLabel" });
                this.cbxBucketRowEntities.Columns.Add(new ListBoxColumn() { Caption = "EntityId", FieldName = "EntityId", Visible = false });
                this.cbxBucketRowEntities.Columns.Add(new ListBoxColumn() { Caption = "Entity", FieldName = "EntityLabel" });
                this.cbxBucketRowEntities.DataBind();

                if (this.cbxBucketRowEntities.Items != null && this.cbxBucketRowEntities.Items.Count > 0)
                {
                    if (_bucketRowEntity != null)
                    {
                        // This restores the selection of an earlier request. If no item carries
                        // that Id, SelectedItem becomes null and the cached entity is left
                        // unchanged.
                        this.cbxBucketRowEntities.SelectedItem = this.cbxBucketRowEntities.Items.FindByValue(_bucketRowEntity.Id);
                    }
                    else
                    {
                        // On the first load, the first row is selected. A LightEntity is built
                        // from the first EntityView, which is the same record that item 0 was
                        // bound from.
                        this.cbxBucketRowEntities.SelectedItem = this.cbxBucketRowEntities.Items[0];
                        _bucketRowEntity = lstEntityView.Select(s => new LightEntity { Id = s.EntityId, Label = s.EntityLabel, Schema = new LightSchema { Id = s.SchemaId, Label = s.SchemaLabel } }).FirstOrDefault();
                        if (_bucketRowEntity != null)
                        {
                            // Storing the entity in Session under this key keeps it for later
                            // requests, where LoadMakeBreakGrid uses its Id to fetch match
                            // details.
                            this.Session[MakeAndBreakBucketEntityOfInterestKey] = _bucketRowEntity;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(exc);
                throw;
            }
        }

        /// <summary>
        /// Loads the actions for bucket.
        /// </summary>
        public void LoadActionsForBucket()
        {
            try
            {
                // The actions depend on the rule of the active matching rule and on the bucket of
                // the current detail row, so both fields must be set before this call.
                var lstMatchActions = MatchingManager.GetActionsForBucket(_activeMatchingRule.RuleId, _detailBucketRow.BucketId);
                this.cbxMakeBreakAction.DataSource = lstMatchActions;
                // MatchActionId is typed as int, which matches the (int) cast that
                // ApplyMakeAndBreakAction applies to the selected value.
                this.cbxMakeBreakAction.ValueType = typeof(int);
                this.cbxMakeBreakAction.ValueField = "MatchActionId";
                this.cbxMakeBreakAction.TextField = "MatchActionName";
                this.cbxMakeBreakAction.DataBind();
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(exc);
                throw;
            }
        }

        /// <summary>
        /// Loads the scopes for rule version.
        /// </summary>
        public void LoadScopesForMatchingRule(ASPxComboBox cbx, string entityName)
        {
            try
            {
                // The helper is created lazily and then reused for later calls on this control
                // instance.
                if (_matchHelper == null)
                {
                    _matchHelper = new MatchingHelper();
                }
                // The entity name is given the "ldm." prefix before scopes are looked up. Each
                // scope binds its TagId as a long value and its Label as text.
                cbx.DataSource = _matchHelper.GetScopes("ldm." + entityName);
                cbx.ValueField = "TagId";
                cbx.ValueType = typeof(long);
                cbx.TextField = "Label";
                cbx.DataBind();
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(exc);
                throw;
            }
        }

        /// <summary>
        /// Loads the source option entities.
        /// </summary>
        /// <param name="detailBucketRow">The detail bucket row.</param>
        public void LoadSourceOptionEntities(LightBucketRow detailBucketRow)
        {
            try
            {
                // The true flag and the rule version id select which source entities can be chosen
                // for the detail row's entity.
                List<EntityView> lstEntityInterest = MatchingManager.GetSourceEntitiesOfInterest(detailBucketRow.EntityObject.Id,
                                                                _activeMatchingRule.RuleVersionId, true);
                this.lbxEntitiesOfChoice.DataSource = lstEntityInterest;
                this.lbxEntitiesOfChoice.ValueType = typeof(Int32);
                this.lbxEntitiesOfChoice.ValueField = "EntityId";
                this.lbxEntitiesOfChoice.TextField = "EntityLabel";
                // Only EntityLabel is visible, at full width. The schema and entity columns stay
                // bound but hidden.
                this.lbxEntitiesOfChoice.Columns.Clear();
                this.lbxEntitiesOfChoice.Columns.Add(new ListBoxColumn() { FieldName = "SchemaId", Visible = false });
                this.lbxEntitiesOfChoice.Columns.Add(new ListBoxColumn() { FieldName = "EntityId", Visible = false });
                this.lbxEntitiesOfChoice.Columns.Add(new ListBoxColumn() { FieldName = "SchemaLabel", Visible = false });
                this.lbxEntitiesOfChoice.Columns.Add(new ListBoxColumn() { Caption = "Source Entity", FieldName = "EntityLabel", ToolTip = "Source Entity", Width = Unit.Percentage(100) });
                this.lbxEntitiesOfChoice.DataBind();

                if (this.lbxEntitiesOfChoice.Items != null && this.lbxEntitiesOfChoice.Items.Count > 0)
                {
                    // When no source entity has been chosen yet, the first item is selected. Only
                    // its Id is kept, in the field and in Session, so that a later grid load can
                    // use it.
                    if (_sourceChoiceRowEntity == null)
                    {
                        this.lbxEntitiesOfChoice.SelectedIndex = 0;
                        _sourceChoiceRowEntity = new LightEntity { Id = Convert.ToInt64(this.lbxEntitiesOfChoice.SelectedItem.Value) };
                        this.Session[MakeAndBreakEntityOfInterestKey] = _sourceChoiceRowEntity;
                    }
                    else
                    {
                        // This restores an earlier choice by its stored Id. If no item matches,
                        // the selection is cleared.
                        this.lbxEntitiesOfChoice.SelectedItem = this.lbxEntitiesOfChoice.Items.FindByValue(_sourceChoiceRowEntity.Id);
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(exc);
                throw;
            }
        }

        /// <summary>
        /// Enables or disables the four column-navigation buttons in the grid's title template and
        /// passes the number of remaining columns to the client.
        /// </summary>
        private void SetGridColumnNavigationButtons(ASPxGridView grid, bool isPrevious, bool isNext, int availableColumns)
        {
            try
            {
                if (grid == null)
                {
                    return;
                }

                // The buttons are looked up by ID in the title template. A missing or differently
                // typed control gives null.
                ASPxButton btnFirst = grid.FindTitleTemplateControl("btnMoveFirst") as ASPxButton;
                ASPxButton btnPrevious = grid.FindTitleTemplateControl("btnMovePrevious") as ASPxButton;
                ASPxButton btnNext = grid.FindTitleTemplateControl("btnMoveNext") as ASPxButton;
                ASPxButton btnMoveLast = grid.FindTitleTemplateControl("btnMoveLast") as ASPxButton;

                // The buttons change only when all four are found. Otherwise nothing is enabled or
                // disabled and a debug message is logged.
                if (btnFirst != null &&
                                btnPrevious != null &&
                                btnNext != null &&
                                btnMoveLast != null)
                {
                    // First and previous both follow isPrevious. Next and last both follow isNext.
                    btnFirst.Enabled = isPrevious;
                    btnPrevious.Enabled = isPrevious;
                    btnNext.Enabled = isNext;
                    btnMoveLast.Enabled = isNext;

                    if (isNext)
                    {
                        // JSProperties entries are sent to the client-side grid object. The key is
                        // checked first because Add throws if the key is already in the
                        // dictionary.
                        if (btnNext.JSProperties.ContainsKey("cpAvailableScrollableColumns"))
                        {
                            btnNext.JSProperties["cpAvailableScrollableColumns"] = availableColumns;
                        }
                        else
                        {
                            btnNext.JSProperties.Add("cpAvailableScrollableColumns", availableColumns);
                        }
                    }
                }
                else
                {
                    LoggingManager.Debug("Grid navigation buttons not found.");
                }
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Loads the matching details grid.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="isBucketRowGrid">if set to <c>true</c> [is bucket row grid].</param>
        public void LoadMakeBreakGrid(ASPxGridView grid, bool isBucketRowGrid, bool showSelectColumn, bool isMultiSelect)
        {
            try
            {
                // The horizontal scroll position is kept per grid by appending grid.ID to the key.
                // The first load for a grid starts at 0.
                if (Session[VariableColumnPositionKey + grid.ID] == null)
                {
                    Session[VariableColumnPositionKey + grid.ID] = 0;
                    _variableColumnPosition = 0;
                }
                else
                {
                    _variableColumnPosition = (int)Session[VariableColumnPositionKey + grid.ID];
                }

                if (Session[FixedColumnCountKey + grid.ID] != null)
                {
                    _fixedColumnCount = (int)Session[FixedColumnCountKey + grid.ID];
                }

                // The bucket-row grid also returns _sourceRowValues for a later make-and-break
                // call. Both branches overwrite _fixedColumnCount through the out parameter.
                DataTable dt = isBucketRowGrid
                                        ? MatchingManager.GetMatchDetails(_activeMatchingRule.EntityId, _detailBucketRow.BucketId, _activeMatchingRule.RuleId, _detailBucketRow.MatchId, _bucketRowEntity.Id, out _fixedColumnCount, out _sourceRowValues)
                                        : MatchingManager.GetChoiceRowsForSourceEntity(_activeMatchingRule.EntityId, _activeMatchingRule.RuleId, _isIgnoreScope, _sourceChoiceRowEntity.Id, out _fixedColumnCount);

                grid.Columns.Clear();
                var totalColumns = dt.Columns.Count;
                // makeBreakBucketRowGrid uses 3 as the static-column offset and every other grid
                // uses 4. The offset enlarges the window of variable columns: width =
                // VisibleColumns - (fixed - offset).
                var visibleSkip = grid.ID == "makeBreakBucketRowGrid" ? 3 : 4; //Ignore 3 or 4 static columns

                var dataTableColumns = dt.Columns.Cast<DataColumn>().ToList();
                // The first _fixedColumnCount columns are always kept and pinned. The variable
                // columns after them are shown one window at a time.
                var fixedColumns = dataTableColumns.Take(_fixedColumnCount).ToList();

                // recalculate variable position index
                if (_variableColumnPosition == Int32.MaxValue)
                {
                    // A position of Int32.MaxValue is replaced by the start of the last full
                    // window. Example: 20 columns in total, VisibleColumns 10, 5 fixed and offset
                    // 3 give a width of 8. The position becomes 20 - 8 - 5 = 7, which shows
                    // columns 12 to 19.
                    _variableColumnPosition = (totalColumns - (VisibleColumns - (_fixedColumnCount - visibleSkip)) - (_fixedColumnCount));
                    Session[VariableColumnPositionKey + grid.ID] = _variableColumnPosition;
                }

                // The window skips the fixed columns and the current scroll position, then takes
                // as many columns as the window width allows. With the numbers above, this means
                // skipping 12 and taking 8.
                var visibleColumns = dataTableColumns.Skip(_fixedColumnCount + _variableColumnPosition).Take(VisibleColumns - (_fixedColumnCount - visibleSkip)).ToList();

                // Remove Hidden columns from data table
                List<string> hiddenColumns = dataTableColumns.Except(fixedColumns.Concat(visibleColumns)).Select(s => s.ColumnName).ToList();
                // All is used only to visit every name. The lambda always returns true, so no
                // column is skipped. Removing these columns leaves the table's ordinals equal to
                // the grid's column order.
                hiddenColumns.All(a =>
                                        {
                                            dt.Columns.Remove(a);
                                            return true;
                                        });

                // Add grid columns based on reordened columns
                dt.Columns.Cast<DataColumn>().All(a =>
                        {
                            // Every column except the first becomes a text column with
                            // VisibleIndex equal to its ordinal.
                            if (a.Ordinal != 0)
                            {
                                grid.Columns.Add(new GridViewDataTextColumn { FieldName = a.ColumnName, Caption = a.Caption, VisibleIndex = a.Ordinal, ToolTip = a.Caption });
                            }
                            else
                            {
                                // The selection checkbox column is added before column 0, so when
                                // it is shown, each data column sits one position later in
                                // grid.Columns.
                                if (showSelectColumn)
                                {
                                    grid.Columns.Add(new GridViewCommandColumn() { ShowSelectCheckbox = true, Width = Unit.Pixel(25) });
                                }
                                grid.Columns.Add(new GridViewDataTextColumn { FieldName = a.ColumnName, Caption = a.Caption, VisibleIndex = a.Ordinal + 1, ToolTip = a.Caption, ReadOnly = true });
                            }
                            return true;
                        });

                grid.DataSource = dt;
                grid.KeyFieldName = "match_id";
                grid.DataBind();

                // Column 0 is pinned to the left with a highlight colour. When the select column
                // is shown, that column is the checkbox column.
                if (_fixedColumnCount > 0)
                {
                    grid.Columns[0].FixedStyle = GridViewColumnFixedStyle.Left;
                    grid.Columns[0].CellStyle.BackColor = System.Drawing.Color.FromArgb(255, 255, 214);
                    // The fixed DataColumns come from the table before hidden columns were
                    // removed. Because removal only affects variable columns, their ordinals still
                    // hold. The +1 offset accounts for the checkbox column.
                    fixedColumns.All(a =>
                    {
                        // These bookkeeping columns stay in the data source, so that match_id can
                        // serve as the key field, but they are not displayed.
                        if (a.ColumnName == "match_id" ||
                            a.ColumnName == "actioned" ||
                            a.ColumnName == "source_entity_id" ||
                            a.ColumnName == "bucket_id" ||
                            a.ColumnName == "ac_id")
                        {
                            grid.Columns[a.ColumnName].Visible = false;
                        }
                        grid.Columns[showSelectColumn ? a.Ordinal + 1 : a.Ordinal].FixedStyle = GridViewColumnFixedStyle.Left;
                        grid.Columns[showSelectColumn ? a.Ordinal + 1 : a.Ordinal].CellStyle.BackColor = System.Drawing.Color.FromArgb(255, 255, 214);
                        return true;
                    });
                }

                // Check if there are more columns to move left and right
                bool isPrevious = _variableColumnPosition > 0;
                // This is the index just past the current window. With the numbers above, it is 5
                // + 7 + 8 = 20, which equals the total, so isNext is false and only the previous
                // buttons are enabled.
                int nextColumnPosition = _fixedColumnCount + _variableColumnPosition + (VisibleColumns - (_fixedColumnCount - visibleSkip));
                bool isNext = nextColumnPosition < totalColumns;
                // The count of columns still to the right goes to the next button. It is 0 when
                // there are none.
                SetGridColumnNavigationButtons(grid, isPrevious, isNext, isNext ? (totalColumns - nextColumnPosition) : 0);

                // When selection is offered, the grid tells its client-side code through
                // cpSingleSelect, which is set to true.
                if (showSelectColumn)
                {
                    if (grid.JSProperties.ContainsKey("cpSingleSelect"))
                    {
                        grid.JSProperties["cpSingleSelect"] = true;
                    }
                    else
                    {
                        grid.JSProperties.Add("cpSingleSelect", true);
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Runs the action selected in cbxMakeBreakAction. Value 1 works on the selected row of
        /// gvwSrcEntityOptionRows, and values 2 to 4 work on the detail bucket row alone.
        /// </summary>
        private void ApplyMakeAndBreakAction()
        {
            try
            {
                if (this.cbxMakeBreakAction.SelectedItem != null && this.cbxMakeBreakAction.SelectedItem.Value != null)
                {
                    // For several field names, each selected row comes back as an object[] whose
                    // items follow the order of this array.
                    List<object> lst = this.gvwSrcEntityOptionRows.GetSelectedFieldValues(new[] { "ac_id", "match_id", "bucket_id", "Rule Id" });

                    // Any value other than 1 to 4 falls to default and does nothing, without
                    // showing a message.
                    switch ((int)this.cbxMakeBreakAction.SelectedItem.Value)
                    {
                        case 1:
                            // Value 1 needs at least one selected row. Without one, it throws, and
                            // the catch below shows the failure popup.
                            if (lst != null && lst.Count > 0)
                            {
                                // For value 1 the action type is always Manual, whatever text the
                                // combo item shows.
                                var actionTypeId = (int)MatchActionType.Manual;
                                var processedBy = SessionCommon.UserName;
                                var ruleId = _activeMatchingRule.RuleId;
                                var matchRuleId = _detailBucketRow.MatchRuleId; 
                                var entityId = _activeMatchingRule.EntityId;
                                var entityActiveCycleId = _detailBucketRow.AcId;
                                var bucketId = _detailBucketRow.BucketId;
                                // The indexes are positions in the field array requested above,
                                // taken from the first selected row only. Reordering that array
                                // changes what each variable receives.
                                var matchId = (long)(((object[])lst.FirstOrDefault())[0]);
                                var selectedRowBucketId = (long)(((object[])lst.FirstOrDefault())[2]);
                                var sourceRowValues = _sourceRowValues;
                                // An empty date box passes a null expiry. An empty description is
                                // also passed as null instead of an empty string.
                                var expiryDate = string.IsNullOrEmpty(this.dteExpiryDate.Text) ? (DateTime?)null : this.dteExpiryDate.Date;
                                var description = !string.IsNullOrEmpty(this.txtDescription.Text) ? this.txtDescription.Text : null;

                                MatchingManager.ApplyMakeAndBreak((MatchActionType)actionTypeId, processedBy, ruleId, matchRuleId, entityId, entityActiveCycleId, bucketId, matchId, selectedRowBucketId, sourceRowValues, expiryDate, description);
                                this.lblMakeBreakResult.Text = this.cbxMakeBreakAction.SelectedItem.Text + " action completed successfully.";
                                this.popMakeAndBreakResult.ShowOnPageLoad = true;
                                // Clearing the cached summary data makes the next summary load
                                // fetch fresh figures that reflect the action.
                                this.Session[SummaryDataKey] = null;
                            }
                            else
                            {
                                LoggingManager.Debug("SelectedItem is null.");
                                throw new Microsoft.SqlServer.Management.Common.InvalidArgumentException("No row is selected.");
                            }
                            break;
                        case 2:
                        case 3:
                        case 4:
                            // The action type is parsed from the item's display text, so that text
                            // must spell a MatchActionType member exactly. Otherwise Enum.Parse
                            // throws and the failure message is shown.
                            var actionType = (MatchActionType)Enum.Parse(typeof(MatchActionType), this.cbxMakeBreakAction.SelectedItem.Text);
                            var processedBy2 = SessionCommon.UserName;
                            var ruleId2 = _activeMatchingRule.RuleId;
                            var matchRuleId2 = _detailBucketRow.MatchRuleId;
                            var entityId2 = _activeMatchingRule.EntityId;
                            var entityActiveCycleId2 = _detailBucketRow.AcId;
                            var bucketId2 = _detailBucketRow.BucketId;
                            // These actions have no selected option row, so -1 is passed for both
                            // the match id and the selected row's bucket id.
                            var matchId2 = (long)-1;
                            var selectedRowBucketId2 = (long)-1;
                            var sourceRowValues2 = _sourceRowValues;
                            var expiryDate2 = string.IsNullOrEmpty(this.dteExpiryDate.Text) ? (DateTime?)null : this.dteExpiryDate.Date;
                            var description2 = !string.IsNullOrEmpty(this.txtDescription.Text) ? this.txtDescription.Text : null;

                            MatchingManager.ApplyMakeAndBreak(actionType, processedBy2, ruleId2, matchRuleId2, entityId2, entityActiveCycleId2, bucketId2, matchId2, selectedRowBucketId2, sourceRowValues2, expiryDate2, description2);
                            this.lblMakeBreakResult.Text = this.cbxMakeBreakAction.SelectedItem.Text + " action completed successfully.";
                            this.popMakeAndBreakResult.ShowOnPageLoad = true;
                            this.Session[SummaryDataKey] = null;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    LoggingManager.Debug("SelectedItem is null.");
                    // A missing action selection is turned into an exception, so it ends in the
                    // same failure popup and log entry as other errors.
                    throw new NullReferenceException("SelectedItem is null");
                }
            }
            catch (Exception exc)
            {
                // The failure text and popup are set before the rethrow, so the message is ready
                // whenever the page renders.
                this.lblMakeBreakResult.Text = "Make & Break action failed. \r\n Please contact your administrator.";
                this.popMakeAndBreakResult.ShowOnPageLoad = true;
                LoggingManager.LogGalveVoSystemError(exc);
                throw;
            }
        }
        #region " Upper section "
        /// <summary>
        /// Handles the CustomCallback event of the summaryGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs"/> instance containing the event data.</param>
        protected void SummaryGridCustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            try
            {
                ASPxGridView grid = sender as ASPxGridView;
                // The callback is ignored when the sender is not a grid or when no parameters were
                // sent.
                if (grid == null || string.IsNullOrEmpty(e.Parameters))
                {
                    return;
                }

                // The callback string is split into key/value pairs. Only the first key is acted
                // on.
                Dictionary<string, string> dict = CallbackHelper.GetParameters(e.Parameters);

                if (dict != null && dict.Count > 0)
                {
                    switch (dict.Keys.FirstOrDefault())
                    {
                        // Dropping the cached summary forces LoadSummaryGrid to rebuild the data
                        // for the active rule.
                        case "refresh":
                            this.Session[SummaryDataKey] = null;
                            this.LoadSummaryGrid(grid, _activeMatchingRule.RuleId);
                            break;
                        case "issues":
                            var issue = -1;

                            // If the value is missing or is not an integer, the handler breaks
                            // without reloading the grid.
                            if (dict["issues"] == null || !int.TryParse(dict["issues"].ToString(), out issue))
                            {
                                break;
                            }

                            // A number that matches neither IssuesFilter value leaves the current
                            // setting unchanged, but the grid is still reloaded below.
                            switch (issue)
                            {
                                case (int)IssuesFilter.OnlyMatchingIssues: //show only
                                    this.Session[IsOnlyIssuesKey] = true;
                                    _showIssuesOnly = true;
                                    break;
                                case (int)IssuesFilter.AllIssues:
                                    this.Session[IsOnlyIssuesKey] = false;
                                    _showIssuesOnly = false;
                                    break;
                                default:
                                    break;
                            }

                            this.Session[SummaryDataKey] = null;
                            this.LoadSummaryGrid(grid, _activeMatchingRule.RuleId);
                            break;
                        case "quality":
                            // The flag is flipped both in Session and in the field, so this
                            // request and later ones see the same expanded state.
                            this.Session[IsQualityExpandedKey] = !_isExpandedQuality;
                            _isExpandedQuality = !_isExpandedQuality;

                            // The link is looked up in the status bar of the summaryGrid field,
                            // not in the sender. The text toggles only if the link exists.
                            var lnkQuality = summaryGrid.FindStatusBarTemplateControl("lnkViewQualityDetails") as ASPxHyperLink;
                            if (lnkQuality == null)
                            {
                                break;
                            }

                            // The text flips between two fixed captions, so any other caption
                            // becomes "View Quality Details".
                            lnkQuality.Text = (lnkQuality.Text == "View Quality Details") ? "Hide Quality Details" : "View Quality Details";

                            this.Session[SummaryDataKey] = null;
                            // After the reload, the link is found again in the status bar and
                            // given the caption computed before the reload.
                            this.LoadSummaryGrid(grid, _activeMatchingRule.RuleId);
                            ((ASPxHyperLink)summaryGrid.FindStatusBarTemplateControl("lnkViewQualityDetails")).Text = lnkQuality.Text;

                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(exc);
                throw;
            }
        }

        /// <summary>
        /// Handles the PageIndexChanged event of the gvwSummary control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void SummaryGridPageIndexChanged(object sender, EventArgs e)
        {
            // Changing the page clears every selected row, so no selection carries over from rows
            // that are no longer shown.
            ASPxGridView grid = sender as ASPxGridView;
            grid.Selection.UnselectAll();
        }
        #endregion
    }
}
