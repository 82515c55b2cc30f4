/*
 * Shows a DataTable in a DevExpress grid as a block of fixed columns on the left followed by a
 * sliding window of scrollable columns. The window's start is kept in session state under a key
 * made from a constant and the control's ID: Page_Load restores it, and the navigateColumn
 * callback moves it, saves it and calls LoadMultiColumnGrid to rebuild the grid.
 * LoadMultiColumnGrid deletes every column outside the fixed block and the window from the
 * DataTable itself, builds grid columns from what remains, binds the grid and styles the fixed
 * columns. It then sets the title buttons so they reflect whether columns lie before or after the
 * window. Page_Init copies the scrollbar settings to the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Web.SessionState;
using System.Web.UI.WebControls;

using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxMenu;
using System.Web.Security;
using System.Drawing;

namespace TALLENEX.GalveVo.UI
{
    public partial class MultiColumnGrid : BaseControl
    {
        /// <summary>
        /// The control's ID is appended to this prefix, so each instance on a page keeps its own
        /// window position.
        /// </summary>
        public const string VariableColumnPositionKey = "ctlMatchingReview.VariableColumnPositionKey.";

        #region Fields

        private int?        _userId = null;
        private int         _visibleColumns;
        private int         _columnShiftCount;
        private int         _allColumnCount;
        private int         _fixedColumnCount;
        /// <summary>
        /// Number of scrollable columns skipped past the fixed block; int.MaxValue means "show the
        /// last window" and is turned into a real offset in LoadMultiColumnGrid.
        /// </summary>
        private int         _scrollableColumnPosition;
        private int         _scrollableColumnCount;
        private bool        _isSingleSelection;
        private bool        _showSelectColumn;
        private int         _verticalScrollableHeight;
        private bool        _showHorizontalScrollbar;
        private bool        _showVerticalScrollbar;

        private DataTable   _dataSource;
        #endregion

        #region Properties

        public int? UserId
        {
            get
            {
                return this._userId;
            }
            protected set
            {
                if (this._userId == value)
                {
                    return;
                }

                this._userId = value;
            }
        }

        /// <summary>
        /// The setter keeps a reference to the caller's table, and LoadMultiColumnGrid removes
        /// columns from that same table.
        /// </summary>
        public DataTable DataSource
        {
            get
            {
                return this._dataSource;
            }
            set
            {
                if (this._dataSource == value)
                {
                    return;
                }

                this._dataSource = value;
            }
        }

        public int VisibleColumns
        {
            get
            {
                return _visibleColumns;
            }
            set
            {
                _visibleColumns = value;
            }
        }

        public int ColumnShiftCount
        {
            get
            {
                return _columnShiftCount;
            }
            set
            {
                _columnShiftCount = value;
            }
        }

        public int AllColumnCount
        {
            get
            {
                return _allColumnCount;
            }
            set
            {
                _allColumnCount = value;
            }
        }

        public bool IsSingleSelection
        {
            get
            {
                return _isSingleSelection;
            }
            set
            {
                _isSingleSelection = value;
            }
        }

        public bool ShowSelectColumn
        {
            get
            {
                return _showSelectColumn;
            }
            set
            {
                _showSelectColumn = value;
            }
        }

        public int FixedColumnCount
        {
            get
            {
                return _fixedColumnCount;
            }
            set
            {
                _fixedColumnCount = value;
            }
        }

        public int ScrollableColumnPosition
        {
            get
            {
                return _scrollableColumnPosition;
            }
            set
            {
                _scrollableColumnPosition = value;
            }
        }

        public int ScrollableColumnCount
        {
            get
            {
                return _scrollableColumnCount;
            }
            set
            {
                _scrollableColumnCount = value;
            }
        }

        public int VerticalScrollableHeight
        {
            get
            {
                return _verticalScrollableHeight;
            }
            set
            {
                _verticalScrollableHeight = value;
            }
        }

        public bool ShowHorizontalScrollbar
        {
            get
            {
                return _showHorizontalScrollbar;
            }
            set
            {
                _showHorizontalScrollbar = value;
            }
        }

        public bool ShowVerticalScrollbar
        {
            get
            {
                return _showVerticalScrollbar;
            }
            set
            {
                _showVerticalScrollbar = value;
            }
        }
        #endregion


        /// <summary>
        /// The scrollbar values are copied from the fields only here, so values set after Init are
        /// not passed to gvwMultiColumn by this method.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            GlobalizationUtil.setThreadCulture(HttpContext.Current.Request);
            this.gvwMultiColumn.Settings.VerticalScrollableHeight = this._verticalScrollableHeight;
            this.gvwMultiColumn.Settings.ShowHorizontalScrollBar = this._showHorizontalScrollbar;
            this.gvwMultiColumn.Settings.ShowVerticalScrollBar = this._showVerticalScrollbar;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // A saved position replaces any value assigned before Load.
            if (Session[VariableColumnPositionKey + this.ID] != null)
                _scrollableColumnPosition = (int)Session[VariableColumnPositionKey + this.ID];
        }

        /// <summary>
        /// Enables First and Previous together and Next and Last together. It does this only when
        /// all four title-template buttons are found; otherwise it only logs.
        /// </summary>
        private void SetGridColumnNavigationButtons(ASPxGridView grid, bool isPrevious, bool isNext, int availableColumns)
        {
            try
            {
                if (grid == null)
                    return;

                ASPxButton btnMoveFirst     = grid.FindTitleTemplateControl("btnMoveFirst") as ASPxButton;
                ASPxButton btnMovePrevious  = grid.FindTitleTemplateControl("btnMovePrevious") as ASPxButton;
                ASPxButton btnMoveNext      = grid.FindTitleTemplateControl("btnMoveNext") as ASPxButton;
                ASPxButton btnMoveLast      = grid.FindTitleTemplateControl("btnMoveLast") as ASPxButton;

                if (btnMoveFirst != null && btnMovePrevious != null && btnMoveNext != null && btnMoveLast != null)
                {
                    btnMoveFirst.Enabled = isPrevious;
                    btnMovePrevious.Enabled = isPrevious;
                    btnMoveNext.Enabled = isNext;
                    btnMoveLast.Enabled = isNext;
                    // The remaining column count is sent to the client only while Next is enabled,
                    // so when Next is disabled the button keeps the value it last had.
                    if (isNext)
                    {
                        if (btnMoveNext.JSProperties.ContainsKey("cpAvailableScrollableColumns"))
                            btnMoveNext.JSProperties["cpAvailableScrollableColumns"] = availableColumns;
                        else
                            btnMoveNext.JSProperties.Add("cpAvailableScrollableColumns", availableColumns);
                    }
                }
                else
                {
                    LoggingManager.Debug("Grid navigation buttons not found.");
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// The isMultiSelect argument is not read; the selection flag comes from the
        /// _showSelectColumn field.
        /// </summary>
        protected void LoadMultiColumnGrid(ASPxGridView grid, bool showSelectColumn, bool isMultiSelect)
        {
            try
            {
                DataTable dt = _dataSource;

                // A null table is only logged; the dt.Columns access below then throws, and the
                // exception is logged and rethrown by the catch.
                if (dt == null)
                {
                    LoggingManager.Debug("DataSource is null.");
                }

                grid.Columns.Clear();

                int allColumnCount = dt.Columns.Count;
                // Fixed columns beyond the hidden ones use up part of the visible budget. For
                // example, with 10 visible, 5 fixed and 2 hidden, 10 - (5 - 2) = 7 scrollable
                // columns are shown.
                int hiddenFixedColumnCount = grid.ID == "makeBreakBucketRowGrid" ? 3 : 2;
                int scrollableVisibleCount = _visibleColumns - (_fixedColumnCount - hiddenFixedColumnCount);

                var allColumns = dt.Columns.Cast<DataColumn>().ToList();
                var fixedColumns = allColumns.Take(_fixedColumnCount).ToList();

                if (_scrollableColumnPosition == int.MaxValue)
                {
                    // Places the window at the end. For example, 30 columns, 7 in the window and 5
                    // fixed gives 18, so the window covers columns 23 to 29. The result is saved
                    // so that later moves start from a real offset. It goes negative when the
                    // table has fewer columns than the fixed block plus the window.
                    _scrollableColumnPosition = allColumnCount - scrollableVisibleCount - _fixedColumnCount;
                    Session[VariableColumnPositionKey + this.ID] = _scrollableColumnPosition;
                }

                // For example, 5 fixed columns and position 3 skip 8 columns, and then 7 are
                // taken.
                var scrollableColumns = allColumns.Skip(_fixedColumnCount + _scrollableColumnPosition).Take(scrollableVisibleCount).ToList();
                // Names are collected into a list before any removal, so the table is not changed
                // while the query over its columns is still being evaluated.
                var removedColumns = allColumns.Except(fixedColumns.Concat(scrollableColumns)).Select(s => s.ColumnName).ToList();

                // All with a lambda that always returns true is used only to visit every item.
                removedColumns.All(a =>
                    {
                        dt.Columns.Remove(a);
                        return true;
                    });

                // After the removals the remaining columns have ordinals 0 to n-1 again. Only the
                // column at ordinal 0 is read-only, and only it can be preceded by the checkbox
                // column.
                var allDynamicColumns = dt.Columns.Cast<DataColumn>();
                allDynamicColumns.All(a =>
                    {
                        if (a.Ordinal != 0)
                        {
                            grid.Columns.Add(
                                new GridViewDataTextColumn()
                                {
                                    FieldName = a.ColumnName,
                                    Caption = a.Caption,
                                    VisibleIndex = a.Ordinal,
                                    ToolTip = a.Caption
                                });
                        }
                        else
                        {
                            if (showSelectColumn)
                            {
                                grid.Columns.Add(
                                    new GridViewCommandColumn()
                                    {
                                        ShowSelectCheckbox = true,
                                        Width = Unit.Pixel(25)
                                    });
                            }

                            grid.Columns.Add(
                                new GridViewDataTextColumn()
                                {
                                    FieldName = a.ColumnName,
                                    Caption = a.Caption,
                                    VisibleIndex = a.Ordinal + 1,
                                    ToolTip = a.Caption,
                                    ReadOnly = true
                                });
                        }

                        return true;
                    });

                grid.DataSource = dt;
                // Rows are keyed by match_id, which is the e.KeyValue used in
                // MultiColumnGridHtmlRowCreated; the column stays in the grid even when it is
                // hidden below.
                grid.KeyFieldName = "match_id";
                grid.DataBind();

                if (_fixedColumnCount > 0)
                {
                    // Column 0 is the checkbox column when one was added, and otherwise the first
                    // data column.
                    grid.Columns[0].FixedStyle = GridViewColumnFixedStyle.Left;
                    grid.Columns[0].CellStyle.BackColor = Color.FromArgb(255, 255, 214);

                    fixedColumns.All(a =>
                        {
                            // These three fields remain bound and fixed but are not displayed.
                            if (a.ColumnName == "match_id" || a.ColumnName == "actioned" || a.ColumnName == "source_entity_id")
                                grid.Columns[a.ColumnName].Visible = false;

                            // Fixed columns are the leading columns and are never removed, so
                            // their ordinals are still 0 to fixed-1. The index is shifted by one
                            // when the checkbox column comes first.
                            grid.Columns[showSelectColumn ? a.Ordinal + 1 : a.Ordinal].FixedStyle = GridViewColumnFixedStyle.Left;
                            grid.Columns[showSelectColumn ? a.Ordinal + 1 : a.Ordinal].CellStyle.BackColor = Color.FromArgb(255, 255, 214);
                            
                            return true;
                        });
                }

                // For example, 30 columns, 5 fixed, position 3 and a window of 7 give 15 shown and
                // 15 still to the right, so both Previous and Next are enabled. After "last",
                // position 18 gives 0 available.
                var shownColumnCount = _fixedColumnCount + _scrollableColumnPosition + scrollableVisibleCount;
                var available = shownColumnCount < allColumnCount ? allColumnCount - shownColumnCount : 0;

                SetGridColumnNavigationButtons(
                    grid,
                    _scrollableColumnPosition > 0, 
                    available > 0,
                    available);

                if (_showSelectColumn)
                {
                    // The ContainsKey check updates an existing entry instead of adding a second
                    // one, which Add would reject.
                    if (grid.JSProperties.ContainsKey("cpSingleSelect"))
                        grid.JSProperties["cpSingleSelect"] = true;
                    else
                        grid.JSProperties.Add("cpSingleSelect", true);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
        }

        #region ASPxGridView Event Handlers

        /// <summary>
        /// Only the first key of the parsed parameters selects the action. Exceptions are logged
        /// and not rethrown here, unlike in the other methods.
        /// </summary>
        protected void MultiColumnGridCustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            try
            {
                ASPxGridView grid = sender as ASPxGridView;

                if (grid == null || string.IsNullOrEmpty(e.Parameters))
                    return;

                Dictionary<string, string> param = CallbackHelper.GetParameters(e.Parameters);
                if (param != null && param.Count > 0)
                {
                    switch (param.Keys.FirstOrDefault())
                    {
                        case "navigateColumn":
                            switch (param["navigateColumn"])
                            {
                                case "first":
                                    _scrollableColumnPosition = 0;
                                    break;
                                case "previous":
                                    // Moves back by the shift count, stopping at zero; for
                                    // example, position 8 with a shift of 5 gives 3, and position
                                    // 3 gives 0.
                                    _scrollableColumnPosition =
                                        _scrollableColumnPosition - this.ColumnShiftCount > 0 ?
                                        _scrollableColumnPosition - this.ColumnShiftCount : 0;
                                    break;
                                case "next":
                                    // Moves forward by the shift count or by the remaining count,
                                    // whichever is smaller; for example, a shift of 5 with 2
                                    // available adds 2. A missing or unparsable count leaves the
                                    // position as it was, but the grid is still saved and rebuilt.
                                    int available = 0;
                                    if (param.ContainsKey("available") &&
                                        Int32.TryParse(param["available"].ToString(), out available))
                                    {
                                        _scrollableColumnPosition = this.ColumnShiftCount > available
                                            ? _scrollableColumnPosition + available
                                            : _scrollableColumnPosition + this.ColumnShiftCount;
                                    }
                                    break;
                                case "last":
                                    // The int.MaxValue value is turned into the last real window
                                    // by LoadMultiColumnGrid, which also saves that offset.
                                    _scrollableColumnPosition = int.MaxValue;
                                    break;
                                default:
                                    break;
                            }
                            // The position is saved before the rebuild so that Page_Load on the
                            // next request restores it, whether or not the rebuild succeeds.
                            Session[VariableColumnPositionKey + this.ID] = _scrollableColumnPosition;
                            if (this._dataSource == null)
                            {
                                LoggingManager.Debug("DataSource is null.");
                            }
                            LoadMultiColumnGrid(grid, _showSelectColumn, _isSingleSelection);

                            break;

                        case "select":
                            int select = -1;
                            // Clearing all rows first leaves exactly the requested visible row
                            // index selected.
                            if (param["select"] != null && Int32.TryParse(param["select"], out select))
                            {
                                grid.Selection.UnselectAll();
                                grid.Selection.SelectRow(select);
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

        protected void MultiColumnGridHtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
        {
            ASPxGridView grid = sender as ASPxGridView;
            // The client instance name is written unquoted, so the script receives the grid's
            // client object, while the row key is passed as a quoted string.
            e.Row.Attributes.Add("onMouseDown", string.Format("javascript:OpenWorkItem({0},'{1}');", 
                grid.ClientInstanceName, e.KeyValue));
        }

        protected void MultiColumnGridHtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
        {
        }
        #endregion
    }
}
