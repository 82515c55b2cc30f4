// Stands in for DevExpress ASPxGridView (DevExpress.Web.ASPxGridView): columns, settings, templates
// containers, event arguments and the selection object of the grid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.XtraGrid;

namespace DevExpress.Web.ASPxClasses
{
    public enum ClientLayoutMode { Loading, Saving }

    /// <summary>A layout to save (Saving: LayoutData holds it) or to restore (Loading: the handler sets LayoutData).</summary>
    public class ASPxClientLayoutArgs : EventArgs
    {
        public ASPxClientLayoutArgs(ClientLayoutMode layoutMode, string layoutData)
        {
            LayoutMode = layoutMode;
            LayoutData = layoutData;
        }

        public ClientLayoutMode LayoutMode { get; private set; }
        public string LayoutData { get; set; }
    }

    public delegate void ASPxClientLayoutHandler(object sender, ASPxClientLayoutArgs e);
}

namespace DevExpress.Web.ASPxGridView
{
    public enum GridViewRowType { Data, Group, Preview, Detail, InlineEdit, EditForm, EditingErrorRow, Footer, GroupFooter, EmptyDataRow, Filter, Header, Title, PagerBar }
    public enum ColumnCommandButtonType { Edit, New, Delete, Select, Update, Cancel, ClearFilter, ApplyFilter, SelectCheckbox }
    public enum GridViewColumnFixedStyle { None, Left }
    public enum GridViewAutoFilterEventKind { CreateCriteria, ExtractDisplayText }
    public enum AutoFilterCondition { Default, BeginsWith, EndsWith, Contains, DoesNotContain, Equals, Less, LessOrEqual, Greater, GreaterOrEqual, NotEqual, Like }
    public enum PagerMode { ShowPager, ShowAllRecords }
    public enum GridViewEditingMode { EditForm, EditFormAndDisplayRow, Inline, PopupEditForm }
    public enum GridViewNewItemRowPosition { Top, Bottom }
    public enum GridViewCustomButtonVisibility { AllDataRows, BrowsableRow, EditableRow, FilterRow, Invisible }
    public enum GridViewTemplateReplacementType { EditFormEditors, EditFormContent, EditFormUpdateButton, EditFormCancelButton, Pager }

    // --- settings ---------------------------------------------------------------------------

    public class ASPxGridViewSettings
    {
        public ASPxGridViewSettings() { ShowColumnHeaders = true; }
        public bool ShowFilterRow { get; set; }
        public bool ShowFilterRowMenu { get; set; }
        public bool ShowGroupPanel { get; set; }
        public bool ShowPreview { get; set; }
        public bool ShowHeaderFilterButton { get; set; }
        public bool ShowTitlePanel { get; set; }
        public bool ShowFooter { get; set; }
        public bool ShowStatusBar { get; set; }
        public bool ShowFilterBar { get; set; }
        public bool ShowColumnHeaders { get; set; }
        public bool ShowVerticalScrollBar { get; set; }
        public bool ShowHorizontalScrollBar { get; set; }
        public int VerticalScrollableHeight { get; set; }
        public bool UseFixedTableLayout { get; set; }
        public AutoFilterCondition AutoFilterCondition { get; set; }
    }

    public class ASPxGridViewBehaviorSettings
    {
        public ASPxGridViewBehaviorSettings() { AllowSort = true; AllowMultiSelection = true; }
        public bool AllowSort { get; set; }
        public bool AllowFocusedRow { get; set; }
        public bool AllowSelectByRowClick { get; set; }
        public bool AllowSelectSingleRowOnly { get; set; }
        public bool AllowMultiSelection { get; set; }
        public bool AllowGroup { get; set; }
        public bool AllowDragDrop { get; set; }
        public bool AutoExpandAllGroups { get; set; }
        public bool ConfirmDelete { get; set; }
        public bool ProcessSelectionChangedOnServer { get; set; }
        public bool ProcessFocusedRowChangedOnServer { get; set; }
        public ColumnSortMode SortMode { get; set; }
    }

    public class ASPxGridViewPagerSettings
    {
        public ASPxGridViewPagerSettings() { PageSize = 10; Visible = true; }
        public int PageSize { get; set; }
        public PagerMode Mode { get; set; }
        public bool Visible { get; set; }
        public bool AlwaysShowPager { get; set; }
    }

    public class ASPxGridViewEditingSettings
    {
        public GridViewEditingMode Mode { get; set; }
        public GridViewNewItemRowPosition NewItemRowPosition { get; set; }
        public int EditFormColumnCount { get; set; }
        public Unit PopupEditFormWidth { get; set; }
        public bool PopupEditFormModal { get; set; }
    }

    public class ASPxGridViewTextSettings
    {
        public ASPxGridViewTextSettings()
        {
            CommandEdit = "Edit";
            CommandNew = "New";
            CommandDelete = "Delete";
            CommandUpdate = "Update";
            CommandCancel = "Cancel";
            CommandSelect = "Select";
            CommandClearFilter = "Clear";
            EmptyDataRow = "No data to display";
            ConfirmDelete = "Confirm Delete?";
        }

        public string Title { get; set; }
        public string CommandEdit { get; set; }
        public string CommandNew { get; set; }
        public string CommandDelete { get; set; }
        public string CommandUpdate { get; set; }
        public string CommandCancel { get; set; }
        public string CommandSelect { get; set; }
        public string CommandClearFilter { get; set; }
        public string EmptyDataRow { get; set; }
        public string ConfirmDelete { get; set; }
        public string PopupEditFormCaption { get; set; }
    }

    public class ASPxGridViewDetailSettings
    {
        public bool ShowDetailRow { get; set; }
        public bool ShowDetailButtons { get; set; }
        public bool AllowOnlyOneMasterRowExpanded { get; set; }
        public bool IsDetailGrid { get; set; }
    }

    /// <summary>
    /// Only Text is kept. The DevExpress loading panel settings also have a delay and other display
    /// options, and they are absent here.
    /// </summary>
    public class ASPxGridViewLoadingPanelSettings
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// Only Enabled and CookiesID are kept. The DevExpress cookie settings also choose which grid
    /// state goes into the cookie, such as paging and filtering, and none of that is modelled here.
    /// </summary>
    public class ASPxGridViewCookiesSettings
    {
        public bool Enabled { get; set; }
        public string CookiesID { get; set; }
    }

    public class ASPxGridViewCustomizationWindowSettings
    {
        public bool Enabled { get; set; }
    }

    public class GridViewStyles
    {
        public GridViewStyles()
        {
            Table = new AppearanceStyle();
            Header = new AppearanceStyle();
            Row = new AppearanceStyle();
            AlternatingRow = new AppearanceStyle();
            SelectedRow = new AppearanceStyle();
            FocusedRow = new AppearanceStyle();
            GroupRow = new AppearanceStyle();
            Cell = new AppearanceStyle();
            TitlePanel = new AppearanceStyle();
            FilterRow = new AppearanceStyle();
            EditForm = new AppearanceStyle();
            DetailRow = new AppearanceStyle();
            PagerBottomPanel = new AppearanceStyle();
            Footer = new AppearanceStyle();
        }

        public AppearanceStyle Table { get; private set; }
        public AppearanceStyle Header { get; private set; }
        public AppearanceStyle Row { get; private set; }
        public AppearanceStyle AlternatingRow { get; private set; }
        public AppearanceStyle SelectedRow { get; private set; }
        public AppearanceStyle FocusedRow { get; private set; }
        public AppearanceStyle GroupRow { get; private set; }
        public AppearanceStyle Cell { get; private set; }
        public AppearanceStyle TitlePanel { get; private set; }
        public AppearanceStyle FilterRow { get; private set; }
        public AppearanceStyle EditForm { get; private set; }
        public AppearanceStyle DetailRow { get; private set; }
        public AppearanceStyle PagerBottomPanel { get; private set; }
        public AppearanceStyle Footer { get; private set; }
    }

    /// <summary>Templates of the grid's parts.</summary>
    public class GridViewTemplates
    {
        /// <summary>
        /// The stub keeps only a subset of the grid's templates. DevExpress GridViewTemplates also
        /// has whole-row templates such as DataRow, PreviewRow and GroupRowContent, and they are
        /// absent here.
        /// </summary>
        [TemplateContainer(typeof(GridViewTitleTemplateContainer))]
        public ITemplate TitlePanel { get; set; }
        [TemplateContainer(typeof(GridViewEditFormTemplateContainer))]
        public ITemplate EditForm { get; set; }
        [TemplateContainer(typeof(GridViewDetailRowTemplateContainer))]
        public ITemplate DetailRow { get; set; }
        [TemplateContainer(typeof(GridViewHeaderTemplateContainer))]
        public ITemplate HeaderCaption { get; set; }
        [TemplateContainer(typeof(GridViewHeaderTemplateContainer))]
        public ITemplate Header { get; set; }
        [TemplateContainer(typeof(GridViewStatusBarTemplateContainer))]
        public ITemplate StatusBar { get; set; }
        [TemplateContainer(typeof(GridViewEmptyDataRowTemplateContainer))]
        public ITemplate EmptyDataRow { get; set; }
        [TemplateContainer(typeof(GridViewDataItemTemplateContainer))]
        public ITemplate DataItem { get; set; }
    }

    // --- columns ----------------------------------------------------------------------------

    public class GridViewDataColumnSettings
    {
        public GridViewDataColumnSettings()
        {
            AllowSort = DefaultBoolean.Default;
            AllowAutoFilter = DefaultBoolean.Default;
            AllowHeaderFilter = DefaultBoolean.Default;
        }

        public DefaultBoolean AllowSort { get; set; }
        public DefaultBoolean AllowAutoFilter { get; set; }
        public DefaultBoolean AllowHeaderFilter { get; set; }
        public DefaultBoolean AllowDragDrop { get; set; }
        public DefaultBoolean ShowFilterRowMenu { get; set; }
        public DefaultBoolean AllowGroup { get; set; }
        public AutoFilterCondition AutoFilterCondition { get; set; }
        public ColumnSortMode SortMode { get; set; }
    }

    public class GridColumnEditFormSettings
    {
        public GridColumnEditFormSettings()
        {
            Visible = DefaultBoolean.Default;
            VisibleIndex = -1;
        }

        public DefaultBoolean Visible { get; set; }
        public int VisibleIndex { get; set; }
        public int ColumnSpan { get; set; }
        public int RowSpan { get; set; }
        public string Caption { get; set; }
    }

    /// <summary>A column of the grid.</summary>
    public abstract class GridViewColumn
    {
        readonly AppearanceStyle headerStyle = new AppearanceStyle();
        readonly AppearanceStyle cellStyle = new AppearanceStyle();
        readonly AppearanceStyle footerCellStyle = new AppearanceStyle();
        string caption;

        protected GridViewColumn()
        {
            Visible = true;
            VisibleIndex = -1;
            ShowInCustomizationForm = true;
        }

        public string Name { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; }
        public Unit Width { get; set; }
        public string ToolTip { get; set; }
        public bool ShowInCustomizationForm { get; set; }
        public GridViewColumnFixedStyle FixedStyle { get; set; }
        public AppearanceStyle HeaderStyle { get { return headerStyle; } }
        public AppearanceStyle CellStyle { get { return cellStyle; } }
        public AppearanceStyle FooterCellStyle { get { return footerCellStyle; } }

        ITemplate headerTemplate;

        /// <summary>A header template given after the grid was bound shows as well: the grid builds its rows again.</summary>
        [TemplateContainer(typeof(GridViewHeaderTemplateContainer))]
        public ITemplate HeaderTemplate
        {
            get { return headerTemplate; }
            set { headerTemplate = value; if (Grid != null) Grid.OnColumnsChanged(); }
        }
        [TemplateContainer(typeof(GridViewHeaderTemplateContainer))]
        public ITemplate HeaderCaptionTemplate { get; set; }
        [TemplateContainer(typeof(GridViewFooterCellTemplateContainer))]
        public ITemplate FooterTemplate { get; set; }

        public virtual string Caption
        {
            get { return caption ?? string.Empty; }
            set { caption = value; }
        }

        /// <summary>The caption shown in the header (for data columns the field name when no caption is set).</summary>
        internal virtual string DisplayCaption { get { return Caption; } }

        public ASPxGridView Grid { get; internal set; }

        public int Index { get { return Grid == null ? -1 : Grid.Columns.IndexOf(this); } }

        public override string ToString() { return DisplayCaption; }
    }

    /// <summary>A column bound to a field of the rows.</summary>
    public class GridViewDataColumn : GridViewColumn
    {
        readonly GridViewDataColumnSettings settings = new GridViewDataColumnSettings();
        readonly GridColumnEditFormSettings editFormSettings = new GridColumnEditFormSettings();
        readonly AppearanceStyle editCellStyle = new AppearanceStyle();
        EditPropertiesBase propertiesEdit;

        public GridViewDataColumn() { GroupIndex = -1; SortIndex = -1; }
        public GridViewDataColumn(string fieldName) : this() { FieldName = fieldName; }
        public GridViewDataColumn(string fieldName, string caption) : this(fieldName) { Caption = caption; }

        public string FieldName { get; set; }
        public bool ReadOnly { get; set; }
        public ColumnSortOrder SortOrder { get; set; }
        public int SortIndex { get; set; }
        public int GroupIndex { get; set; }
        public UnboundColumnType UnboundType { get; set; }
        public string UnboundExpression { get; set; }
        public GridViewDataColumnSettings Settings { get { return settings; } }
        public GridColumnEditFormSettings EditFormSettings { get { return editFormSettings; } }
        public AppearanceStyle EditCellStyle { get { return editCellStyle; } }

        [TemplateContainer(typeof(GridViewDataItemTemplateContainer))]
        public ITemplate DataItemTemplate { get; set; }
        [TemplateContainer(typeof(GridViewEditItemTemplateContainer))]
        public ITemplate EditItemTemplate { get; set; }

        public EditPropertiesBase PropertiesEdit
        {
            get { return propertiesEdit ?? (propertiesEdit = CreateEditProperties()); }
            set { propertiesEdit = value; }
        }

        protected virtual EditPropertiesBase CreateEditProperties()
        {
            return new TextBoxProperties();
        }

        internal override string DisplayCaption
        {
            get { return string.IsNullOrEmpty(Caption) ? SplitName(FieldName ?? Name ?? string.Empty) : Caption; }
        }

        static string SplitName(string name)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && char.IsLower(name[i - 1]))
                    sb.Append(' ');
                sb.Append(name[i]);
            }
            return sb.ToString();
        }

        /// <summary>The cell text of a value, through the column's format or combo items.</summary>
        internal virtual string GetDisplayText(object value)
        {
            var combo = PropertiesEdit as ComboBoxProperties;
            if (combo != null)
                return combo.GetDisplayText(Grid, value);
            string format = PropertiesEdit.DisplayFormatString;
            if (value == null)
                return PropertiesEdit.NullText ?? string.Empty;
            if (!string.IsNullOrEmpty(format))
            {
                if (format.Contains("{0"))
                    return string.Format(CultureInfo.CurrentCulture, format, value);
                var formattable = value as IFormattable;
                if (formattable != null)
                    return formattable.ToString(format, CultureInfo.CurrentCulture);
            }
            return DataHelper.Format(value);
        }
    }

    public class GridViewDataTextColumn : GridViewDataColumn
    {
        public TextBoxProperties PropertiesTextEdit { get { return (TextBoxProperties)PropertiesEdit; } }
        protected override EditPropertiesBase CreateEditProperties() { return new TextBoxProperties(); }
    }

    public class GridViewDataMemoColumn : GridViewDataColumn
    {
        public MemoProperties PropertiesMemoEdit { get { return (MemoProperties)PropertiesEdit; } }
        protected override EditPropertiesBase CreateEditProperties() { return new MemoProperties(); }
    }

    public class GridViewDataComboBoxColumn : GridViewDataColumn
    {
        public ComboBoxProperties PropertiesComboBox { get { return (ComboBoxProperties)PropertiesEdit; } }
        protected override EditPropertiesBase CreateEditProperties() { return new ComboBoxProperties(); }
    }

    public class GridViewDataCheckColumn : GridViewDataColumn
    {
        public CheckBoxProperties PropertiesCheckEdit { get { return (CheckBoxProperties)PropertiesEdit; } }
        protected override EditPropertiesBase CreateEditProperties() { return new CheckBoxProperties(); }

        internal override string GetDisplayText(object value)
        {
            // The cell text is the ballot box character with a check for a true value and the
            // empty ballot box for anything else. The real check column shows a check box instead.
            // Null and DBNull count as unchecked. A value Convert.ToBoolean cannot read throws
            // here, for example the string "yes", which fails bool parsing.
            bool isChecked = value != null && value != DBNull.Value && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            return isChecked ? "\u2611" : "\u2610";
        }
    }

    public class GridViewDataSpinEditColumn : GridViewDataColumn
    {
        public SpinEditProperties PropertiesSpinEdit { get { return (SpinEditProperties)PropertiesEdit; } }
        protected override EditPropertiesBase CreateEditProperties() { return new SpinEditProperties(); }
    }

    public class GridViewDataDateColumn : GridViewDataColumn
    {
        public DateEditProperties PropertiesDateEdit { get { return (DateEditProperties)PropertiesEdit; } }
        protected override EditPropertiesBase CreateEditProperties() { return new DateEditProperties { DisplayFormatString = "d" }; }
    }

    /// <summary>
    /// This stub declares HyperLinkProperties in the grid namespace. DevExpress declares it with
    /// the other editor properties in DevExpress.Web.ASPxEditors, so a reference through that
    /// namespace only resolves against the real library.
    /// </summary>
    public class HyperLinkProperties : EditPropertiesBase
    {
        public string NavigateUrlFormatString { get; set; }
        public string TextField { get; set; }
        public string TextFormatString { get; set; }
        public string Target { get; set; }
    }

    public class GridViewDataHyperLinkColumn : GridViewDataColumn
    {
        public HyperLinkProperties PropertiesHyperLinkEdit { get { return (HyperLinkProperties)PropertiesEdit; } }
        protected override EditPropertiesBase CreateEditProperties() { return new HyperLinkProperties(); }
    }

    public class GridViewCommandColumnButton
    {
        readonly ImageProperties image = new ImageProperties();

        public GridViewCommandColumnButton(ColumnCommandButtonType buttonType) { ButtonType = buttonType; }

        public ColumnCommandButtonType ButtonType { get; private set; }
        public bool Visible { get; set; }
        public string Text { get; set; }
        public ImageProperties Image { get { return image; } }
    }

    public class GridViewCommandColumnCustomButton
    {
        readonly ImageProperties image = new ImageProperties();

        public GridViewCommandColumnCustomButton() { Visibility = GridViewCustomButtonVisibility.BrowsableRow; }

        public string ID { get; set; }
        public string Text { get; set; }
        public ImageProperties Image { get { return image; } }
        public GridViewCustomButtonVisibility Visibility { get; set; }
    }

    public class GridViewCommandColumnCustomButtonCollection : Collection<GridViewCommandColumnCustomButton>
    {
        public GridViewCommandColumnCustomButton this[string id]
        {
            get { return this.FirstOrDefault(b => b.ID == id); }
        }
    }

    /// <summary>A column of command buttons (edit, new, delete, select check box, custom buttons).</summary>
    public class GridViewCommandColumn : GridViewColumn
    {
        readonly GridViewCommandColumnCustomButtonCollection customButtons = new GridViewCommandColumnCustomButtonCollection();

        public GridViewCommandColumn()
        {
            EditButton = new GridViewCommandColumnButton(ColumnCommandButtonType.Edit);
            NewButton = new GridViewCommandColumnButton(ColumnCommandButtonType.New);
            DeleteButton = new GridViewCommandColumnButton(ColumnCommandButtonType.Delete);
            SelectButton = new GridViewCommandColumnButton(ColumnCommandButtonType.Select);
            UpdateButton = new GridViewCommandColumnButton(ColumnCommandButtonType.Update) { Visible = true };
            CancelButton = new GridViewCommandColumnButton(ColumnCommandButtonType.Cancel) { Visible = true };
            ClearFilterButton = new GridViewCommandColumnButton(ColumnCommandButtonType.ClearFilter);
        }

        public bool ShowSelectCheckbox { get; set; }
        public ButtonType ButtonType { get; set; }
        public GridViewCommandColumnButton EditButton { get; private set; }
        public GridViewCommandColumnButton NewButton { get; private set; }
        public GridViewCommandColumnButton DeleteButton { get; private set; }
        public GridViewCommandColumnButton SelectButton { get; private set; }
        public GridViewCommandColumnButton UpdateButton { get; private set; }
        public GridViewCommandColumnButton CancelButton { get; private set; }
        public GridViewCommandColumnButton ClearFilterButton { get; private set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewCommandColumnCustomButtonCollection CustomButtons { get { return customButtons; } }
    }

    /// <summary>The columns of a grid; the string indexer finds a column by name, field name or caption.</summary>
    public class GridViewColumnCollection : Collection<GridViewColumn>
    {
        readonly ASPxGridView grid;

        public GridViewColumnCollection(ASPxGridView grid) { this.grid = grid; }

        public GridViewColumn this[string name]
        {
            get
            {
                return this.FirstOrDefault(c => c.Name == name)
                    ?? this.OfType<GridViewDataColumn>().FirstOrDefault(c => c.FieldName == name)
                    ?? this.FirstOrDefault(c => c.Caption == name);
            }
        }

        public void AddRange(params GridViewColumn[] columns)
        {
            foreach (var column in columns)
                Add(column);
        }

        protected override void InsertItem(int index, GridViewColumn item)
        {
            item.Grid = grid;
            base.InsertItem(index, item);
            if (grid != null)
                grid.OnColumnsChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            if (grid != null)
                grid.OnColumnsChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            if (grid != null)
                grid.OnColumnsChanged();
        }
    }

    // --- summaries --------------------------------------------------------------------------

    public class ASPxSummaryItem
    {
        public ASPxSummaryItem() { }
        public ASPxSummaryItem(string fieldName, SummaryItemType summaryType) { FieldName = fieldName; SummaryType = summaryType; }
        public string FieldName { get; set; }
        public string ShowInColumn { get; set; }
        public SummaryItemType SummaryType { get; set; }
        public string DisplayFormat { get; set; }
    }

    public class ASPxSummaryItemCollection : Collection<ASPxSummaryItem>
    {
        public ASPxSummaryItem Add(SummaryItemType summaryType, string fieldName)
        {
            var item = new ASPxSummaryItem(fieldName, summaryType);
            Add(item);
            return item;
        }
    }

    // --- selection and detail rows ----------------------------------------------------------

    /// <summary>Selected rows of a grid, kept by key value (or row position when the grid has no key field).</summary>
    public class GridViewSelection
    {
        readonly ASPxGridView grid;

        internal GridViewSelection(ASPxGridView grid) { this.grid = grid; }

        public int Count { get { return grid.SelectedKeys.Count; } }

        public void SelectRow(int visibleIndex) { SetSelection(visibleIndex, true); }
        public void UnselectRow(int visibleIndex) { SetSelection(visibleIndex, false); }

        public void SetSelection(int visibleIndex, bool selected)
        {
            string key = grid.GetSelectionKey(visibleIndex);
            if (key != null)
                grid.SetSelected(key, selected);
        }

        public void SelectRowByKey(object keyValue) { SetSelectionByKey(keyValue, true); }
        public void SetSelectionByKey(object keyValue, bool selected)
        {
            if (keyValue != null)
                grid.SetSelected(ASPxGridView.KeyToString(keyValue), selected);
        }

        public bool IsRowSelected(int visibleIndex)
        {
            string key = grid.GetSelectionKey(visibleIndex);
            return key != null && grid.SelectedKeys.Contains(key);
        }

        public bool IsRowSelectedByKey(object keyValue)
        {
            return keyValue != null && grid.SelectedKeys.Contains(ASPxGridView.KeyToString(keyValue));
        }

        public void SelectAll() { grid.SelectAllRows(); }

        public void UnselectAll() { grid.ClearSelection(); }
    }

    /// <summary>Expanded detail rows of a master grid.</summary>
    public class GridViewDetailRows
    {
        readonly ASPxGridView grid;

        internal GridViewDetailRows(ASPxGridView grid) { this.grid = grid; }

        public int VisibleCount { get { return grid.ExpandedDetailKeys.Count; } }
        public bool IsVisible(int visibleIndex) { return grid.IsDetailRowExpanded(visibleIndex); }
        public void ExpandRow(int visibleIndex) { grid.SetDetailRowExpanded(visibleIndex, true); }
        public void CollapseRow(int visibleIndex) { grid.SetDetailRowExpanded(visibleIndex, false); }
    }

    /// <summary>One entry of a header filter list: its text, value or criteria query.</summary>
    public class FilterValue
    {
        public FilterValue() { }
        public FilterValue(string displayText, string value) { DisplayText = displayText; Value = value; }
        public FilterValue(string displayText, string value, string query) : this(displayText, value) { Query = query; }

        public string DisplayText { get; set; }
        public string Value { get; set; }
        public string Query { get; set; }

        /// <summary>The criteria the entry applies to the column.</summary>
        internal string GetCriteria(string fieldName)
        {
            if (!string.IsNullOrEmpty(Query))
                return Query;
            return Value == null ? "[" + fieldName + "] Is Null" : "[" + fieldName + "] = '" + Value.Replace("'", "''") + "'";
        }
    }

    // --- template containers ----------------------------------------------------------------

    public abstract class GridViewBaseTemplateContainer : Control, INamingContainer, IDataItemContainer
    {
        protected GridViewBaseTemplateContainer(ASPxGridView grid, int visibleIndex, object dataItem)
        {
            Grid = grid;
            VisibleIndex = visibleIndex;
            DataItem = dataItem;
        }

        public ASPxGridView Grid { get; private set; }
        public int VisibleIndex { get; private set; }
        public int ItemIndex { get { return VisibleIndex; } }
        public object DataItem { get; private set; }
        public int DataItemIndex { get { return VisibleIndex; } }
        public int DisplayIndex { get { return VisibleIndex; } }

        public object KeyValue
        {
            get { return Grid == null || DataItem == null || string.IsNullOrEmpty(Grid.KeyFieldName) ? null : DataHelper.GetValue(DataItem, Grid.KeyFieldName); }
        }

        /// <summary>A field value of the container's row.</summary>
        public object GetValue(string fieldName)
        {
            return DataHelper.GetValue(DataItem, fieldName);
        }
    }

    public class GridViewDataItemTemplateContainer : GridViewBaseTemplateContainer
    {
        public GridViewDataItemTemplateContainer(ASPxGridView grid, object dataItem, int visibleIndex, GridViewDataColumn column)
            : base(grid, visibleIndex, dataItem)
        {
            Column = column;
        }

        public GridViewDataColumn Column { get; private set; }

        public string Text
        {
            get { return Column == null ? string.Empty : Column.GetDisplayText(GetValue(Column.FieldName)); }
        }
    }

    public class GridViewEditItemTemplateContainer : GridViewDataItemTemplateContainer
    {
        public GridViewEditItemTemplateContainer(ASPxGridView grid, object dataItem, int visibleIndex, GridViewDataColumn column)
            : base(grid, dataItem, visibleIndex, column) { }

        public string ValidationGroup { get { return Grid.ID + "_EditForm"; } }
    }

    public class GridViewEditFormTemplateContainer : GridViewBaseTemplateContainer
    {
        public GridViewEditFormTemplateContainer(ASPxGridView grid, object dataItem, int visibleIndex)
            : base(grid, visibleIndex, dataItem) { }

        public string ValidationGroup { get { return Grid.ID + "_EditForm"; } }
        public string UpdateAction { get { return Grid.GetCommandScript("UPDATE"); } }
        public string CancelAction { get { return Grid.GetCommandScript("CANCEL"); } }
    }

    public class GridViewDetailRowTemplateContainer : GridViewBaseTemplateContainer
    {
        public GridViewDetailRowTemplateContainer(ASPxGridView grid, object dataItem, int visibleIndex)
            : base(grid, visibleIndex, dataItem) { }
    }

    public class GridViewHeaderTemplateContainer : GridViewBaseTemplateContainer
    {
        public GridViewHeaderTemplateContainer(ASPxGridView grid, GridViewColumn column)
            : base(grid, -1, null)
        {
            Column = column;
        }

        public GridViewColumn Column { get; private set; }
    }

    public class GridViewFooterCellTemplateContainer : GridViewHeaderTemplateContainer
    {
        public GridViewFooterCellTemplateContainer(ASPxGridView grid, GridViewColumn column) : base(grid, column) { }
    }

    public class GridViewTitleTemplateContainer : GridViewBaseTemplateContainer
    {
        public GridViewTitleTemplateContainer(ASPxGridView grid) : base(grid, -1, null) { }
    }

    public class GridViewStatusBarTemplateContainer : GridViewBaseTemplateContainer
    {
        public GridViewStatusBarTemplateContainer(ASPxGridView grid) : base(grid, -1, null) { }
    }

    public class GridViewEmptyDataRowTemplateContainer : GridViewBaseTemplateContainer
    {
        public GridViewEmptyDataRowTemplateContainer(ASPxGridView grid) : base(grid, -1, null) { }
    }

    // --- rendered rows ----------------------------------------------------------------------

    /// <summary>A row of the grid's table.</summary>
    public class GridViewTableRow : TableRow
    {
        internal GridViewTableRow(GridViewRowType rowType, int visibleIndex, object dataItem)
        {
            RowType = rowType;
            VisibleIndex = visibleIndex;
            DataItem = dataItem;
        }

        public GridViewRowType RowType { get; private set; }
        public int VisibleIndex { get; private set; }
        internal object DataItem { get; private set; }
    }

    /// <summary>A data cell of the grid's table.</summary>
    public class GridViewTableDataCell : TableCell
    {
        internal GridViewTableDataCell(GridViewDataColumn column, int visibleIndex, object value)
        {
            DataColumn = column;
            VisibleIndex = visibleIndex;
            CellValue = value;
        }

        public GridViewDataColumn DataColumn { get; private set; }
        public int VisibleIndex { get; private set; }
        internal object CellValue { get; private set; }
    }

    // --- event arguments --------------------------------------------------------------------

    public class ASPxGridViewCustomCallbackEventArgs : EventArgs
    {
        public ASPxGridViewCustomCallbackEventArgs(string parameters) { Parameters = parameters; }
        public string Parameters { get; private set; }
    }

    public class ASPxGridViewCustomButtonCallbackEventArgs : EventArgs
    {
        public ASPxGridViewCustomButtonCallbackEventArgs(string buttonID, int visibleIndex) { ButtonID = buttonID; VisibleIndex = visibleIndex; }
        public string ButtonID { get; private set; }
        public int VisibleIndex { get; private set; }
    }

    public abstract class ASPxGridViewItemEventArgs : EventArgs
    {
        readonly ASPxGridView grid;

        protected ASPxGridViewItemEventArgs(ASPxGridView grid, int visibleIndex, object dataItem)
        {
            this.grid = grid;
            VisibleIndex = visibleIndex;
            DataItem = dataItem;
        }

        public int VisibleIndex { get; private set; }
        internal object DataItem { get; private set; }

        public object KeyValue
        {
            get { return DataItem == null || string.IsNullOrEmpty(grid.KeyFieldName) ? null : DataHelper.GetValue(DataItem, grid.KeyFieldName); }
        }

        public object GetValue(string fieldName)
        {
            return DataHelper.GetValue(DataItem, fieldName);
        }
    }

    public class ASPxGridViewTableRowEventArgs : ASPxGridViewItemEventArgs
    {
        public ASPxGridViewTableRowEventArgs(ASPxGridView grid, GridViewTableRow row)
            : base(grid, row.VisibleIndex, row.DataItem)
        {
            Row = row;
        }

        public TableRow Row { get; private set; }
        public GridViewRowType RowType { get { return ((GridViewTableRow)Row).RowType; } }
    }

    public class ASPxGridViewTableDataCellEventArgs : ASPxGridViewItemEventArgs
    {
        public ASPxGridViewTableDataCellEventArgs(ASPxGridView grid, GridViewTableDataCell cell, object dataItem)
            : base(grid, cell.VisibleIndex, dataItem)
        {
            Cell = cell;
        }

        public TableCell Cell { get; private set; }
        public GridViewDataColumn DataColumn { get { return ((GridViewTableDataCell)Cell).DataColumn; } }
        public object CellValue { get { return ((GridViewTableDataCell)Cell).CellValue; } }
    }

    public class ASPxGridViewEditorEventArgs : ASPxGridViewItemEventArgs
    {
        public ASPxGridViewEditorEventArgs(ASPxGridView grid, GridViewDataColumn column, int visibleIndex, object dataItem, ASPxEdit editor, object value)
            : base(grid, visibleIndex, dataItem)
        {
            Column = column;
            Editor = editor;
            Value = value;
        }

        public GridViewDataColumn Column { get; private set; }
        public ASPxEdit Editor { get; private set; }
        public object Value { get; private set; }
    }

    public class ASPxGridViewCommandButtonEventArgs : EventArgs
    {
        public ASPxGridViewCommandButtonEventArgs(GridViewCommandColumn column, ColumnCommandButtonType buttonType, int visibleIndex, string text)
        {
            Column = column;
            ButtonType = buttonType;
            VisibleIndex = visibleIndex;
            Text = text;
            Visible = true;
            Enabled = true;
        }

        public GridViewCommandColumn Column { get; private set; }
        public ColumnCommandButtonType ButtonType { get; private set; }
        public int VisibleIndex { get; private set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        public string Text { get; set; }
    }

    public class ASPxGridViewEditFormEventArgs : EventArgs
    {
        public ASPxGridViewEditFormEventArgs(Control editForm) { EditForm = editForm; }
        public Control EditForm { get; private set; }
    }

    public class ASPxGridViewAutoFilterEventArgs : EventArgs
    {
        public ASPxGridViewAutoFilterEventArgs(GridViewDataColumn column, CriteriaOperator criteria, GridViewAutoFilterEventKind kind, string value)
        {
            Column = column;
            Criteria = criteria;
            Kind = kind;
            Value = value;
        }

        public GridViewDataColumn Column { get; private set; }
        public CriteriaOperator Criteria { get; set; }
        public GridViewAutoFilterEventKind Kind { get; private set; }
        public string Value { get; set; }
    }

    public class ASPxGridViewHeaderFilterEventArgs : EventArgs
    {
        public ASPxGridViewHeaderFilterEventArgs(GridViewDataColumn column, List<FilterValue> values)
        {
            Column = column;
            Values = values;
        }

        public GridViewDataColumn Column { get; private set; }
        public List<FilterValue> Values { get; private set; }
    }

    public class ASPxGridViewCustomErrorTextEventArgs : EventArgs
    {
        public ASPxGridViewCustomErrorTextEventArgs(Exception exception, string errorText)
        {
            Exception = exception;
            ErrorText = errorText;
        }

        public Exception Exception { get; private set; }
        public string ErrorText { get; set; }
    }

    public class ASPxGridViewDetailRowEventArgs : EventArgs
    {
        public ASPxGridViewDetailRowEventArgs(int visibleIndex, bool expanded)
        {
            VisibleIndex = visibleIndex;
            Expanded = expanded;
        }

        public int VisibleIndex { get; private set; }
        public bool Expanded { get; private set; }
    }

    public delegate void ASPxGridViewCustomCallbackEventHandler(object sender, ASPxGridViewCustomCallbackEventArgs e);
    public delegate void ASPxGridViewCustomButtonCallbackEventHandler(object sender, ASPxGridViewCustomButtonCallbackEventArgs e);
    public delegate void ASPxGridViewTableRowEventHandler(object sender, ASPxGridViewTableRowEventArgs e);
    public delegate void ASPxGridViewTableDataCellEventHandler(object sender, ASPxGridViewTableDataCellEventArgs e);
    public delegate void ASPxGridViewEditorEventHandler(object sender, ASPxGridViewEditorEventArgs e);
    public delegate void ASPxGridViewCommandButtonEventHandler(object sender, ASPxGridViewCommandButtonEventArgs e);
    public delegate void ASPxGridViewEditFormEventHandler(object sender, ASPxGridViewEditFormEventArgs e);
    public delegate void ASPxGridViewAutoFilterEventHandler(object sender, ASPxGridViewAutoFilterEventArgs e);
    public delegate void ASPxGridViewHeaderFilterEventHandler(object sender, ASPxGridViewHeaderFilterEventArgs e);
    public delegate void ASPxGridViewCustomErrorTextEventHandler(object sender, ASPxGridViewCustomErrorTextEventArgs e);
    public delegate void ASPxGridViewDetailRowEventHandler(object sender, ASPxGridViewDetailRowEventArgs e);
}
