// Stands in for DevExpress ASPxGridView (DevExpress.Web.ASPxGridView.ASPxGridView): a data grid that renders
// its bound rows as an HTML table with paging, sorting, grouping, filtering (FilterExpression and filter row),
// selection, detail rows, templates and editing (edit form or inline), raising its server events from
// callbacks and postbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.Data;
using DevExpress.XtraGrid;

namespace DevExpress.Web.ASPxGridView
{
    /// <summary>A row the grid shows: a data row or a group row.</summary>
    sealed class GridRow
    {
        public object Data;
        public int DataIndex;
        public bool IsGroup;
        public int Level;
        public string GroupPath;
        public GridViewDataColumn GroupColumn;
        public object GroupValue;
        public int ChildCount;
    }

    [ParseChildren(true), PersistChildren(false)]
    public class ASPxGridView : ASPxDataWebControl, INamingContainer, IPostBackEventHandler, IPostBackDataHandler
    {
        readonly GridViewColumnCollection columns;
        readonly ASPxGridViewSettings settings = new ASPxGridViewSettings();
        readonly ASPxGridViewBehaviorSettings settingsBehavior = new ASPxGridViewBehaviorSettings();
        readonly ASPxGridViewPagerSettings settingsPager = new ASPxGridViewPagerSettings();
        readonly ASPxGridViewEditingSettings settingsEditing = new ASPxGridViewEditingSettings();
        readonly ASPxGridViewTextSettings settingsText = new ASPxGridViewTextSettings();
        readonly ASPxGridViewDetailSettings settingsDetail = new ASPxGridViewDetailSettings();
        readonly ASPxGridViewLoadingPanelSettings settingsLoadingPanel = new ASPxGridViewLoadingPanelSettings();
        readonly ASPxGridViewCookiesSettings settingsCookies = new ASPxGridViewCookiesSettings();
        readonly ASPxGridViewCustomizationWindowSettings settingsCustomizationWindow = new ASPxGridViewCustomizationWindowSettings();
        readonly GridViewStyles styles = new GridViewStyles();
        readonly GridViewTemplates templates = new GridViewTemplates();
        readonly ASPxSummaryItemCollection totalSummary = new ASPxSummaryItemCollection();
        readonly ClientSideEvents clientSideEvents = new ClientSideEvents();
        readonly GridViewSelection selection;
        readonly GridViewDetailRows detailRows;

        // state kept in view state
        HashSet<string> selectedKeys = new HashSet<string>();
        HashSet<string> expandedDetailKeys = new HashSet<string>();
        readonly Dictionary<string, GridViewDetailRowTemplateContainer> keptDetailContainers = new Dictionary<string, GridViewDetailRowTemplateContainer>();
        HashSet<string> toggledGroups = new HashSet<string>();
        Dictionary<string, string> filterRowTexts = new Dictionary<string, string>();
        object[] columnsState;

        // data of this request
        List<object> dataRows;
        /// <summary>The rows a grid bound to a DataSource object was bound to, posted with its state (the row cache).</summary>
        List<object> cachedRows;
        List<GridRow> visibleRows;
        string parsedFilterText;
        CriteriaOperator parsedFilter;
        string errorText;
        OrderedDictionary newRowValues;
        Dictionary<string, string> editErrors = new Dictionary<string, string>();

        // control hierarchy
        Table table;
        GridViewTitleTemplateContainer titleContainer;
        GridViewStatusBarTemplateContainer statusBarContainer;
        GridViewEditFormTemplateContainer editFormContainer;
        string editFormContainerKey;
        // The row whose edit form the client posted (its editors' values are in the form).
        string postedEditKey;
        Control editFormControl;
        readonly Dictionary<string, GridViewDataItemTemplateContainer> cellContainers = new Dictionary<string, GridViewDataItemTemplateContainer>();
        /// <summary>Keys of the data rows shown, by visible index, for the client's SelectRowOnPage.</summary>
        readonly Dictionary<string, string> pageRowKeys = new Dictionary<string, string>();
        readonly Dictionary<GridViewColumn, GridViewHeaderTemplateContainer> headerContainers = new Dictionary<GridViewColumn, GridViewHeaderTemplateContainer>();
        readonly Dictionary<int, GridViewDetailRowTemplateContainer> detailContainers = new Dictionary<int, GridViewDetailRowTemplateContainer>();
        readonly Dictionary<GridViewDataColumn, GridViewEditItemTemplateContainer> editItemContainers = new Dictionary<GridViewDataColumn, GridViewEditItemTemplateContainer>();
        readonly Dictionary<GridViewDataColumn, ASPxEdit> editors = new Dictionary<GridViewDataColumn, ASPxEdit>();
        readonly Dictionary<GridViewDataColumn, ASPxEdit> filterEditors = new Dictionary<GridViewDataColumn, ASPxEdit>();

        public ASPxGridView()
        {
            columns = new GridViewColumnCollection(this);
            selection = new GridViewSelection(this);
            detailRows = new GridViewDetailRows(this);
        }

        #region events

        public event ASPxGridViewCustomCallbackEventHandler CustomCallback;
        public event CallbackEventHandlerBase Callback;
        public event ASPxGridViewCustomButtonCallbackEventHandler CustomButtonCallback;
        public event ASPxDataInsertingEventHandler RowInserting;
        public event ASPxDataInsertedEventHandler RowInserted;
        public event ASPxDataUpdatingEventHandler RowUpdating;
        public event ASPxDataUpdatedEventHandler RowUpdated;
        public event ASPxDataDeletingEventHandler RowDeleting;
        public event ASPxDataDeletedEventHandler RowDeleted;
        public event ASPxDataValidationEventHandler RowValidating;
        public event ASPxDataInitNewRowEventHandler InitNewRow;
        public event ASPxStartRowEditingEventHandler StartRowEditing;
        public event ASPxStartRowEditingEventHandler CancelRowEditing;
        public event ASPxParseValueEventHandler ParseValue;
        public event ASPxGridViewTableRowEventHandler HtmlRowCreated;
        public event ASPxGridViewTableRowEventHandler HtmlRowPrepared;
        public event ASPxGridViewTableDataCellEventHandler HtmlDataCellPrepared;
        public event ASPxGridViewEditFormEventHandler HtmlEditFormCreated;
        public event ASPxGridViewEditorEventHandler CellEditorInitialize;
        public event ASPxGridViewEditorEventHandler AutoFilterCellEditorInitialize;
        public event ASPxGridViewCommandButtonEventHandler CommandButtonInitialize;
        public event ASPxGridViewAutoFilterEventHandler ProcessColumnAutoFilter;
        public event ASPxGridViewHeaderFilterEventHandler HeaderFilterFillItems;
        public event ASPxGridViewCustomErrorTextEventHandler CustomErrorText;
        public event ASPxGridViewDetailRowEventHandler DetailRowExpandedChanged;
        public event ASPxClientLayoutHandler ClientLayout;
        public event EventHandler PageIndexChanged;
        public event EventHandler FocusedRowChanged;
        public event EventHandler SelectionChanged;

        #endregion

        #region properties

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewColumnCollection Columns { get { return columns; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ASPxGridViewSettings Settings { get { return settings; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ASPxGridViewBehaviorSettings SettingsBehavior { get { return settingsBehavior; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ASPxGridViewPagerSettings SettingsPager { get { return settingsPager; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ASPxGridViewEditingSettings SettingsEditing { get { return settingsEditing; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ASPxGridViewTextSettings SettingsText { get { return settingsText; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ASPxGridViewDetailSettings SettingsDetail { get { return settingsDetail; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ASPxGridViewLoadingPanelSettings SettingsLoadingPanel { get { return settingsLoadingPanel; } }
        /// <summary>
        /// Nothing in this stub reads SettingsCookies, so the layout is never stored in a cookie;
        /// DevExpress saves the layout in a cookie when cookies are enabled in these settings.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ASPxGridViewCookiesSettings SettingsCookies { get { return settingsCookies; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ASPxGridViewCustomizationWindowSettings SettingsCustomizationWindow { get { return settingsCustomizationWindow; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewStyles Styles { get { return styles; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewTemplates Templates { get { return templates; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ASPxSummaryItemCollection TotalSummary { get { return totalSummary; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ClientSideEvents ClientSideEvents { get { return clientSideEvents; } }

        public GridViewSelection Selection { get { return selection; } }
        public GridViewDetailRows DetailRows { get { return detailRows; } }

        public string KeyFieldName
        {
            get { return (string)ViewState["KeyFieldName"] ?? string.Empty; }
            set { ViewState["KeyFieldName"] = value; }
        }

        /// <summary>
        /// PreviewFieldName is never read here, so no preview rows are rendered; DevExpress shows
        /// this field's text in a preview row under each data row when Settings.ShowPreview is on.
        /// </summary>
        public string PreviewFieldName { get; set; }

        public bool AutoGenerateColumns
        {
            get { object o = ViewState["AutoGenerateColumns"]; return o == null || (bool)o; }
            set { ViewState["AutoGenerateColumns"] = value; }
        }

        /// <summary>
        /// KeyboardSupport is ignored by this stub; in DevExpress it turns on keyboard navigation
        /// of the grid's rows.
        /// </summary>
        public bool KeyboardSupport { get; set; }
        /// <summary>
        /// EnableRowsCache is never read here: rows are put in the posted state only for a
        /// DataSource object whose rows fit on one page, whatever this is set to. DevExpress
        /// decides its row cache by this property.
        /// </summary>
        public bool EnableRowsCache { get; set; }
        /// <summary>
        /// Caption is stored but never rendered in this stub, unlike DevExpress, which renders it
        /// as the grid's caption.
        /// </summary>
        public string Caption { get; set; }

        public string FilterExpression
        {
            get { return (string)ViewState["FilterExpression"] ?? string.Empty; }
            set
            {
                ViewState["FilterExpression"] = value ?? string.Empty;
                InvalidateRows();
            }
        }

        public int PageIndex
        {
            get { object o = ViewState["PageIndex"]; return o == null ? 0 : (int)o; }
            set
            {
                ViewState["PageIndex"] = value;
                ChildControlsCreated = false;
            }
        }

        public int PageCount
        {
            get
            {
                if (settingsPager.Mode == PagerMode.ShowAllRecords || settingsPager.PageSize <= 0)
                    return 1;
                return Math.Max(1, (VisibleRowCount + settingsPager.PageSize - 1) / settingsPager.PageSize);
            }
        }

        public int FocusedRowIndex
        {
            get { object o = ViewState["FocusedRowIndex"]; return o == null ? -1 : (int)o; }
            set { ViewState["FocusedRowIndex"] = value; }
        }

        /// <summary>Number of rows shown across all pages (group rows and data rows of expanded groups).</summary>
        public int VisibleRowCount { get { return VisibleRows.Count; } }

        public int VisibleStartIndex
        {
            get { return settingsPager.Mode == PagerMode.ShowAllRecords ? 0 : Math.Min(ClampPageIndex(), PageCount - 1) * settingsPager.PageSize; }
        }

        public bool IsNewRowEditing
        {
            get { object o = ViewState["IsNewRowEditing"]; return o != null && (bool)o; }
            private set { ViewState["IsNewRowEditing"] = value; }
        }

        string EditingKey
        {
            get { return (string)ViewState["EditingKey"]; }
            set { ViewState["EditingKey"] = value; }
        }

        public bool IsEditing { get { return IsNewRowEditing || EditingKey != null; } }

        /// <summary>The visible index of the row being edited, or -1.</summary>
        public int EditingRowVisibleIndex
        {
            get
            {
                string key = EditingKey;
                if (key == null)
                    return -1;
                var rows = VisibleRows;
                for (int i = 0; i < rows.Count; i++)
                    if (!rows[i].IsGroup && RowKey(rows[i]) == key)
                        return i;
                return -1;
            }
        }

        internal HashSet<string> SelectedKeys { get { return selectedKeys; } }
        internal HashSet<string> ExpandedDetailKeys { get { return expandedDetailKeys; } }

        bool AllGroupsExpanded
        {
            get { object o = ViewState["AllGroupsExpanded"]; return o == null ? settingsBehavior.AutoExpandAllGroups : (bool)o; }
            set { ViewState["AllGroupsExpanded"] = value; }
        }

        #endregion

        #region data

        protected override void OnDataSourceIDChanged()
        {
            dataRows = null;
            InvalidateRows();
            ChildControlsCreated = false;
        }

        protected override void PerformDataBinding(IEnumerable data)
        {
            dataRows = data.Cast<object>().ToList();
            GenerateColumns(data as System.Data.DataView);
            InvalidateRows();
            ChildControlsCreated = false;
            EnsureChildControls();
        }

        /// <summary>Adds a column per field of the rows (of a bound table's view, also without rows) when AutoGenerateColumns is on and no column is defined.</summary>
        void GenerateColumns(System.Data.DataView view = null)
        {
            if (!AutoGenerateColumns || columns.Count > 0)
                return;
            if (view != null)
            {
                foreach (System.Data.DataColumn column in view.Table.Columns)
                    columns.Add(new GridViewDataTextColumn { FieldName = column.ColumnName });
                return;
            }
            var first = dataRows.FirstOrDefault();
            if (first == null)
                return;
            var record = first as System.Data.DataRowView;
            if (record != null)
            {
                foreach (System.Data.DataColumn column in record.Row.Table.Columns)
                    columns.Add(new GridViewDataTextColumn { FieldName = column.ColumnName });
                return;
            }
            var dataRow = first as System.Data.DataRow;
            if (dataRow != null)
            {
                foreach (System.Data.DataColumn column in dataRow.Table.Columns)
                    columns.Add(new GridViewDataTextColumn { FieldName = column.ColumnName });
                return;
            }
            foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(first))
                if (prop.PropertyType.IsValueType || prop.PropertyType == typeof(string))
                    columns.Add(new GridViewDataTextColumn { FieldName = prop.Name });
        }

        internal void OnColumnsChanged()
        {
            InvalidateRows();
            ChildControlsCreated = false;
        }

        void InvalidateRows()
        {
            visibleRows = null;
            ChildControlsCreated = false;
        }

        /// <summary>The rows of the data source, read when the grid was not bound in this request.</summary>
        List<object> DataRows
        {
            get
            {
                if (dataRows == null)
                {
                    if (HasDataSource)
                    {
                        dataRows = SelectData().Cast<object>().ToList();
                        GenerateColumns();
                    }
                    else
                        return cachedRows ?? new List<object>();
                }
                return dataRows;
            }
        }

        CriteriaOperator Filter
        {
            get
            {
                string text = FilterExpression;
                if (text != parsedFilterText)
                {
                    parsedFilter = CriteriaOperator.Parse(text);
                    parsedFilterText = text;
                }
                return parsedFilter;
            }
        }

        IEnumerable<GridViewDataColumn> DataColumns { get { return columns.OfType<GridViewDataColumn>(); } }

        IEnumerable<GridViewDataColumn> GroupColumns
        {
            get { return DataColumns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex); }
        }

        object SortValue(object row, GridViewDataColumn column)
        {
            object value = DataHelper.GetValue(row, column.FieldName);
            var mode = column.Settings.SortMode != ColumnSortMode.Default ? column.Settings.SortMode : settingsBehavior.SortMode;
            return mode == ColumnSortMode.DisplayText ? column.GetDisplayText(value) : value;
        }

        /// <summary>Rows after filtering and sorting (data rows only).</summary>
        List<KeyValuePair<int, object>> FilteredRows()
        {
            var criteria = Filter;
            var rows = DataRows.Select((row, index) => new KeyValuePair<int, object>(index, row))
                .Where(p => CriteriaOperator.Fit(criteria, name => DataHelper.GetValue(p.Value, name)));
            var order = GroupColumns.Select(c => new { Column = c, Descending = c.SortOrder == ColumnSortOrder.Descending })
                .Concat(DataColumns.Where(c => c.GroupIndex < 0 && c.SortOrder != ColumnSortOrder.None)
                    .OrderBy(c => c.SortIndex < 0 ? int.MaxValue : c.SortIndex)
                    .Select(c => new { Column = c, Descending = c.SortOrder == ColumnSortOrder.Descending }))
                .ToList();
            IOrderedEnumerable<KeyValuePair<int, object>> sorted = null;
            var comparer = Comparer<object>.Create(CriteriaValuesComparer);
            foreach (var o in order)
            {
                var column = o.Column;
                Func<KeyValuePair<int, object>, object> key = p => SortValue(p.Value, column);
                if (sorted == null)
                    sorted = o.Descending ? rows.OrderByDescending(key, comparer) : rows.OrderBy(key, comparer);
                else
                    sorted = o.Descending ? sorted.ThenByDescending(key, comparer) : sorted.ThenBy(key, comparer);
            }
            return (sorted ?? rows).ToList();
        }

        static int CriteriaValuesComparer(object a, object b)
        {
            if (a == null || a == DBNull.Value) return b == null || b == DBNull.Value ? 0 : -1;
            if (b == null || b == DBNull.Value) return 1;
            var ca = a as IComparable;
            if (ca != null && a.GetType() == b.GetType())
                return ca.CompareTo(b);
            return string.Compare(Convert.ToString(a, CultureInfo.CurrentCulture), Convert.ToString(b, CultureInfo.CurrentCulture), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>Group rows and the data rows of expanded groups, in display order.</summary>
        List<GridRow> VisibleRows
        {
            get
            {
                if (visibleRows == null)
                    visibleRows = BuildVisibleRows();
                return visibleRows;
            }
        }

        List<GridRow> BuildVisibleRows()
        {
            var result = new List<GridRow>();
            var groups = GroupColumns.ToList();
            var filtered = FilteredRows();
            if (groups.Count == 0)
            {
                foreach (var p in filtered)
                    result.Add(new GridRow { Data = p.Value, DataIndex = p.Key });
                return result;
            }
            var current = new GridRow[groups.Count];
            var path = new string[groups.Count];
            bool allExpanded = AllGroupsExpanded;
            foreach (var p in filtered)
            {
                bool visible = true;
                for (int level = 0; level < groups.Count; level++)
                {
                    object value = DataHelper.GetValue(p.Value, groups[level].FieldName);
                    string part = KeyToString(value) ?? "\u0000";
                    string groupPath = (level == 0 ? string.Empty : path[level - 1] + "\u001f") + part;
                    if (current[level] == null || current[level].GroupPath != groupPath)
                    {
                        path[level] = groupPath;
                        current[level] = new GridRow { IsGroup = true, Level = level, GroupPath = groupPath, GroupColumn = groups[level], GroupValue = value, Data = p.Value, DataIndex = p.Key };
                        for (int deeper = level + 1; deeper < groups.Count; deeper++)
                            current[deeper] = null;
                        if (visible)
                            result.Add(current[level]);
                    }
                    current[level].ChildCount++;
                    visible = visible && allExpanded != toggledGroups.Contains(groupPath);
                }
                if (visible)
                    result.Add(new GridRow { Data = p.Value, DataIndex = p.Key, Level = groups.Count });
            }
            return result;
        }

        GridRow GetVisibleRow(int visibleIndex)
        {
            var rows = VisibleRows;
            return visibleIndex >= 0 && visibleIndex < rows.Count ? rows[visibleIndex] : null;
        }

        internal static string KeyToString(object key)
        {
            return key == null || key == DBNull.Value ? null : Convert.ToString(key, CultureInfo.InvariantCulture);
        }

        object KeyOf(object row)
        {
            return string.IsNullOrEmpty(KeyFieldName) ? null : DataHelper.GetValue(row, KeyFieldName);
        }

        string RowKey(GridRow row)
        {
            if (row == null || row.IsGroup)
                return null;
            return string.IsNullOrEmpty(KeyFieldName) ? "#" + row.DataIndex.ToString(CultureInfo.InvariantCulture) : KeyToString(KeyOf(row.Data));
        }

        internal string GetSelectionKey(int visibleIndex)
        {
            return RowKey(GetVisibleRow(visibleIndex));
        }

        internal void SetSelected(string key, bool selected)
        {
            if (selected && settingsBehavior.AllowSelectSingleRowOnly)
                selectedKeys.Clear();
            if (selected)
                selectedKeys.Add(key);
            else
                selectedKeys.Remove(key);
            // The rows' check boxes are made with the rows: rows made before the selection changed are made again.
            if (!IsEditing)
                ChildControlsCreated = false;
        }

        internal void SelectAllRows()
        {
            foreach (var p in FilteredRows())
            {
                string key = string.IsNullOrEmpty(KeyFieldName) ? "#" + p.Key.ToString(CultureInfo.InvariantCulture) : KeyToString(KeyOf(p.Value));
                if (key != null)
                    selectedKeys.Add(key);
            }
        }

        internal void ClearSelection()
        {
            selectedKeys.Clear();
        }

        /// <summary>Values of the given fields of a visible row: one value for one field, an object[] for several.</summary>
        public object GetRowValues(int visibleIndex, params string[] fieldNames)
        {
            var row = GetVisibleRow(visibleIndex);
            return row == null ? null : ValuesOf(row.Data, fieldNames);
        }

        public object GetRowValuesByKeyValue(object keyValue, params string[] fieldNames)
        {
            var row = FindRowByKey(keyValue);
            return row == null ? null : ValuesOf(row, fieldNames);
        }

        static object ValuesOf(object row, string[] fieldNames)
        {
            if (fieldNames == null || fieldNames.Length == 0)
                return null;
            if (fieldNames.Length == 1)
                return Normalize(DataHelper.GetValue(row, fieldNames[0]));
            return fieldNames.Select(f => Normalize(DataHelper.GetValue(row, f))).ToArray();
        }

        static object Normalize(object value)
        {
            return value == DBNull.Value ? null : value;
        }

        public object GetRow(int visibleIndex)
        {
            var row = GetVisibleRow(visibleIndex);
            return row == null ? null : row.Data;
        }

        public System.Data.DataRow GetDataRow(int visibleIndex)
        {
            var row = GetRow(visibleIndex);
            var view = row as System.Data.DataRowView;
            return view != null ? view.Row : row as System.Data.DataRow;
        }

        object FindRowByKey(object keyValue)
        {
            string key = KeyToString(keyValue);
            return key == null ? null : DataRows.FirstOrDefault(r => KeyToString(KeyOf(r)) == key);
        }

        public int FindVisibleIndexByKeyValue(object keyValue)
        {
            string key = KeyToString(keyValue);
            var rows = VisibleRows;
            for (int i = 0; i < rows.Count; i++)
                if (!rows[i].IsGroup && RowKey(rows[i]) == key)
                    return i;
            return -1;
        }

        /// <summary>Values of the given fields of every selected row (all pages): values for one field, object[] rows for several.</summary>
        public List<object> GetSelectedFieldValues(params string[] fieldNames)
        {
            // Selected rows of a grid not bound in this request: a BeforePerformDataSelect handler may give the data.
            if (dataRows == null && !HasDataSource && HasDataSelectHandler && selectedKeys.Count > 0)
            {
                dataRows = SelectData().Cast<object>().ToList();
            }
            var result = new List<object>();
            foreach (var p in FilteredRows())
            {
                string key = string.IsNullOrEmpty(KeyFieldName) ? "#" + p.Key.ToString(CultureInfo.InvariantCulture) : KeyToString(KeyOf(p.Value));
                if (key != null && selectedKeys.Contains(key))
                    result.Add(ValuesOf(p.Value, fieldNames));
            }
            return result;
        }

        public object GetTotalSummaryValue(ASPxSummaryItem item)
        {
            var values = FilteredRows().Select(p => DataHelper.GetValue(p.Value, item.FieldName)).Where(v => v != null && v != DBNull.Value).ToList();
            switch (item.SummaryType)
            {
                case SummaryItemType.Count: return values.Count;
                case SummaryItemType.Sum: return values.Sum(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture));
                case SummaryItemType.Average: return values.Count == 0 ? (object)null : values.Average(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture));
                case SummaryItemType.Min: return values.Count == 0 ? null : values.Min(v => (IComparable)v);
                case SummaryItemType.Max: return values.Count == 0 ? null : values.Max(v => (IComparable)v);
                default: return null;
            }
        }

        /// <summary>Key of the master row when this grid sits in a detail row of another grid.</summary>
        public object GetMasterRowKeyValue()
        {
            var container = FindDetailContainer();
            return container == null ? null : container.KeyValue;
        }

        public object GetMasterRowFieldValues(params string[] fieldNames)
        {
            var container = FindDetailContainer();
            return container == null ? null : ValuesOf(container.DataItem, fieldNames);
        }

        GridViewDetailRowTemplateContainer FindDetailContainer()
        {
            for (Control parent = Parent; parent != null; parent = parent.Parent)
            {
                var container = parent as GridViewDetailRowTemplateContainer;
                if (container != null)
                    return container;
            }
            return null;
        }

        /// <summary>Rows to export: every filtered, sorted data row.</summary>
        internal IEnumerable<object> GetExportRows()
        {
            return FilteredRows().Select(p => p.Value);
        }

        /// <summary>Visible data columns in display order.</summary>
        internal List<GridViewDataColumn> GetVisibleDataColumns()
        {
            return VisibleColumns.OfType<GridViewDataColumn>().ToList();
        }

        internal string GetDisplayText(GridViewDataColumn column, object row)
        {
            return column.GetDisplayText(Normalize(DataHelper.GetValue(row, column.FieldName)));
        }

        List<GridViewColumn> VisibleColumns
        {
            get
            {
                return columns.Select((c, i) => new { c, i }).Where(x => x.c.Visible && (x.c.VisibleIndex >= 0 || x.c.VisibleIndex == -1))
                    .Where(x => !(x.c is GridViewDataColumn) || ((GridViewDataColumn)x.c).GroupIndex < 0)
                    .OrderBy(x => x.c.VisibleIndex < 0 ? int.MaxValue : x.c.VisibleIndex).ThenBy(x => x.i)
                    .Select(x => x.c).ToList();
            }
        }

        #endregion

        #region paging, sorting, grouping, detail rows

        int ClampPageIndex()
        {
            int index = PageIndex;
            int count = PageCount;
            if (index >= count)
                index = count - 1;
            return index < 0 ? 0 : index;
        }

        public bool MakeRowVisible(object keyValue)
        {
            int index = FindVisibleIndexByKeyValue(keyValue);
            if (index >= 0 && settingsPager.Mode == PagerMode.ShowPager && settingsPager.PageSize > 0)
                PageIndex = index / settingsPager.PageSize;
            return index >= 0;
        }

        public void SortBy(GridViewColumn column, ColumnSortOrder order)
        {
            var dataColumn = column as GridViewDataColumn;
            if (dataColumn == null)
                return;
            foreach (var other in DataColumns.Where(c => c != dataColumn))
            {
                other.SortOrder = ColumnSortOrder.None;
                other.SortIndex = -1;
            }
            dataColumn.SortOrder = order;
            dataColumn.SortIndex = order == ColumnSortOrder.None ? -1 : 0;
            InvalidateRows();
        }

        public void GroupBy(GridViewColumn column, int value)
        {
            var dataColumn = column as GridViewDataColumn;
            if (dataColumn != null)
            {
                dataColumn.GroupIndex = value;
                InvalidateRows();
            }
        }

        public void ExpandAll()
        {
            AllGroupsExpanded = true;
            toggledGroups.Clear();
            InvalidateRows();
        }

        public void CollapseAll()
        {
            AllGroupsExpanded = false;
            toggledGroups.Clear();
            InvalidateRows();
        }

        public void ExpandRow(int visibleIndex) { SetGroupExpanded(visibleIndex, true); }
        public void CollapseRow(int visibleIndex) { SetGroupExpanded(visibleIndex, false); }

        void SetGroupExpanded(int visibleIndex, bool expanded)
        {
            var row = GetVisibleRow(visibleIndex);
            if (row == null || !row.IsGroup)
                return;
            if (expanded == AllGroupsExpanded)
                toggledGroups.Remove(row.GroupPath);
            else
                toggledGroups.Add(row.GroupPath);
            InvalidateRows();
        }

        internal bool IsDetailRowExpanded(int visibleIndex)
        {
            string key = GetSelectionKey(visibleIndex);
            return key != null && expandedDetailKeys.Contains(key);
        }

        internal void SetDetailRowExpanded(int visibleIndex, bool expanded)
        {
            string key = GetSelectionKey(visibleIndex);
            if (key == null || expandedDetailKeys.Contains(key) == expanded)
                return;
            if (expanded && settingsDetail.AllowOnlyOneMasterRowExpanded)
                expandedDetailKeys.Clear();
            if (expanded)
                expandedDetailKeys.Add(key);
            else
                expandedDetailKeys.Remove(key);
            ChildControlsCreated = false;
            if (DetailRowExpandedChanged != null)
                DetailRowExpandedChanged(this, new ASPxGridViewDetailRowEventArgs(visibleIndex, expanded));
        }


        #endregion

        #region editing

        public void StartEdit(int visibleIndex)
        {
            var row = GetVisibleRow(visibleIndex);
            if (row == null || row.IsGroup)
                return;
            var args = new ASPxStartRowEditingEventArgs(KeyOf(row.Data));
            if (StartRowEditing != null)
                StartRowEditing(this, args);
            if (args.Cancel)
                return;
            IsNewRowEditing = false;
            EditingKey = RowKey(row);
            editErrors.Clear();
            ChildControlsCreated = false;
        }

        public void AddNewRow()
        {
            EditingKey = null;
            IsNewRowEditing = true;
            newRowValues = new OrderedDictionary();
            editErrors.Clear();
            ChildControlsCreated = false;
            // InitNewRow finds the edit form's controls; a handler that throws (e.g. a permission check) leaves the grid out of edit mode.
            try
            {
                if (InitNewRow != null)
                    InitNewRow(this, new ASPxDataInitNewRowEventArgs(newRowValues));
            }
            catch
            {
                EndEdit();
                throw;
            }
        }

        public void CancelEdit()
        {
            if (IsEditing && CancelRowEditing != null)
            {
                var row = FindEditingRow();
                CancelRowEditing(this, new ASPxStartRowEditingEventArgs(row == null ? null : KeyOf(row)));
            }
            EndEdit();
        }

        void EndEdit()
        {
            EditingKey = null;
            IsNewRowEditing = false;
            editErrors.Clear();
            editFormContainer = null;
            editFormContainerKey = null;
            ChildControlsCreated = false;
        }

        object FindEditingRow()
        {
            string key = EditingKey;
            if (key == null)
                return null;
            for (int i = 0; i < DataRows.Count; i++)
            {
                string rowKey = string.IsNullOrEmpty(KeyFieldName) ? "#" + i.ToString(CultureInfo.InvariantCulture) : KeyToString(KeyOf(DataRows[i]));
                if (rowKey == key)
                    return DataRows[i];
            }
            return null;
        }

        /// <summary>Reads the edited values, validates them and inserts or updates the row.</summary>
        public void UpdateEdit()
        {
            if (!IsEditing)
                return;
            EnsureChildControls();
            bool isNew = IsNewRowEditing;
            object oldRow = isNew ? null : FindEditingRow();
            var keys = new OrderedDictionary();
            var oldValues = new OrderedDictionary();
            if (oldRow != null)
            {
                if (!string.IsNullOrEmpty(KeyFieldName))
                    keys[KeyFieldName] = KeyOf(oldRow);
                foreach (var column in DataColumns.Where(c => !string.IsNullOrEmpty(c.FieldName)))
                    oldValues[column.FieldName] = Normalize(DataHelper.GetValue(oldRow, column.FieldName));
            }
            var newValues = CollectEditValues(oldRow);

            var validation = new ASPxDataValidationEventArgs(isNew, keys, oldValues, newValues);
            if (RowValidating != null)
                RowValidating(this, validation);
            editErrors.Clear();
            if (validation.HasErrors)
            {
                foreach (var error in validation.Errors)
                    if (error.Key != null)
                        editErrors[error.Key.Index.ToString(CultureInfo.InvariantCulture)] = error.Value;
                errorText = validation.RowError;
                ChildControlsCreated = false;
                return;
            }

            if (isNew)
            {
                var args = new ASPxDataInsertingEventArgs(newValues);
                if (RowInserting != null)
                    RowInserting(this, args);
                if (args.Cancel)
                {
                    // The handler may have written the row itself: the grid reads its data again.
                    dataRows = null;
                    InvalidateRows();
                    return;
                }
                if (GetDataSourceControl() == null)
                {
                    // Rows bound from a DataSource object cannot be inserted by the grid: RowInserted gets the exception to handle.
                    var failed = new ASPxDataInsertedEventArgs(0, new NotSupportedException("Specified method is not supported."), newValues);
                    if (RowInserted != null)
                        RowInserted(this, failed);
                    if (!FinishDataOperation(failed.Exception, failed.ExceptionHandled))
                        throw failed.Exception;
                    return;
                }
                var view = DataSourceView("insert");
                view.Insert(newValues, (affected, exception) =>
                {
                    var done = new ASPxDataInsertedEventArgs(affected, exception, newValues);
                    if (RowInserted != null)
                        RowInserted(this, done);
                    return FinishDataOperation(exception, done.ExceptionHandled);
                });
            }
            else
            {
                var args = new ASPxDataUpdatingEventArgs(keys, oldValues, newValues);
                if (RowUpdating != null)
                    RowUpdating(this, args);
                if (args.Cancel)
                {
                    // The handler may have written the row itself: the grid reads its data again.
                    dataRows = null;
                    InvalidateRows();
                    return;
                }
                if (GetDataSourceControl() == null)
                {
                    // Rows bound from a DataSource object cannot be updated by the grid: RowUpdated gets the exception to handle.
                    var failed = new ASPxDataUpdatedEventArgs(0, new NotSupportedException("Specified method is not supported."), keys, oldValues, newValues);
                    if (RowUpdated != null)
                        RowUpdated(this, failed);
                    if (!FinishDataOperation(failed.Exception, failed.ExceptionHandled))
                        throw failed.Exception;
                    return;
                }
                var view = DataSourceView("update");
                view.Update(keys, newValues, oldValues, (affected, exception) =>
                {
                    var done = new ASPxDataUpdatedEventArgs(affected, exception, keys, oldValues, newValues);
                    if (RowUpdated != null)
                        RowUpdated(this, done);
                    return FinishDataOperation(exception, done.ExceptionHandled);
                });
            }
        }

        public void DeleteRow(int visibleIndex)
        {
            var row = GetVisibleRow(visibleIndex);
            if (row == null || row.IsGroup)
                return;
            var keys = new OrderedDictionary();
            var values = new OrderedDictionary();
            if (!string.IsNullOrEmpty(KeyFieldName))
                keys[KeyFieldName] = KeyOf(row.Data);
            foreach (var column in DataColumns.Where(c => !string.IsNullOrEmpty(c.FieldName)))
                values[column.FieldName] = Normalize(DataHelper.GetValue(row.Data, column.FieldName));
            var args = new ASPxDataDeletingEventArgs(keys, values);
            if (RowDeleting != null)
                RowDeleting(this, args);
            if (args.Cancel)
            {
                // The handler may have deleted the row itself: the grid reads its data again.
                dataRows = null;
                InvalidateRows();
                return;
            }
            DataSourceView("delete").Delete(keys, values, (affected, exception) =>
            {
                var done = new ASPxDataDeletedEventArgs(affected, exception, keys, values);
                if (RowDeleted != null)
                    RowDeleted(this, done);
                return FinishDataOperation(exception, done.ExceptionHandled);
            });
        }

        DataSourceView DataSourceView(string operation)
        {
            var source = GetDataSourceControl();
            if (source == null)
                throw new NotSupportedException("The grid '" + ID + "' has no data source control to " + operation + " rows; handle the event and set e.Cancel.");
            return source.GetView(DataMember);
        }

        bool FinishDataOperation(Exception exception, bool handled)
        {
            if (exception != null && !handled)
                return false;
            if (exception == null)
                EndEdit();
            dataRows = null;
            InvalidateRows();
            return true;
        }

        /// <summary>New values from the edit form: two-way bound template fields, or the column editors.</summary>
        OrderedDictionary CollectEditValues(object oldRow)
        {
            var values = new OrderedDictionary();
            LoadPostedValues(editFormContainer);
            foreach (var container in editItemContainers.Values)
                LoadPostedValues(container);
            var bindable = templates.EditForm as IBindableTemplate;
            if (bindable != null && editFormContainer != null)
            {
                foreach (DictionaryEntry entry in bindable.ExtractValues(editFormContainer))
                    values[entry.Key] = entry.Value;
            }
            foreach (var pair in editItemContainers)
            {
                var itemBindable = pair.Key.EditItemTemplate as IBindableTemplate;
                if (itemBindable != null)
                    foreach (DictionaryEntry entry in itemBindable.ExtractValues(pair.Value))
                        values[entry.Key] = entry.Value;
            }
            foreach (var pair in editors)
            {
                var editor = pair.Value;
                LoadPostedValue(editor);
                object value = editor.Value;
                if (value == null && editor is ASPxTextEdit && !pair.Key.PropertiesEdit.ConvertEmptyStringToNull)
                    value = string.Empty;
                if (ParseValue != null)
                {
                    var parse = new ASPxParseValueEventArgs(pair.Key.FieldName, value, oldRow == null ? null : KeyOf(oldRow));
                    ParseValue(this, parse);
                    value = parse.Value;
                }
                values[pair.Key.FieldName] = ToFieldType(value, pair.Key.FieldName, oldRow);
            }
            return values;
        }

        /// <summary>
        /// As the control converts an edit cell's text to the type of its field: the field's type in the row edited (a new
        /// row: in the grid's rows, or of the value InitNewRow gave it). Text that does not convert stays as it is.
        /// </summary>
        object ToFieldType(object value, string fieldName, object row)
        {
            var text = value as string;
            if (text == null || string.IsNullOrEmpty(fieldName))
                return value;
            row = row ?? DataRows.FirstOrDefault();
            Type type = null;
            var record = row as System.Data.DataRowView;
            var dataRow = record != null ? record.Row : row as System.Data.DataRow;
            if (dataRow != null)
                type = dataRow.Table.Columns.Contains(fieldName) ? dataRow.Table.Columns[fieldName].DataType : null;
            else if (row != null && !(row is IDictionary))
            {
                var prop = TypeDescriptor.GetProperties(row).Find(fieldName, true);
                type = prop == null ? null : prop.PropertyType;
            }
            if (type == null && newRowValues != null && newRowValues[fieldName] != null)
                type = newRowValues[fieldName].GetType();
            type = type == null ? null : Nullable.GetUnderlyingType(type) ?? type;
            if (type == null || type == typeof(string) || type == typeof(object))
                return value;
            try
            {
                return type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.CurrentCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                return value;
            }
        }

        /// <summary>Gives the controls of a template the values posted for them (the template may have been built after post data was processed).</summary>
        void LoadPostedValues(Control container)
        {
            if (container == null || Page == null || !Page.IsPostBack)
                return;
            foreach (Control child in container.Controls)
            {
                var handler = child as IPostBackDataHandler;
                if (handler != null && Page.Request.Form[child.UniqueID] != null)
                    handler.LoadPostData(child.UniqueID, Page.Request.Form);
                LoadPostedValues(child);
            }
        }

        /// <summary>Gives an editor the value posted for it, when it was created after post data was processed.</summary>
        void LoadPostedValue(ASPxEdit editor)
        {
            if (Page == null || !Page.IsPostBack)
                return;
            var form = Page.Request.Form;
            if (form[editor.UniqueID] != null || editor is ASPxCheckBox)
                ((IPostBackDataHandler)editor).LoadPostData(editor.UniqueID, form);
        }

        #endregion

        #region filtering

        /// <summary>Applies the filter-row text of a column: builds its criteria (ProcessColumnAutoFilter may change it) and rebuilds FilterExpression.</summary>
        public void AutoFilterByColumn(GridViewColumn column, string value)
        {
            var dataColumn = column as GridViewDataColumn;
            if (dataColumn == null || string.IsNullOrEmpty(dataColumn.FieldName))
                return;
            string columnKey = dataColumn.Index.ToString(CultureInfo.InvariantCulture);
            CriteriaOperator criteria = string.IsNullOrEmpty(value) ? null : CreateAutoFilterCriteria(dataColumn, value);
            var args = new ASPxGridViewAutoFilterEventArgs(dataColumn, criteria, GridViewAutoFilterEventKind.CreateCriteria, value);
            if (ProcessColumnAutoFilter != null)
                ProcessColumnAutoFilter(this, args);
            if (string.IsNullOrEmpty(value))
                filterRowTexts.Remove(columnKey);
            else
                filterRowTexts[columnKey] = value;
            ViewState["ColumnCriteria" + columnKey] = CriteriaOperator.ToString(args.Criteria);
            var parts = columns.Select((c, i) => (string)ViewState["ColumnCriteria" + i.ToString(CultureInfo.InvariantCulture)])
                .Where(s => !string.IsNullOrEmpty(s)).Select(s => CriteriaOperator.Parse(s)).ToArray();
            FilterExpression = CriteriaOperator.ToString(CriteriaOperator.And(parts));
            PageIndex = 0;
        }

        CriteriaOperator CreateAutoFilterCriteria(GridViewDataColumn column, string value)
        {
            var condition = column.Settings.AutoFilterCondition != AutoFilterCondition.Default ? column.Settings.AutoFilterCondition : settings.AutoFilterCondition;
            if (condition == AutoFilterCondition.Default)
                condition = column is GridViewDataTextColumn || column.GetType() == typeof(GridViewDataColumn) ? AutoFilterCondition.BeginsWith : AutoFilterCondition.Equals;
            var property = CriteriaFactory.Property(column.FieldName);
            var operand = CriteriaFactory.Value(value);
            switch (condition)
            {
                case AutoFilterCondition.BeginsWith: return CriteriaFactory.Function("StartsWith", property, operand);
                case AutoFilterCondition.EndsWith: return CriteriaFactory.Function("EndsWith", property, operand);
                case AutoFilterCondition.Contains: return CriteriaFactory.Function("Contains", property, operand);
                case AutoFilterCondition.DoesNotContain: return CriteriaFactory.Not(CriteriaFactory.Function("Contains", property, operand));
                case AutoFilterCondition.Less: return CriteriaFactory.Binary("<", property, operand);
                case AutoFilterCondition.LessOrEqual: return CriteriaFactory.Binary("<=", property, operand);
                case AutoFilterCondition.Greater: return CriteriaFactory.Binary(">", property, operand);
                case AutoFilterCondition.GreaterOrEqual: return CriteriaFactory.Binary(">=", property, operand);
                case AutoFilterCondition.NotEqual: return CriteriaFactory.Binary("<>", property, operand);
                case AutoFilterCondition.Like: return CriteriaFactory.Binary("Like", property, operand);
                default: return CriteriaFactory.Binary("=", property, operand);
            }
        }

        public void ClearFilter()
        {
            filterRowTexts.Clear();
            for (int i = 0; i < columns.Count; i++)
                ViewState.Remove("ColumnCriteria" + i.ToString(CultureInfo.InvariantCulture));
            FilterExpression = string.Empty;
        }

        /// <summary>The header filter entries of a column: its distinct values, then what HeaderFilterFillItems adds.</summary>
        List<FilterValue> GetHeaderFilterValues(GridViewDataColumn column)
        {
            var values = new List<FilterValue> { new FilterValue("(All)", string.Empty, string.Empty) };
            foreach (var value in DataRows.Select(r => Normalize(DataHelper.GetValue(r, column.FieldName))).Distinct()
                .OrderBy(v => v, Comparer<object>.Create(CriteriaValuesComparer)))
                values.Add(new FilterValue(column.GetDisplayText(value), KeyToString(value)));
            if (HeaderFilterFillItems != null)
                HeaderFilterFillItems(this, new ASPxGridViewHeaderFilterEventArgs(column, values));
            return values;
        }

        #endregion

        #region layout

        /// <summary>The grid's layout (page, page size, filter, sorting, grouping, column order and visibility) as a string.</summary>
        public string SaveClientLayout()
        {
            var layout = new Dictionary<string, object>
            {
                { "pageIndex", PageIndex },
                { "pageSize", settingsPager.PageSize },
                { "filter", FilterExpression },
                { "columns", columns.Select(c => new object[] { c.Visible, c.VisibleIndex, c.Width.ToString(), (c as GridViewDataColumn)?.SortOrder.ToString() ?? "None", (c as GridViewDataColumn)?.SortIndex ?? -1, (c as GridViewDataColumn)?.GroupIndex ?? -1 }).ToArray() }
            };
            return new JavaScriptSerializer().Serialize(layout);
        }

        /// <summary>Restores a layout saved by SaveClientLayout; an empty or foreign string is ignored.</summary>
        public void LoadClientLayout(string layoutData)
        {
            if (string.IsNullOrEmpty(layoutData))
                return;
            Dictionary<string, object> layout;
            try
            {
                layout = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(layoutData);
            }
            catch (ArgumentException)
            {
                return;
            }
            if (layout == null)
                return;
            object value;
            if (layout.TryGetValue("pageSize", out value))
                settingsPager.PageSize = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            if (layout.TryGetValue("pageIndex", out value))
                PageIndex = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            if (layout.TryGetValue("filter", out value))
                FilterExpression = (string)value;
            if (layout.TryGetValue("columns", out value))
                ApplyColumnsState(((IEnumerable)value).Cast<object>().ToArray());
            InvalidateRows();
        }

        void ApplyColumnsState(object[] state)
        {
            if (state == null || state.Length != columns.Count)
                return;
            for (int i = 0; i < state.Length; i++)
            {
                var entry = ((IEnumerable)state[i]).Cast<object>().ToArray();
                columns[i].Visible = Convert.ToBoolean(entry[0], CultureInfo.InvariantCulture);
                columns[i].VisibleIndex = Convert.ToInt32(entry[1], CultureInfo.InvariantCulture);
                columns[i].Width = Unit.Parse(Convert.ToString(entry[2], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                var dataColumn = columns[i] as GridViewDataColumn;
                if (dataColumn != null)
                {
                    dataColumn.SortOrder = (ColumnSortOrder)Enum.Parse(typeof(ColumnSortOrder), Convert.ToString(entry[3], CultureInfo.InvariantCulture));
                    dataColumn.SortIndex = Convert.ToInt32(entry[4], CultureInfo.InvariantCulture);
                    dataColumn.GroupIndex = Convert.ToInt32(entry[5], CultureInfo.InvariantCulture);
                }
            }
        }

        void RaiseLayoutSaving()
        {
            if (ClientLayout != null)
                ClientLayout(this, new ASPxClientLayoutArgs(ClientLayoutMode.Saving, SaveClientLayout()));
        }

        #endregion

        #region state

        protected override void LoadViewState(object savedState)
        {
            var state = (object[])savedState;
            base.LoadViewState(state[0]);
            selectedKeys = new HashSet<string>((string[])state[1]);
            expandedDetailKeys = new HashSet<string>((string[])state[2]);
            toggledGroups = new HashSet<string>((string[])state[3]);
            var filterKeys = (string[])state[4];
            var filterValues = (string[])state[5];
            filterRowTexts = new Dictionary<string, string>();
            for (int i = 0; i < filterKeys.Length; i++)
                filterRowTexts[filterKeys[i]] = filterValues[i];
            columnsState = (object[])state[6];
            settingsPager.PageSize = (int)state[7];
            ApplyColumnsState(columnsState);
            ApplyClientState();
        }

        /// <summary>
        /// The row being edited and the expanded detail rows travel with the client's state, as a callback's view state is
        /// the page's; the detail rows are read with the view state too, so that a grid in a control loaded late shows
        /// them (and their controls) before the page loads.
        /// </summary>
        void ApplyClientState(Dictionary<string, object> state, bool detailRowsOnly)
        {
            object value;
            if (!detailRowsOnly && state.TryGetValue("n", out value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture) != IsNewRowEditing)
            {
                IsNewRowEditing = !IsNewRowEditing;
                ChildControlsCreated = false;
            }
            // The values InitNewRow gave the new row (simple ones), kept while it is edited.
            if (!detailRowsOnly && IsNewRowEditing && state.TryGetValue("v", out value) && value is IDictionary<string, object>)
            {
                newRowValues = new OrderedDictionary();
                foreach (var pair in (IDictionary<string, object>)value)
                    newRowValues[pair.Key] = pair.Value;
            }
            if (!detailRowsOnly && state.TryGetValue("e", out value) && (string)value != EditingKey)
            {
                EditingKey = (string)value;
                ChildControlsCreated = false;
            }
            if (state.TryGetValue("d", out value))
            {
                var posted_details = new HashSet<string>(((IEnumerable)value).Cast<object>().Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)));
                if (!posted_details.SetEquals(expandedDetailKeys))
                {
                    expandedDetailKeys = posted_details;
                    ChildControlsCreated = false;
                }
            }
        }

        /// <summary>With the view state: the client's state, and the select parameters its rows were read with (as the
        /// grid keeps the rows it showed, which a callback may have listed).</summary>
        void ApplyClientState()
        {
            string posted = Page == null || !Page.IsPostBack ? null : Page.Request.Form[UniqueID];
            if (string.IsNullOrEmpty(posted))
                return;
            try
            {
                var state = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(posted);
                ApplyClientState(state, true);
                object parameters;
                if (state.TryGetValue("p", out parameters))
                    DataHelper.LoadSelectParametersState(this, DataSourceID, parameters as string);
            }
            catch (ArgumentException)
            {
            }
        }

        protected override object SaveViewState()
        {
            return new object[]
            {
                base.SaveViewState(),
                selectedKeys.ToArray(),
                expandedDetailKeys.ToArray(),
                toggledGroups.ToArray(),
                filterRowTexts.Keys.ToArray(),
                filterRowTexts.Values.ToArray(),
                columns.Select(c => (object)new object[] { c.Visible, c.VisibleIndex, c.Width.ToString(CultureInfo.InvariantCulture), (c as GridViewDataColumn)?.SortOrder.ToString() ?? "None", (c as GridViewDataColumn)?.SortIndex ?? -1, (c as GridViewDataColumn)?.GroupIndex ?? -1 }).ToArray(),
                settingsPager.PageSize
            };
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null)
                Page.RegisterRequiresPostBack(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Page != null && !Page.IsPostBack && ClientLayout != null)
            {
                var args = new ASPxClientLayoutArgs(ClientLayoutMode.Loading, null);
                ClientLayout(this, args);
                LoadClientLayout(args.LayoutData);
            }
            // Edit forms and templates are rebuilt before the second pass of postback data, so
            // their controls receive the posted values.
            if (Page != null && Page.IsPostBack && (IsEditing || HasDataSource))
                EnsureDataHierarchy();
            // As a data-bound control does: a change of the data source (its select parameters) reads the rows again.
            var source = GetDataSourceControl();
            if (source != null)
                source.GetView(DataMember ?? string.Empty).DataSourceViewChanged += (s, a) =>
                {
                    dataRows = null;
                    InvalidateRows();
                };
        }

        /// <summary>Builds the rows again when they were built before the data source was available.</summary>
        void EnsureDataHierarchy()
        {
            if (dataRows == null && HasDataSource)
            {
                visibleRows = null;
                ChildControlsCreated = false;
            }
            EnsureChildControls();
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (string.IsNullOrEmpty(posted))
                return false;
            Dictionary<string, object> state;
            try
            {
                state = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(posted);
            }
            catch (ArgumentException)
            {
                return false;
            }
            bool changed = false;
            object value;
            if (state.TryGetValue("s", out value))
            {
                var posted_keys = new HashSet<string>(((IEnumerable)value).Cast<object>().Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)));
                if (!posted_keys.SetEquals(selectedKeys))
                {
                    selectedKeys = posted_keys;
                    ViewState["SelectionChanged"] = true;
                    changed = true;
                }
            }
            ApplyClientState(state, false);
            postedEditKey = CurrentEditKey;
            if (state.TryGetValue("r", out value) && value != null && !HasDataSource)
            {
                // The rows cached when the grid was bound, for a request that does not bind it: their fields as a table's rows.
                var table = new System.Data.DataTable();
                foreach (var field in ((IEnumerable)value).Cast<IDictionary<string, object>>().SelectMany(r => r.Keys).Distinct())
                    table.Columns.Add(field, typeof(object));
                foreach (IDictionary<string, object> row in (IEnumerable)value)
                    table.Rows.Add(table.Columns.Cast<System.Data.DataColumn>().Select(c => row.ContainsKey(c.ColumnName) ? row[c.ColumnName] : null).ToArray());
                cachedRows = table.DefaultView.Cast<object>().ToList();
                InvalidateRows();
            }
            if (state.TryGetValue("f", out value))
            {
                int focused = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                if (focused != FocusedRowIndex)
                {
                    FocusedRowIndex = focused;
                    ViewState["FocusedRowChanged"] = true;
                    changed = true;
                }
            }
            return changed;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            if (ViewState["SelectionChanged"] != null)
            {
                ViewState.Remove("SelectionChanged");
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
            }
            if (ViewState["FocusedRowChanged"] != null)
            {
                ViewState.Remove("FocusedRowChanged");
                if (FocusedRowChanged != null)
                    FocusedRowChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region commands

        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            ProcessCommand(eventArgument);
        }

        protected override void RaiseCallbackEvent(string eventArgument)
        {
            ProcessCommand(eventArgument);
        }

        /// <summary>Client script that runs a grid command by callback (or by postback when callbacks are off).</summary>
        internal string GetCommandScript(string command)
        {
            if (Page == null)
                return string.Empty;
            string arg = "'" + HttpUtility.JavaScriptStringEncode(command) + "'";
            if (!EnableCallBacks)
                return Page.ClientScript.GetPostBackEventReference(this, command);
            return GetCallbackScript(arg, ReplaceScript);
        }

        string ReplaceScript
        {
            get { return "function(r){" + ReplaceElementScript(ClientID) + EndCallbackScript(clientSideEvents.EndCallback) + "}"; }
        }

        /// <summary>Runs a command: CUSTOM|arg (client PerformCallback), CALLBACK|arg (client SendCallback), PAGE|n, SORT|column,
        /// FILTER|column, HFILTER|column|entry, STARTEDIT|row, ADDNEW, UPDATE, CANCEL, DELETE|row, CUSTOMBUTTON|id|row, EXPAND|row,
        /// COLLAPSE|row, SHOWDETAIL|row, HIDEDETAIL|row.</summary>
        void ProcessCommand(string argument)
        {
            errorText = null;
            string[] parts = (argument ?? string.Empty).Split(new[] { '|' }, 3);
            string command = parts[0];
            try
            {
                int number;
                switch (command)
                {
                    case "CUSTOM":
                        if (CustomCallback != null)
                            CustomCallback(this, new ASPxGridViewCustomCallbackEventArgs(parts.Length > 1 ? argument.Substring(7) : string.Empty));
                        break;
                    case "CALLBACK":
                        if (Callback != null)
                            Callback(this, new CallbackEventArgsBase(parts.Length > 1 ? argument.Substring(9) : string.Empty));
                        break;
                    case "PAGE":
                        if (int.TryParse(parts[1], out number) && number != PageIndex)
                        {
                            PageIndex = number;
                            if (PageIndexChanged != null)
                                PageIndexChanged(this, EventArgs.Empty);
                            RaiseLayoutSaving();
                        }
                        break;
                    case "SORT":
                        if (int.TryParse(parts[1], out number) && number >= 0 && number < columns.Count)
                        {
                            var column = columns[number] as GridViewDataColumn;
                            if (column != null)
                                SortBy(column, column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending);
                            RaiseLayoutSaving();
                        }
                        break;
                    case "FILTER":
                        if (int.TryParse(parts[1], out number) && number >= 0 && number < columns.Count)
                        {
                            string text = parts.Length > 2 ? parts[2] : null;
                            ASPxEdit editor;
                            if (text == null && filterEditors.TryGetValue(columns[number] as GridViewDataColumn ?? new GridViewDataColumn(), out editor))
                            {
                                LoadPostedValue(editor);
                                text = editor.Value == null ? string.Empty : Convert.ToString(editor.Value, CultureInfo.CurrentCulture);
                            }
                            AutoFilterByColumn(columns[number], text);
                            RaiseLayoutSaving();
                        }
                        break;
                    case "HFILTER":
                        if (int.TryParse(parts[1], out number) && number >= 0 && number < columns.Count && columns[number] is GridViewDataColumn)
                        {
                            var column = (GridViewDataColumn)columns[number];
                            int entry = int.Parse(parts[2], CultureInfo.InvariantCulture);
                            var values = GetHeaderFilterValues(column);
                            string columnKey = number.ToString(CultureInfo.InvariantCulture);
                            ViewState["ColumnCriteria" + columnKey] = entry <= 0 || entry >= values.Count || string.IsNullOrEmpty(values[entry].GetCriteria(column.FieldName)) ? null : values[entry].GetCriteria(column.FieldName);
                            var criteria = columns.Select((c, i) => (string)ViewState["ColumnCriteria" + i.ToString(CultureInfo.InvariantCulture)])
                                .Where(s => !string.IsNullOrEmpty(s)).Select(s => CriteriaOperator.Parse(s)).ToArray();
                            FilterExpression = CriteriaOperator.ToString(CriteriaOperator.And(criteria));
                            PageIndex = 0;
                            RaiseLayoutSaving();
                        }
                        break;
                    case "STARTEDIT":
                        StartEdit(int.Parse(parts[1], CultureInfo.InvariantCulture));
                        break;
                    case "ADDNEW":
                        AddNewRow();
                        break;
                    case "UPDATE":
                        UpdateEdit();
                        break;
                    case "CANCEL":
                        CancelEdit();
                        break;
                    case "DELETE":
                        DeleteRow(int.Parse(parts[1], CultureInfo.InvariantCulture));
                        break;
                    case "CUSTOMBUTTON":
                        if (CustomButtonCallback != null)
                            CustomButtonCallback(this, new ASPxGridViewCustomButtonCallbackEventArgs(parts[1], int.Parse(parts[2], CultureInfo.InvariantCulture)));
                        break;
                    case "EXPAND":
                        ExpandRow(int.Parse(parts[1], CultureInfo.InvariantCulture));
                        break;
                    case "COLLAPSE":
                        CollapseRow(int.Parse(parts[1], CultureInfo.InvariantCulture));
                        break;
                    case "SHOWDETAIL":
                        SetDetailRowExpanded(int.Parse(parts[1], CultureInfo.InvariantCulture), true);
                        break;
                    case "HIDEDETAIL":
                        SetDetailRowExpanded(int.Parse(parts[1], CultureInfo.InvariantCulture), false);
                        break;
                    case "FOCUS":
                        // The focused row arrives with the posted state; FocusedRowChanged is raised from there.
                        break;
                    case "CLEARFILTER":
                        ClearFilter();
                        break;
                }
            }
            catch (Exception ex)
            {
                var args = new ASPxGridViewCustomErrorTextEventArgs(ex, ex.Message);
                if (CustomErrorText != null)
                    CustomErrorText(this, args);
                errorText = args.ErrorText;
            }
            ChildControlsCreated = false;
        }

        #endregion

        #region find template controls

        public Control FindTitleTemplateControl(string id)
        {
            EnsureTitleContainer();
            return titleContainer == null ? null : titleContainer.FindControl(id);
        }

        public Control FindStatusBarTemplateControl(string id)
        {
            EnsureStatusBarContainer();
            return statusBarContainer == null ? null : statusBarContainer.FindControl(id);
        }

        public Control FindEditFormTemplateControl(string id)
        {
            EnsureChildControls();
            if (editFormContainer != null)
                return editFormContainer.FindControl(id);
            return editFormControl == null ? null : editFormControl.FindControl(id);
        }

        public Control FindEditRowCellTemplateControl(GridViewDataColumn column, string id)
        {
            EnsureChildControls();
            GridViewEditItemTemplateContainer container;
            return column != null && editItemContainers.TryGetValue(column, out container) ? container.FindControl(id) : null;
        }

        public Control FindRowCellTemplateControl(int visibleIndex, GridViewDataColumn column, string id)
        {
            EnsureChildControls();
            GridViewDataItemTemplateContainer container;
            if (column != null)
                return cellContainers.TryGetValue(CellKey(visibleIndex, column), out container) ? container.FindControl(id) : null;
            foreach (var pair in cellContainers.Where(p => p.Value.VisibleIndex == visibleIndex))
            {
                var found = pair.Value.FindControl(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public Control FindHeaderTemplateControl(GridViewColumn column, string id)
        {
            EnsureChildControls();
            GridViewHeaderTemplateContainer container;
            return column != null && headerContainers.TryGetValue(column, out container) ? container.FindControl(id) : null;
        }

        public Control FindDetailRowTemplateControl(int visibleIndex, string id)
        {
            EnsureChildControls();
            GridViewDetailRowTemplateContainer container;
            return detailContainers.TryGetValue(visibleIndex, out container) ? container.FindControl(id) : null;
        }

        static string CellKey(int visibleIndex, GridViewColumn column)
        {
            return visibleIndex.ToString(CultureInfo.InvariantCulture) + "_" + column.Index.ToString(CultureInfo.InvariantCulture);
        }

        void EnsureTitleContainer()
        {
            if (titleContainer == null && templates.TitlePanel != null)
            {
                titleContainer = new GridViewTitleTemplateContainer(this) { ID = "DXTitle" };
                templates.TitlePanel.InstantiateIn(titleContainer);
                Controls.Add(titleContainer);
            }
        }

        void EnsureStatusBarContainer()
        {
            if (statusBarContainer == null && templates.StatusBar != null)
            {
                statusBarContainer = new GridViewStatusBarTemplateContainer(this) { ID = "DXStatus" };
                templates.StatusBar.InstantiateIn(statusBarContainer);
                Controls.Add(statusBarContainer);
            }
        }

        #endregion

        #region control hierarchy

        protected override void CreateChildControls()
        {
            // Title and status bar containers persist across rebuilds, so values set by code stay.
            var keep = new List<Control>();
            if (titleContainer != null) keep.Add(titleContainer);
            if (statusBarContainer != null) keep.Add(statusBarContainer);
            if (editFormContainer != null && editFormContainerKey == CurrentEditKey) keep.Add(editFormContainer);
            else editFormContainer = null;
            Controls.Clear();
            foreach (var control in keep)
                Controls.Add(control);
            cellContainers.Clear();
            pageRowKeys.Clear();
            headerContainers.Clear();
            detailContainers.Clear();
            editItemContainers.Clear();
            editors.Clear();
            filterEditors.Clear();
            editFormControl = null;

            table = new Table { ID = "DXMainTable", CellSpacing = 0 };
            table.ApplyStyle(styles.Table);
            Controls.Add(table);

            var visibleColumns = VisibleColumns;
            int span = Math.Max(1, visibleColumns.Count + (settingsDetail.ShowDetailRow ? 1 : 0));
            EnsureTitleContainer();

            if (settings.ShowColumnHeaders)
                CreateHeaderRow(visibleColumns);
            if (settings.ShowFilterRow)
                CreateFilterRow(visibleColumns);
            if (IsNewRowEditing && settingsEditing.NewItemRowPosition == GridViewNewItemRowPosition.Top)
                AddEditRow(visibleColumns, span, -1, null);

            var rows = VisibleRows;
            int start = VisibleStartIndex;
            int end = settingsPager.Mode == PagerMode.ShowAllRecords || settingsPager.PageSize <= 0 ? rows.Count : Math.Min(rows.Count, start + settingsPager.PageSize);
            string editingKey = EditingKey;
            for (int i = start; i < end; i++)
            {
                var row = rows[i];
                if (row.IsGroup)
                {
                    CreateGroupRow(row, i, span);
                    continue;
                }
                bool editing = editingKey != null && RowKey(row) == editingKey;
                if (editing)
                {
                    if (settingsEditing.Mode == GridViewEditingMode.EditFormAndDisplayRow)
                        CreateDataRow(row, i, visibleColumns, (i - start) % 2 == 1);
                    AddEditRow(visibleColumns, span, i, row.Data);
                }
                else
                    CreateDataRow(row, i, visibleColumns, (i - start) % 2 == 1);
                if (settingsDetail.ShowDetailRow && templates.DetailRow != null && expandedDetailKeys.Contains(RowKey(row)))
                    CreateDetailRow(row, i, span);
            }
            if (IsNewRowEditing && settingsEditing.NewItemRowPosition == GridViewNewItemRowPosition.Bottom)
                AddEditRow(visibleColumns, span, -1, null);
            if (rows.Count == 0 && !IsNewRowEditing)
                CreateEmptyRow(span);
            if (!string.IsNullOrEmpty(errorText))
                CreateTextRow(GridViewRowType.EditingErrorRow, span, errorText, "dxgvEditingErrorRow");
            if (settings.ShowFooter && totalSummary.Count > 0)
                CreateFooterRow(visibleColumns);
            if (settingsPager.Visible && settingsPager.Mode == PagerMode.ShowPager && (PageCount > 1 || settingsPager.AlwaysShowPager))
                CreatePagerRow(span);
            EnsureStatusBarContainer();
        }

        string CurrentEditKey { get { return IsNewRowEditing ? "\u0000new" : EditingKey; } }

        void RaiseRowCreated(GridViewTableRow row)
        {
            if (HtmlRowCreated != null)
                HtmlRowCreated(this, new ASPxGridViewTableRowEventArgs(this, row));
        }

        TableRow CreateHeaderRow(List<GridViewColumn> visibleColumns)
        {
            var row = new GridViewTableRow(GridViewRowType.Header, -1, null);
            table.Rows.Add(row);
            if (settingsDetail.ShowDetailRow)
                row.Cells.Add(new TableHeaderCell());
            foreach (var column in visibleColumns)
            {
                var cell = new TableHeaderCell();
                cell.ApplyStyle(styles.Header);
                cell.ApplyStyle(column.HeaderStyle);
                if (!column.Width.IsEmpty)
                    cell.Width = column.Width;
                if (!string.IsNullOrEmpty(column.ToolTip))
                    cell.ToolTip = column.ToolTip;
                var template = column.HeaderTemplate ?? column.HeaderCaptionTemplate ?? templates.HeaderCaption ?? templates.Header;
                if (template != null)
                {
                    var container = new GridViewHeaderTemplateContainer(this, column) { ID = "DXHeader" + column.Index.ToString(CultureInfo.InvariantCulture) };
                    template.InstantiateIn(container);
                    cell.Controls.Add(container);
                    headerContainers[column] = container;
                    container.DataBind();
                    // Beside a caption template the header keeps its sort link, here just the sort glyph.
                    var sort = template == column.HeaderTemplate || template == templates.Header ? null : CreateHeaderCaption(column, string.Empty) as LiteralControl;
                    if (sort != null && sort.Text.StartsWith("<a", StringComparison.Ordinal))
                        cell.Controls.Add(sort);
                }
                else
                    cell.Controls.Add(CreateHeaderCaption(column, HttpUtility.HtmlEncode(column.DisplayCaption)));
                var dataColumn = column as GridViewDataColumn;
                if (dataColumn != null && settings.ShowHeaderFilterButton && dataColumn.Settings.AllowHeaderFilter != DefaultBoolean.False)
                    cell.Controls.Add(CreateHeaderFilter(dataColumn));
                var command = column as GridViewCommandColumn;
                if (command != null && command.NewButton.Visible)
                    cell.Controls.Add(CreateCommandLink(command, ColumnCommandButtonType.New, -1, settingsText.CommandNew, "ADDNEW"));
                row.Cells.Add(cell);
            }
            RaiseRowCreated(row);
            return row;
        }

        Control CreateHeaderCaption(GridViewColumn column, string caption)
        {
            var dataColumn = column as GridViewDataColumn;
            bool sortable = dataColumn != null && settingsBehavior.AllowSort && dataColumn.Settings.AllowSort != DefaultBoolean.False && !string.IsNullOrEmpty(dataColumn.FieldName);
            if (!sortable)
                return new LiteralControl(caption);
            string glyph = dataColumn.SortOrder == ColumnSortOrder.Ascending ? " &#9650;" : dataColumn.SortOrder == ColumnSortOrder.Descending ? " &#9660;" : string.Empty;
            return new LiteralControl("<a href=\"#\" onclick=\"" + HttpUtility.HtmlAttributeEncode(GetCommandScript("SORT|" + column.Index.ToString(CultureInfo.InvariantCulture)) + ";return false;") + "\">" + caption + glyph + "</a>");
        }

        /// <summary>
        /// The header filter is a plain select element in the header that applies its entry as soon
        /// as it changes, unlike DevExpress, which opens a popup list of values from a filter
        /// button.
        /// </summary>
        Control CreateHeaderFilter(GridViewDataColumn column)
        {
            var values = GetHeaderFilterValues(column);
            var html = new System.Text.StringBuilder();
            string script = GetCommandScript("HFILTER|" + column.Index.ToString(CultureInfo.InvariantCulture) + "|\u0001").Replace("'HFILTER|" + column.Index.ToString(CultureInfo.InvariantCulture) + "|\\u0001'", "'HFILTER|" + column.Index.ToString(CultureInfo.InvariantCulture) + "|'+this.value");
            html.Append("<select onchange=\"").Append(HttpUtility.HtmlAttributeEncode(script)).Append("\">");
            for (int i = 0; i < values.Count; i++)
                html.Append("<option value=\"").Append(i.ToString(CultureInfo.InvariantCulture)).Append("\">").Append(HttpUtility.HtmlEncode(values[i].DisplayText)).Append("</option>");
            html.Append("</select>");
            return new LiteralControl(html.ToString());
        }

        TableRow CreateFilterRow(List<GridViewColumn> visibleColumns)
        {
            var row = new GridViewTableRow(GridViewRowType.Filter, -1, null);
            table.Rows.Add(row);
            row.ApplyStyle(styles.FilterRow);
            if (settingsDetail.ShowDetailRow)
                row.Cells.Add(new TableCell());
            foreach (var column in visibleColumns)
            {
                var cell = new TableCell();
                var dataColumn = column as GridViewDataColumn;
                if (dataColumn != null && dataColumn.Settings.AllowAutoFilter != DefaultBoolean.False && !string.IsNullOrEmpty(dataColumn.FieldName))
                {
                    string columnKey = column.Index.ToString(CultureInfo.InvariantCulture);
                    var editor = new ASPxTextBox { ID = "DXFREditorcol" + columnKey, Width = Unit.Percentage(100) };
                    string text;
                    editor.Text = filterRowTexts.TryGetValue(columnKey, out text) ? text : string.Empty;
                    cell.Controls.Add(editor);
                    filterEditors[dataColumn] = editor;
                    if (AutoFilterCellEditorInitialize != null)
                        AutoFilterCellEditorInitialize(this, new ASPxGridViewEditorEventArgs(this, dataColumn, -1, null, editor, editor.Text));
                    editor.Attributes["onchange"] = GetCommandScript("FILTER|" + columnKey);
                }
                else if (column is GridViewCommandColumn && ((GridViewCommandColumn)column).ClearFilterButton.Visible)
                    cell.Controls.Add(CreateCommandLink((GridViewCommandColumn)column, ColumnCommandButtonType.ClearFilter, -1, settingsText.CommandClearFilter, "CLEARFILTER"));
                row.Cells.Add(cell);
            }
            RaiseRowCreated(row);
            return row;
        }

        TableRow CreateGroupRow(GridRow groupRow, int visibleIndex, int span)
        {
            var row = new GridViewTableRow(GridViewRowType.Group, visibleIndex, groupRow.Data);
            table.Rows.Add(row);
            row.ApplyStyle(styles.GroupRow);
            var cell = new TableCell { ColumnSpan = span };
            bool expanded = AllGroupsExpanded != toggledGroups.Contains(groupRow.GroupPath);
            cell.Style[HtmlTextWriterStyle.PaddingLeft] = (groupRow.Level * 16).ToString(CultureInfo.InvariantCulture) + "px";
            cell.Controls.Add(new LiteralControl("<a href=\"#\" onclick=\"" + HttpUtility.HtmlAttributeEncode(GetCommandScript((expanded ? "COLLAPSE|" : "EXPAND|") + visibleIndex.ToString(CultureInfo.InvariantCulture)) + ";return false;") + "\">"
                + (expanded ? "&#9660;" : "&#9658;") + "</a> " + HttpUtility.HtmlEncode(groupRow.GroupColumn.DisplayCaption + ": " + groupRow.GroupColumn.GetDisplayText(Normalize(groupRow.GroupValue)))
                + " (" + groupRow.ChildCount.ToString(CultureInfo.InvariantCulture) + ")"));
            row.Cells.Add(cell);
            RaiseRowCreated(row);
            return row;
        }

        TableRow CreateDataRow(GridRow dataRow, int visibleIndex, List<GridViewColumn> visibleColumns, bool alternating)
        {
            var row = new GridViewTableRow(GridViewRowType.Data, visibleIndex, dataRow.Data);
            table.Rows.Add(row);
            row.ApplyStyle(alternating ? styles.AlternatingRow : styles.Row);
            string key = RowKey(dataRow);
            if (key != null && selectedKeys.Contains(key))
                row.ApplyStyle(styles.SelectedRow);
            if (visibleIndex == FocusedRowIndex && settingsBehavior.AllowFocusedRow)
                row.ApplyStyle(styles.FocusedRow);
            if (key != null)
                pageRowKeys[visibleIndex.ToString(CultureInfo.InvariantCulture)] = key;
            if (settingsBehavior.AllowFocusedRow)
                row.Attributes["onclick"] = StateScript("o.f=" + visibleIndex.ToString(CultureInfo.InvariantCulture) + ";")
                    + ClientEventScript(clientSideEvents.FocusedRowChanged)
                    + (settingsBehavior.ProcessFocusedRowChangedOnServer && Page != null ? Page.ClientScript.GetPostBackEventReference(this, "FOCUS|" + visibleIndex.ToString(CultureInfo.InvariantCulture)) + ";" : string.Empty);
            // A click on a link of the row (its command buttons) does not select it.
            if (settingsBehavior.AllowSelectByRowClick && key != null)
                row.Attributes["onclick"] += "if(!event.target.closest('a'))window['" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "'].SelectRowOnPage(" + visibleIndex.ToString(CultureInfo.InvariantCulture) + ",true);";
            // The client RowClick handler runs on a click on the row, given the grid and {visibleIndex}.
            if (clientSideEvents.RowClick.Length > 0)
                row.Attributes["onclick"] += "(" + clientSideEvents.RowClick + ")(window['" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "'],{visibleIndex:" + visibleIndex.ToString(CultureInfo.InvariantCulture) + "});";
            // The client RowDblClick handler is given the row's visible index.
            if (clientSideEvents.RowDblClick.Length > 0)
                row.Attributes["ondblclick"] = "(" + clientSideEvents.RowDblClick + ")(window['" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "'],{visibleIndex:" + visibleIndex.ToString(CultureInfo.InvariantCulture) + "});";
            if (settingsDetail.ShowDetailRow)
            {
                var toggle = new TableCell();
                bool expanded = expandedDetailKeys.Contains(key ?? string.Empty);
                toggle.Controls.Add(new LiteralControl("<a href=\"#\" onclick=\"" + HttpUtility.HtmlAttributeEncode(GetCommandScript((expanded ? "HIDEDETAIL|" : "SHOWDETAIL|") + visibleIndex.ToString(CultureInfo.InvariantCulture)) + ";return false;") + "\">" + (expanded ? "&#8863;" : "&#8862;") + "</a>"));
                row.Cells.Add(toggle);
            }
            bool inlineEditing = false;
            foreach (var column in visibleColumns)
            {
                var dataColumn = column as GridViewDataColumn;
                if (dataColumn != null)
                {
                    object value = Normalize(DataHelper.GetValue(dataRow.Data, dataColumn.FieldName));
                    var cell = new GridViewTableDataCell(dataColumn, visibleIndex, value);
                    cell.ApplyStyle(styles.Cell);
                    cell.ApplyStyle(column.CellStyle);
                    var template = dataColumn.DataItemTemplate ?? templates.DataItem;
                    if (template != null)
                    {
                        var container = new GridViewDataItemTemplateContainer(this, dataRow.Data, visibleIndex, dataColumn) { ID = "cell" + CellKey(visibleIndex, column) };
                        template.InstantiateIn(container);
                        cell.Controls.Add(container);
                        cellContainers[CellKey(visibleIndex, column)] = container;
                        container.DataBind();
                    }
                    else
                        cell.Text = HttpUtility.HtmlEncode(dataColumn.GetDisplayText(value));
                    row.Cells.Add(cell);
                }
                else
                    row.Cells.Add(CreateCommandCell((GridViewCommandColumn)column, visibleIndex, key, inlineEditing));
            }
            RaiseRowCreated(row);
            return row;
        }

        TableCell CreateCommandCell(GridViewCommandColumn column, int visibleIndex, string key, bool editing)
        {
            var cell = new TableCell();
            cell.ApplyStyle(column.CellStyle);
            string index = visibleIndex.ToString(CultureInfo.InvariantCulture);
            if (column.ShowSelectCheckbox && key != null)
            {
                string script = StateScript("var k='" + HttpUtility.JavaScriptStringEncode(key) + "',i=o.s.indexOf(k);"
                    + (settingsBehavior.AllowSelectSingleRowOnly ? "if(this.checked){o.s=[k];}else if(i>=0)o.s.splice(i,1);" : "if(this.checked){if(i<0)o.s.push(k);}else if(i>=0)o.s.splice(i,1);"));
                cell.Controls.Add(new LiteralControl("<input type=\"checkbox\"" + (selectedKeys.Contains(key) ? " checked=\"checked\"" : string.Empty)
                    + " onclick=\"" + HttpUtility.HtmlAttributeEncode(script + ClientEventScript(clientSideEvents.SelectionChanged) + "event.cancelBubble=true;") + "\" />"));
            }
            if (column.EditButton.Visible)
                cell.Controls.Add(CreateCommandLink(column, ColumnCommandButtonType.Edit, visibleIndex, column.EditButton.Text ?? settingsText.CommandEdit, "STARTEDIT|" + index));
            if (column.NewButton.Visible)
                cell.Controls.Add(CreateCommandLink(column, ColumnCommandButtonType.New, visibleIndex, column.NewButton.Text ?? settingsText.CommandNew, "ADDNEW"));
            if (column.DeleteButton.Visible)
                cell.Controls.Add(CreateCommandLink(column, ColumnCommandButtonType.Delete, visibleIndex, column.DeleteButton.Text ?? settingsText.CommandDelete, "DELETE|" + index));
            foreach (var button in column.CustomButtons)
                if (button.Visibility != GridViewCustomButtonVisibility.Invisible)
                {
                    string text = HttpUtility.HtmlEncode(button.Text ?? button.ID);
                    string clientClick = clientSideEvents.CustomButtonClick;
                    string script = clientClick.Length > 0
                        ? "var e={buttonID:'" + HttpUtility.JavaScriptStringEncode(button.ID ?? string.Empty) + "',visibleIndex:" + index + ",processOnServer:" + (CustomButtonCallback != null ? "true" : "false") + "};(" + clientClick + ")(window['" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "'],e);if(e.processOnServer){" + GetCommandScript("CUSTOMBUTTON|" + button.ID + "|" + index) + "}"
                        : GetCommandScript("CUSTOMBUTTON|" + button.ID + "|" + index);
                    string content = button.Image.IsEmpty ? text : "<img src=\"" + HttpUtility.HtmlAttributeEncode(ResolveClientUrl(button.Image.Url ?? string.Empty)) + "\" alt=\"" + text + "\" />";
                    cell.Controls.Add(new LiteralControl(" <a href=\"#\" onclick=\"" + HttpUtility.HtmlAttributeEncode(script + ";return false;") + "\">" + content + "</a>"));
                }
            return cell;
        }

        Control CreateCommandLink(GridViewCommandColumn column, ColumnCommandButtonType type, int visibleIndex, string text, string command)
        {
            var args = new ASPxGridViewCommandButtonEventArgs(column, type, visibleIndex, text);
            if (CommandButtonInitialize != null)
                CommandButtonInitialize(this, args);
            if (!args.Visible)
                return new LiteralControl(string.Empty);
            if (!args.Enabled)
                return new LiteralControl(" <span class=\"dxgvCommandDisabled\">" + HttpUtility.HtmlEncode(args.Text) + "</span>");
            string confirm = type == ColumnCommandButtonType.Delete && settingsBehavior.ConfirmDelete ? "if(!confirm('" + HttpUtility.JavaScriptStringEncode(settingsText.ConfirmDelete) + "'))return false;" : string.Empty;
            return new LiteralControl(" <a href=\"#\" onclick=\"" + HttpUtility.HtmlAttributeEncode(confirm + GetCommandScript(command) + ";return false;") + "\">" + HttpUtility.HtmlEncode(args.Text) + "</a>");
        }

        void AddEditRow(List<GridViewColumn> visibleColumns, int span, int visibleIndex, object dataItem)
        {
            var values = dataItem == null ? newRowValues : null;
            if (settingsEditing.Mode == GridViewEditingMode.Inline && templates.EditForm == null)
            {
                var inline = new GridViewTableRow(GridViewRowType.InlineEdit, visibleIndex, dataItem);
                table.Rows.Add(inline);
                if (settingsDetail.ShowDetailRow)
                    inline.Cells.Add(new TableCell());
                foreach (var column in visibleColumns)
                {
                    var cell = new TableCell();
                    var dataColumn = column as GridViewDataColumn;
                    if (dataColumn != null)
                        cell.Controls.Add(CreateColumnEditor(dataColumn, visibleIndex, dataItem, values));
                    else
                    {
                        cell.Controls.Add(CreateCommandLink((GridViewCommandColumn)column, ColumnCommandButtonType.Update, visibleIndex, settingsText.CommandUpdate, "UPDATE"));
                        cell.Controls.Add(CreateCommandLink((GridViewCommandColumn)column, ColumnCommandButtonType.Cancel, visibleIndex, settingsText.CommandCancel, "CANCEL"));
                    }
                    inline.Cells.Add(cell);
                }
                RaiseRowCreated(inline);
                return;
            }

            var row = new GridViewTableRow(GridViewRowType.EditForm, visibleIndex, dataItem);
            table.Rows.Add(row);
            row.ApplyStyle(styles.EditForm);
            var formCell = new TableCell { ColumnSpan = span };
            row.Cells.Add(formCell);
            if (templates.EditForm != null)
            {
                if (editFormContainer == null)
                {
                    editFormContainer = new GridViewEditFormTemplateContainer(this, dataItem, visibleIndex) { ID = "DXEditForm" };
                    editFormContainerKey = CurrentEditKey;
                    templates.EditForm.InstantiateIn(editFormContainer);
                    Controls.Remove(editFormContainer);
                    formCell.Controls.Add(editFormContainer);
                    editFormContainer.DataBind();
                    // A grid in a control loaded late (in Page_Load) reads the posted row after the post data of its
                    // form's editors was passed over: a form built for that row gets it, for a callback from inside it.
                    if (editFormContainerKey == postedEditKey)
                        LoadPostedValues(editFormContainer);
                    if (HtmlEditFormCreated != null)
                        HtmlEditFormCreated(this, new ASPxGridViewEditFormEventArgs(editFormContainer));
                }
                else
                {
                    Controls.Remove(editFormContainer);
                    formCell.Controls.Add(editFormContainer);
                }
            }
            else
            {
                // This default edit form puts one caption and editor per table row, whereas
                // DevExpress lays out the default edit form's editors in
                // SettingsEditing.EditFormColumnCount columns.
                var form = new Table { ID = "DXEditFormTable" };
                foreach (var dataColumn in columns.OfType<GridViewDataColumn>()
                    .Where(c => !string.IsNullOrEmpty(c.FieldName) && (c.EditFormSettings.Visible == DefaultBoolean.True || (c.EditFormSettings.Visible == DefaultBoolean.Default && c.Visible)))
                    .OrderBy(c => c.EditFormSettings.VisibleIndex >= 0 ? c.EditFormSettings.VisibleIndex : c.VisibleIndex))
                {
                    var line = new TableRow();
                    line.Cells.Add(new TableCell { Text = HttpUtility.HtmlEncode((dataColumn.EditFormSettings.Caption ?? dataColumn.DisplayCaption) + ":") });
                    var editorCell = new TableCell();
                    editorCell.Controls.Add(CreateColumnEditor(dataColumn, visibleIndex, dataItem, values));
                    line.Cells.Add(editorCell);
                    form.Rows.Add(line);
                }
                var buttons = new TableRow();
                var buttonCell = new TableCell { ColumnSpan = 2 };
                buttonCell.Controls.Add(new LiteralControl("<a href=\"#\" onclick=\"" + HttpUtility.HtmlAttributeEncode(GetCommandScript("UPDATE") + ";return false;") + "\">" + HttpUtility.HtmlEncode(settingsText.CommandUpdate) + "</a> "));
                buttonCell.Controls.Add(new LiteralControl("<a href=\"#\" onclick=\"" + HttpUtility.HtmlAttributeEncode(GetCommandScript("CANCEL") + ";return false;") + "\">" + HttpUtility.HtmlEncode(settingsText.CommandCancel) + "</a>"));
                buttons.Cells.Add(buttonCell);
                form.Rows.Add(buttons);
                formCell.Controls.Add(form);
                editFormControl = form;
                if (HtmlEditFormCreated != null)
                    HtmlEditFormCreated(this, new ASPxGridViewEditFormEventArgs(form));
            }
            RaiseRowCreated(row);
        }

        /// <summary>The edit cell of a column: its EditItemTemplate, or an editor made from its PropertiesEdit.</summary>
        Control CreateColumnEditor(GridViewDataColumn column, int visibleIndex, object dataItem, OrderedDictionary values)
        {
            string columnKey = column.Index.ToString(CultureInfo.InvariantCulture);
            if (column.EditItemTemplate != null)
            {
                var container = new GridViewEditItemTemplateContainer(this, dataItem, visibleIndex, column) { ID = "DXEditItem" + columnKey };
                column.EditItemTemplate.InstantiateIn(container);
                editItemContainers[column] = container;
                container.DataBind();
                return container;
            }
            var editor = column.PropertiesEdit.CreateEditor();
            editor.ID = "DXEditor" + columnKey;
            editor.ReadOnly = column.ReadOnly;
            editor.ValidationSettings.ValidationGroup = ID + "_EditForm";
            object value = dataItem != null ? Normalize(DataHelper.GetValue(dataItem, column.FieldName)) : (values != null && values.Contains(column.FieldName) ? values[column.FieldName] : null);
            var combo = editor as ASPxComboBox;
            if (combo != null && (combo.DataSource != null || !string.IsNullOrEmpty(combo.DataSourceID)))
            {
                editor.Load += (s, e) => combo.DataBind();
            }
            editor.Value = value;
            string error;
            if (editErrors.TryGetValue(columnKey, out error))
            {
                editor.IsValid = false;
                editor.ErrorText = error;
            }
            editors[column] = editor;
            if (CellEditorInitialize != null)
                CellEditorInitialize(this, new ASPxGridViewEditorEventArgs(this, column, visibleIndex, dataItem, editor, value));
            return editor;
        }

        TableRow CreateDetailRow(GridRow dataRow, int visibleIndex, int span)
        {
            var row = new GridViewTableRow(GridViewRowType.Detail, visibleIndex, dataRow.Data);
            table.Rows.Add(row);
            row.ApplyStyle(styles.DetailRow);
            var cell = new TableCell { ColumnSpan = span };
            // A row's detail controls are kept when the grid builds its rows again, so what the page set on them stays.
            string id = "DXDetail" + visibleIndex.ToString(CultureInfo.InvariantCulture);
            GridViewDetailRowTemplateContainer container;
            bool kept = keptDetailContainers.TryGetValue(RowKey(dataRow), out container) && container.ID == id;
            if (kept)
                container.Parent.Controls.Remove(container);
            else
            {
                container = new GridViewDetailRowTemplateContainer(this, dataRow.Data, visibleIndex) { ID = id };
                templates.DetailRow.InstantiateIn(container);
                keptDetailContainers[RowKey(dataRow)] = container;
            }
            cell.Controls.Add(container);
            row.Cells.Add(cell);
            detailContainers[visibleIndex] = container;
            if (!kept)
                container.DataBind();
            RaiseRowCreated(row);
            return row;
        }

        TableRow CreateEmptyRow(int span)
        {
            var row = new GridViewTableRow(GridViewRowType.EmptyDataRow, -1, null);
            table.Rows.Add(row);
            var cell = new TableCell { ColumnSpan = span };
            if (templates.EmptyDataRow != null)
            {
                var container = new GridViewEmptyDataRowTemplateContainer(this) { ID = "DXEmpty" };
                templates.EmptyDataRow.InstantiateIn(container);
                cell.Controls.Add(container);
            }
            else
                cell.Text = HttpUtility.HtmlEncode(settingsText.EmptyDataRow);
            row.Cells.Add(cell);
            RaiseRowCreated(row);
            return row;
        }

        TableRow CreateTextRow(GridViewRowType type, int span, string text, string cssClass)
        {
            var row = new GridViewTableRow(type, -1, null) { CssClass = cssClass };
            table.Rows.Add(row);
            row.Cells.Add(new TableCell { ColumnSpan = span, Text = HttpUtility.HtmlEncode(text) });
            return row;
        }

        TableRow CreateFooterRow(List<GridViewColumn> visibleColumns)
        {
            var row = new GridViewTableRow(GridViewRowType.Footer, -1, null);
            table.Rows.Add(row);
            row.ApplyStyle(styles.Footer);
            if (settingsDetail.ShowDetailRow)
                row.Cells.Add(new TableCell());
            foreach (var column in visibleColumns)
            {
                var cell = new TableCell();
                cell.ApplyStyle(column.FooterCellStyle);
                var dataColumn = column as GridViewDataColumn;
                var texts = totalSummary.Where(s => dataColumn != null && (s.ShowInColumn ?? s.FieldName) == dataColumn.FieldName)
                    .Select(s => string.IsNullOrEmpty(s.DisplayFormat) ? s.SummaryType + "=" + DataHelper.Format(GetTotalSummaryValue(s)) : string.Format(CultureInfo.CurrentCulture, s.DisplayFormat, GetTotalSummaryValue(s)));
                cell.Text = HttpUtility.HtmlEncode(string.Join(" ", texts));
                row.Cells.Add(cell);
            }
            return row;
        }

        /// <summary>
        /// This pager shows only numbered page links with the current page bold in brackets, unlike
        /// the DevExpress pager, which also has previous and next buttons.
        /// </summary>
        TableRow CreatePagerRow(int span)
        {
            var row = new GridViewTableRow(GridViewRowType.PagerBar, -1, null);
            table.Rows.Add(row);
            row.ApplyStyle(styles.PagerBottomPanel);
            var cell = new TableCell { ColumnSpan = span };
            int current = ClampPageIndex();
            var html = new System.Text.StringBuilder();
            for (int i = 0; i < PageCount; i++)
            {
                if (i == current)
                    html.Append("<b>[").Append(i + 1).Append("]</b> ");
                else
                    html.Append("<a href=\"#\" onclick=\"").Append(HttpUtility.HtmlAttributeEncode(GetCommandScript("PAGE|" + i.ToString(CultureInfo.InvariantCulture)) + ";return false;")).Append("\">").Append(i + 1).Append("</a> ");
            }
            cell.Text = html.ToString();
            row.Cells.Add(cell);
            return row;
        }

        /// <summary>Script that edits the posted state object o (selection "s", focused row "f").</summary>
        /// <summary>Client script that runs the given client-side event handler of this grid, or nothing when none is set.</summary>
        string ClientEventScript(string handler)
        {
            return handler.Length == 0 ? string.Empty : "(" + handler + ")(window['" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "'],{});";
        }

        string StateScript(string body)
        {
            return "var h=document.getElementById('" + ClientID + "_State'),o=JSON.parse(h.value);" + body + "h.value=JSON.stringify(o);";
        }

        #endregion

        #region rendering

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            EnsureDataHierarchy();
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            EnsureChildControls();
            foreach (TableRow tableRow in table.Rows)
            {
                var row = tableRow as GridViewTableRow;
                if (row == null)
                    continue;
                if (row.RowType == GridViewRowType.Data && HtmlDataCellPrepared != null)
                    foreach (TableCell cell in row.Cells)
                    {
                        var dataCell = cell as GridViewTableDataCell;
                        if (dataCell != null)
                            HtmlDataCellPrepared(this, new ASPxGridViewTableDataCellEventArgs(this, dataCell, row.DataItem));
                    }
                if (HtmlRowPrepared != null)
                    HtmlRowPrepared(this, new ASPxGridViewTableRowEventArgs(this, row));
            }
            if (settings.ShowTitlePanel)
            {
                styles.TitlePanel.AddAttributesToRender(writer);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxgvTitlePanel");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                if (titleContainer != null)
                    titleContainer.RenderControl(writer);
                else
                    writer.WriteEncodedText(settingsText.Title ?? string.Empty);
                writer.RenderEndTag();
            }
            if (settings.ShowVerticalScrollBar || settings.ShowHorizontalScrollBar)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Overflow, "auto");
                if (settings.VerticalScrollableHeight > 0)
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Height, settings.VerticalScrollableHeight.ToString(CultureInfo.InvariantCulture) + "px");
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            table.RenderControl(writer);
            writer.RenderEndTag();
            if (settings.ShowStatusBar && statusBarContainer != null)
                statusBarContainer.RenderControl(writer);
            var state = new Dictionary<string, object> { { "s", selectedKeys.ToArray() }, { "f", FocusedRowIndex }, { "n", IsNewRowEditing }, { "e", EditingKey }, { "d", expandedDetailKeys.ToArray() }, { "p", DataHelper.SelectParametersState(this, DataSourceID) } };
            if (IsNewRowEditing && newRowValues != null)
                state["v"] = newRowValues.Cast<DictionaryEntry>().Where(v => v.Value == null || v.Value is string || v.Value.GetType().IsPrimitive)
                    .ToDictionary(v => Convert.ToString(v.Key, CultureInfo.InvariantCulture), v => v.Value);
            // As the control keeps the rows it shows (its row cache): those of a DataSource object when they fit on one page, by
            // the fields of its columns; a value of another type than a simple one as its text.
            if (string.IsNullOrEmpty(DataSourceID) && (DataSource != null || cachedRows != null) && PageCount == 1)
            {
                var fields = DataColumns.Select(c => c.FieldName).Concat(new[] { KeyFieldName }).Where(f => !string.IsNullOrEmpty(f)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                state["r"] = DataRows.Select(r => fields.ToDictionary(f => f, f =>
                {
                    object v = Normalize(DataHelper.GetValue(r, f));
                    return v == null || v is string || v is DateTime || v is decimal || v is Enum || v.GetType().IsPrimitive ? v : Convert.ToString(v, CultureInfo.InvariantCulture);
                })).ToArray();
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_State");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, new JavaScriptSerializer().Serialize(state));
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (Page == null)
                return;
            string name = HttpUtility.JavaScriptStringEncode(ClientObjectName);
            writer.Write("<script type=\"text/javascript\">" + InCallbackScript() + "window[\"" + name + "\"].PerformCallback=function(arg){"
                + GetCallbackScript("'CUSTOM|'+arg", ReplaceScript) + ";};window[\"" + name + "\"].SendCallback=function(arg){"
                + GetCallbackScript("'CALLBACK|'+arg", ReplaceScript) + ";};window[\"" + name + "\"].UpdateEdit=function(){"
                + GetCommandScript("UPDATE") + ";};window[\"" + name + "\"].CancelEdit=function(){" + GetCommandScript("CANCEL") + ";};"
                // The keys of the rows selected (the posted selection).
                + "window[\"" + name + "\"].GetSelectedKeysOnPage=function(){return JSON.parse(document.getElementById('" + ClientID + "_State').value).s;};"
                // The visible index of the focused row (-1: none) and the key of a row on the page by its visible index.
                + "window[\"" + name + "\"].GetFocusedRowIndex=function(){return JSON.parse(document.getElementById('" + ClientID + "_State').value).f;};"
                + "window[\"" + name + "\"].GetRowKey=function(i){return " + new JavaScriptSerializer().Serialize(pageRowKeys) + "[i];};"
                // Selects (with false: unselects) the row of a visible index on the page in the posted selection.
                + "window[\"" + name + "\"].SelectRowOnPage=function(i,v){var k=" + new JavaScriptSerializer().Serialize(pageRowKeys) + "[i];if(k==null)return;"
                + StateScript("var b=JSON.stringify(o.s),j=o.s.indexOf(k);if(v===false){if(j>=0)o.s.splice(j,1);}else if(" + (settingsBehavior.AllowSelectSingleRowOnly ? "true" : "false") + "){o.s=[k];}else if(j<0)o.s.push(k);")
                + (clientSideEvents.SelectionChanged.Length > 0 ? "if(JSON.stringify(o.s)!=b)" + ClientEventScript(clientSideEvents.SelectionChanged) : string.Empty)
                + "};</script>");
        }

        #endregion
    }

    /// <summary>Placed in an edit form template: renders the update or cancel command of the grid that holds it.</summary>
    public class ASPxGridViewTemplateReplacement : Control
    {
        public GridViewTemplateReplacementType ReplacementType { get; set; }

        ASPxGridView Grid
        {
            get
            {
                for (Control parent = Parent; parent != null; parent = parent.Parent)
                {
                    var container = parent as GridViewBaseTemplateContainer;
                    if (container != null)
                        return container.Grid;
                }
                return null;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            var grid = Grid;
            if (grid == null)
                return;
            switch (ReplacementType)
            {
                case GridViewTemplateReplacementType.EditFormUpdateButton:
                    writer.Write("<a href=\"#\" onclick=\"" + HttpUtility.HtmlAttributeEncode(grid.GetCommandScript("UPDATE") + ";return false;") + "\">" + HttpUtility.HtmlEncode(grid.SettingsText.CommandUpdate) + "</a>");
                    break;
                case GridViewTemplateReplacementType.EditFormCancelButton:
                    writer.Write("<a href=\"#\" onclick=\"" + HttpUtility.HtmlAttributeEncode(grid.GetCommandScript("CANCEL") + ";return false;") + "\">" + HttpUtility.HtmlEncode(grid.SettingsText.CommandCancel) + "</a>");
                    break;
            }
        }
    }
}
