// Stands in for DevExpress ASPxTreeList (DevExpress.Web.ASPxTreeList): a tree of nodes built from rows
// (KeyFieldName/ParentFieldName) or in virtual mode (VirtualModeCreateChildren/VirtualModeNodeCreating),
// rendered as an indented HTML table with expand links, selection check boxes, cell templates and inline
// editing; expanded, selected and focused nodes are kept in view state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.Data;

namespace DevExpress.Web.ASPxTreeList
{
    public enum TreeListRowKind { Data, InlineEdit, EditForm, Preview, Header, Footer, GroupFooter, Error }

    /// <summary>A node of the tree: its key, row and position.</summary>
    public class TreeListNode
    {
        readonly List<TreeListNode> childNodes = new List<TreeListNode>();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal TreeListNode(ASPxTreeList treeList, string key, object dataItem, TreeListNode parent)
        {
            TreeList = treeList;
            Key = key;
            DataItem = dataItem;
            ParentNode = parent;
            AllowSelect = true;
        }

        internal ASPxTreeList TreeList { get; private set; }
        public string Key { get; private set; }
        public object DataItem { get; internal set; }
        public TreeListNode ParentNode { get; internal set; }
        public bool AllowSelect { get; set; }
        internal bool IsLeaf { get; set; }
        internal Dictionary<string, object> Values { get { return values; } }
        internal List<TreeListNode> Children { get { return childNodes; } }

        public IList<TreeListNode> ChildNodes { get { return childNodes.AsReadOnly(); } }

        public bool HasChildren { get { return childNodes.Count > 0 || (TreeList.IsVirtualMode && !IsLeaf && ParentNode != null); } }

        public int Level
        {
            get
            {
                int level = 0;
                for (var p = ParentNode; p != null; p = p.ParentNode)
                    level++;
                return level;
            }
        }

        public bool Expanded
        {
            get { return ParentNode == null || TreeList.IsExpanded(Key); }
            set { if (ParentNode != null) TreeList.SetExpanded(this, value); }
        }

        public bool Selected
        {
            get { return ParentNode == null ? TreeList.AllNodes.Skip(1).Any() && TreeList.AllNodes.Skip(1).All(n => TreeList.IsSelected(n.Key)) : TreeList.IsSelected(Key); }
            set
            {
                if (ParentNode == null)
                {
                    foreach (var node in TreeList.AllNodes.Skip(1))
                        TreeList.SetSelected(node.Key, value);
                }
                else
                    TreeList.SetSelected(Key, value);
            }
        }

        public bool Focused { get { return TreeList.FocusedNode == this; } }

        public void Focus()
        {
            TreeList.FocusedNodeKey = Key;
        }

        /// <summary>A field value of the node (virtual-mode values first, then the row).</summary>
        public object GetValue(string fieldName)
        {
            object value;
            if (values.TryGetValue(fieldName, out value))
                return value;
            value = DataHelper.GetValue(DataItem, fieldName);
            return value == DBNull.Value ? null : value;
        }

        public object this[string fieldName] { get { return GetValue(fieldName); } }
    }

    /// <summary>Walks a start node and the nodes below it, depth first.</summary>
    public class TreeListNodeIterator
    {
        readonly TreeListNode start;
        Stack<TreeListNode> pending;

        public TreeListNodeIterator(TreeListNode startNode)
        {
            start = startNode;
            Reset();
        }

        public TreeListNode Current { get; private set; }

        /// <summary>Starts over at the start node itself (Current), as callers walk "while (it.Current != null)".</summary>
        public void Reset()
        {
            pending = new Stack<TreeListNode>();
            Current = start;
            if (start != null)
                for (int i = start.Children.Count - 1; i >= 0; i--)
                    pending.Push(start.Children[i]);
        }

        /// <summary>The next node (also kept in Current), or null after the last.</summary>
        public TreeListNode GetNext()
        {
            if (pending.Count == 0)
            {
                Current = null;
                return null;
            }
            Current = pending.Pop();
            for (int i = Current.Children.Count - 1; i >= 0; i--)
                pending.Push(Current.Children[i]);
            return Current;
        }
    }

    public class TreeListColumnSettings
    {
        public TreeListColumnSettings() { AllowSort = DefaultBoolean.Default; }
        public DefaultBoolean AllowSort { get; set; }
        public DefaultBoolean AllowDragDrop { get; set; }
    }

    public abstract class TreeListColumn
    {
        readonly AppearanceStyle headerStyle = new AppearanceStyle();
        readonly AppearanceStyle cellStyle = new AppearanceStyle();

        protected TreeListColumn() { Visible = true; VisibleIndex = -1; }

        public string Name { get; set; }
        public string Caption { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; }
        public Unit Width { get; set; }
        public string ToolTip { get; set; }
        public AppearanceStyle HeaderStyle { get { return headerStyle; } }
        public AppearanceStyle CellStyle { get { return cellStyle; } }
        public ASPxTreeList TreeList { get; internal set; }
        public int Index { get { return TreeList == null ? -1 : TreeList.Columns.IndexOf(this); } }

        internal virtual string DisplayCaption { get { return Caption ?? Name ?? string.Empty; } }
    }

    public class TreeListDataColumn : TreeListColumn
    {
        readonly TreeListColumnSettings settings = new TreeListColumnSettings();
        EditPropertiesBase propertiesEdit;

        public TreeListDataColumn() { }
        public TreeListDataColumn(string fieldName) { FieldName = fieldName; }
        public TreeListDataColumn(string fieldName, string caption) : this(fieldName) { Caption = caption; }

        public string FieldName { get; set; }
        public bool ReadOnly { get; set; }
        public DefaultBoolean AllowSort { get; set; }
        public ColumnSortOrder SortOrder { get; set; }
        public TreeListColumnSettings Settings { get { return settings; } }
        public string DisplayFormat { get; set; }

        [TemplateContainer(typeof(TreeListDataCellTemplateContainer))]
        public ITemplate DataCellTemplate { get; set; }
        [TemplateContainer(typeof(TreeListEditCellTemplateContainer))]
        public ITemplate EditCellTemplate { get; set; }

        public EditPropertiesBase PropertiesEdit
        {
            get { return propertiesEdit ?? (propertiesEdit = CreateEditProperties()); }
            set { propertiesEdit = value; }
        }

        protected virtual EditPropertiesBase CreateEditProperties() { return new TextBoxProperties(); }

        internal override string DisplayCaption { get { return Caption ?? FieldName ?? Name ?? string.Empty; } }

        internal string GetDisplayText(object value)
        {
            var combo = PropertiesEdit as ComboBoxProperties;
            if (combo != null)
                return combo.GetDisplayText(TreeList, value);
            string format = DisplayFormat ?? PropertiesEdit.DisplayFormatString;
            if (value != null && !string.IsNullOrEmpty(format))
                return format.Contains("{0") ? string.Format(CultureInfo.CurrentCulture, format, value) : (value is IFormattable ? ((IFormattable)value).ToString(format, CultureInfo.CurrentCulture) : DataHelper.Format(value));
            return DataHelper.Format(value);
        }
    }

    public class TreeListTextColumn : TreeListDataColumn
    {
        public TextBoxProperties PropertiesTextEdit { get { return (TextBoxProperties)PropertiesEdit; } }
        protected override EditPropertiesBase CreateEditProperties() { return new TextBoxProperties(); }
    }

    public class TreeListComboBoxColumn : TreeListDataColumn
    {
        public ComboBoxProperties PropertiesComboBox { get { return (ComboBoxProperties)PropertiesEdit; } }
        protected override EditPropertiesBase CreateEditProperties() { return new ComboBoxProperties(); }
    }

    public class TreeListCheckColumn : TreeListDataColumn
    {
        public CheckBoxProperties PropertiesCheckEdit { get { return (CheckBoxProperties)PropertiesEdit; } }
        protected override EditPropertiesBase CreateEditProperties() { return new CheckBoxProperties(); }
    }

    public class TreeListColumnCollection : Collection<TreeListColumn>
    {
        readonly ASPxTreeList owner;

        public TreeListColumnCollection(ASPxTreeList owner) { this.owner = owner; }

        public TreeListColumn this[string name]
        {
            get
            {
                return this.FirstOrDefault(c => c.Name == name)
                    ?? this.OfType<TreeListDataColumn>().FirstOrDefault(c => c.FieldName == name)
                    ?? this.FirstOrDefault(c => c.Caption == name);
            }
        }

        protected override void InsertItem(int index, TreeListColumn item)
        {
            item.TreeList = owner;
            base.InsertItem(index, item);
        }
    }

    public class TreeListSettings
    {
        public TreeListSettings() { ShowColumnHeaders = true; ShowTreeLines = true; }
        public bool ShowColumnHeaders { get; set; }
        /// <summary>
        /// Never read in this stub, so rows get no connecting lines. In DevExpress, true draws
        /// lines that join each node to its parent and siblings.
        /// </summary>
        public bool ShowTreeLines { get; set; }
        /// <summary>
        /// Never read in this stub, so no footer row is ever drawn. In DevExpress, true shows a
        /// footer row under the nodes.
        /// </summary>
        public bool ShowFooter { get; set; }
    }

    public class TreeListSettingsBehavior
    {
        public TreeListSettingsBehavior() { ExpandCollapseAction = true; AllowSort = true; FocusNodeOnExpandButtonClick = true; }
        public bool AllowFocusedNode { get; set; }
        public bool AllowSort { get; set; }
        public bool AllowDragDrop { get; set; }
        public bool ExpandCollapseAction { get; set; }
        public bool AutoExpandAllNodes { get; set; }
        public bool ProcessFocusedNodeChangedOnServer { get; set; }
        public bool ProcessSelectionChangedOnServer { get; set; }
        public bool FocusNodeOnExpandButtonClick { get; set; }
    }

    public class TreeListSettingsSelection
    {
        public bool Enabled { get; set; }
        /// <summary>
        /// Never read in this stub, so the header row gets no select-all check box. In DevExpress,
        /// true adds one that checks or clears every node.
        /// </summary>
        public bool AllowSelectAll { get; set; }
        /// <summary>
        /// Never read in this stub, so a node's check box changes only that node's own key in the
        /// selection. In DevExpress, recursive selection also checks or clears the node's children
        /// and updates its parents to match.
        /// </summary>
        public bool Recursive { get; set; }
    }

    public class TreeListSettingsEditing
    {
        public bool AllowNodeDragDrop { get; set; }
        /// <summary>
        /// Never read in this stub, so a delete is never confirmed. In DevExpress, true makes the
        /// delete command ask the user before the node is removed.
        /// </summary>
        public bool ConfirmDelete { get; set; }
    }

    public class TreeListStyles
    {
        public TreeListStyles()
        {
            IndentWithButton = new AppearanceStyle();
            Indent = new AppearanceStyle();
            Node = new AppearanceStyle();
            AlternatingNode = new AppearanceStyle();
            FocusedNode = new AppearanceStyle();
            SelectedNode = new AppearanceStyle();
            Header = new AppearanceStyle();
            Cell = new AppearanceStyle();
        }

        public AppearanceStyle IndentWithButton { get; private set; }
        public AppearanceStyle Indent { get; private set; }
        public AppearanceStyle Node { get; private set; }
        public AppearanceStyle AlternatingNode { get; private set; }
        public AppearanceStyle FocusedNode { get; private set; }
        public AppearanceStyle SelectedNode { get; private set; }
        public AppearanceStyle Header { get; private set; }
        public AppearanceStyle Cell { get; private set; }
    }

    // --- template containers ----------------------------------------------------------------

    public class TreeListDataCellTemplateContainer : Control, INamingContainer, IDataItemContainer
    {
        public TreeListDataCellTemplateContainer(ASPxTreeList treeList, TreeListNode node, TreeListDataColumn column)
        {
            TreeList = treeList;
            Node = node;
            Column = column;
        }

        public ASPxTreeList TreeList { get; private set; }
        internal TreeListNode Node { get; private set; }
        public TreeListDataColumn Column { get; private set; }
        public string NodeKey { get { return Node == null ? null : Node.Key; } }
        public int Level { get { return Node == null ? 0 : Node.Level; } }
        public object DataItem { get { return Node == null ? null : Node.DataItem; } }
        public object Value { get { return Node == null || Column == null ? null : Node.GetValue(Column.FieldName); } }
        public string Text { get { return Column == null ? string.Empty : Column.GetDisplayText(Value); } }
        public int DataItemIndex { get { return 0; } }
        public int DisplayIndex { get { return 0; } }

        public object GetValue(string fieldName)
        {
            return Node == null ? null : Node.GetValue(fieldName);
        }
    }

    public class TreeListEditCellTemplateContainer : TreeListDataCellTemplateContainer
    {
        public TreeListEditCellTemplateContainer(ASPxTreeList treeList, TreeListNode node, TreeListDataColumn column) : base(treeList, node, column) { }
    }

    // --- event arguments --------------------------------------------------------------------

    public class TreeListCustomCallbackEventArgs : EventArgs
    {
        public TreeListCustomCallbackEventArgs(string argument) { Argument = argument; }
        public string Argument { get; private set; }
    }

    public class TreeListCustomDataCallbackEventArgs : EventArgs
    {
        public TreeListCustomDataCallbackEventArgs(string argument) { Argument = argument; }
        public string Argument { get; private set; }
        public object Result { get; set; }
    }

    public class TreeListCustomJSPropertiesEventArgs : EventArgs
    {
        public TreeListCustomJSPropertiesEventArgs(Dictionary<string, object> properties) { Properties = properties; }
        public Dictionary<string, object> Properties { get; private set; }
    }

    public class TreeListCustomErrorTextEventArgs : EventArgs
    {
        public TreeListCustomErrorTextEventArgs(Exception exception, string errorText) { Exception = exception; ErrorText = errorText; }
        public Exception Exception { get; private set; }
        public string ErrorText { get; set; }
    }

    public class TreeListHtmlRowEventArgs : EventArgs
    {
        readonly TreeListNode node;

        public TreeListHtmlRowEventArgs(TreeListNode node, TableRow row, TreeListRowKind rowKind)
        {
            this.node = node;
            Row = row;
            RowKind = rowKind;
        }

        public TableRow Row { get; private set; }
        public TreeListRowKind RowKind { get; private set; }
        public string NodeKey { get { return node == null ? null : node.Key; } }
        public int Level { get { return node == null ? 0 : node.Level; } }
        public object GetValue(string fieldName) { return node == null ? null : node.GetValue(fieldName); }
    }

    public class TreeListHtmlDataCellEventArgs : EventArgs
    {
        readonly TreeListNode node;

        public TreeListHtmlDataCellEventArgs(TreeListNode node, TableCell cell, TreeListDataColumn column)
        {
            this.node = node;
            Cell = cell;
            Column = column;
        }

        public TableCell Cell { get; private set; }
        public TreeListDataColumn Column { get; private set; }
        public string NodeKey { get { return node.Key; } }
        public int Level { get { return node.Level; } }
        public object CellValue { get { return Column == null ? null : node.GetValue(Column.FieldName); } }
        public object GetValue(string fieldName) { return node.GetValue(fieldName); }
    }

    public class TreeListColumnEditorEventArgs : EventArgs
    {
        public TreeListColumnEditorEventArgs(TreeListDataColumn column, ASPxEdit editor, string nodeKey, object value)
        {
            Column = column;
            Editor = editor;
            NodeKey = nodeKey;
            Value = value;
        }

        public TreeListDataColumn Column { get; private set; }
        public ASPxEdit Editor { get; private set; }
        public string NodeKey { get; private set; }
        public object Value { get; private set; }
    }

    public class TreeListVirtualModeCreateChildrenEventArgs : EventArgs
    {
        public TreeListVirtualModeCreateChildrenEventArgs(object nodeObject) { NodeObject = nodeObject; }
        /// <summary>The parent's node object; null for the root level.</summary>
        public object NodeObject { get; private set; }
        /// <summary>The handler puts the child node objects here.</summary>
        public IList Children { get; set; }
    }

    public class TreeListVirtualModeNodeCreatingEventArgs : EventArgs
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public TreeListVirtualModeNodeCreatingEventArgs(object nodeObject) { NodeObject = nodeObject; }

        public object NodeObject { get; private set; }
        public object NodeKeyValue { get; set; }
        public bool IsLeaf { get; set; }
        internal Dictionary<string, object> Values { get { return values; } }

        public void SetNodeValue(string fieldName, object value)
        {
            values[fieldName] = value;
        }
    }

    public class TreeListCustomNodeSortEventArgs : EventArgs
    {
        public TreeListCustomNodeSortEventArgs(TreeListNode node1, TreeListNode node2, TreeListDataColumn column)
        {
            Node1 = node1;
            Node2 = node2;
            Column = column;
        }

        public TreeListNode Node1 { get; private set; }
        public TreeListNode Node2 { get; private set; }
        public TreeListDataColumn Column { get; private set; }
        public int Result { get; set; }
        public bool Handled { get; set; }
    }

    public class TreeListNodeDragEventArgs : CancelEventArgs
    {
        public TreeListNodeDragEventArgs(TreeListNode node, TreeListNode newParentNode)
        {
            Node = node;
            NewParentNode = newParentNode;
        }

        public TreeListNode Node { get; private set; }
        public TreeListNode NewParentNode { get; private set; }
        public bool Handled { get; set; }
    }

    public class TreeListNodeValidationEventArgs : EventArgs
    {
        readonly Dictionary<string, string> errors = new Dictionary<string, string>();

        public TreeListNodeValidationEventArgs(bool isNewNode, OrderedDictionary keys, OrderedDictionary oldValues, OrderedDictionary newValues)
        {
            IsNewNode = isNewNode;
            Keys = keys;
            OldValues = oldValues;
            NewValues = newValues;
        }

        public bool IsNewNode { get; private set; }
        public OrderedDictionary Keys { get; private set; }
        public OrderedDictionary OldValues { get; private set; }
        public OrderedDictionary NewValues { get; private set; }
        /// <summary>Errors by field name.</summary>
        public Dictionary<string, string> Errors { get { return errors; } }
        public string NodeError { get; set; }
        public bool HasErrors { get { return errors.Count > 0 || !string.IsNullOrEmpty(NodeError); } }
    }

    public delegate void TreeListCustomCallbackEventHandler(object sender, TreeListCustomCallbackEventArgs e);
    public delegate void TreeListCustomDataCallbackEventHandler(object sender, TreeListCustomDataCallbackEventArgs e);
    public delegate void TreeListCustomJSPropertiesEventHandler(object sender, TreeListCustomJSPropertiesEventArgs e);
    public delegate void TreeListCustomErrorTextEventHandler(object sender, TreeListCustomErrorTextEventArgs e);
    public delegate void TreeListHtmlRowEventHandler(object sender, TreeListHtmlRowEventArgs e);
    public delegate void TreeListHtmlDataCellEventHandler(object sender, TreeListHtmlDataCellEventArgs e);
    public delegate void TreeListColumnEditorEventHandler(object sender, TreeListColumnEditorEventArgs e);
    public delegate void TreeListVirtualModeCreateChildrenEventHandler(object sender, TreeListVirtualModeCreateChildrenEventArgs e);
    public delegate void TreeListVirtualModeNodeCreatingEventHandler(object sender, TreeListVirtualModeNodeCreatingEventArgs e);
    public delegate void TreeListCustomNodeSortEventHandler(object sender, TreeListCustomNodeSortEventArgs e);
    public delegate void TreeListNodeDragEventHandler(object sender, TreeListNodeDragEventArgs e);
    public delegate void TreeListNodeValidationEventHandler(object sender, TreeListNodeValidationEventArgs e);

    // --- the tree list ----------------------------------------------------------------------

    [ParseChildren(true), PersistChildren(false)]
    public class ASPxTreeList : ASPxDataWebControl, INamingContainer, IPostBackEventHandler, IPostBackDataHandler
    {
        readonly TreeListColumnCollection columns;
        readonly TreeListSettings settings = new TreeListSettings();
        readonly TreeListSettingsBehavior settingsBehavior = new TreeListSettingsBehavior();
        readonly TreeListSettingsSelection settingsSelection = new TreeListSettingsSelection();
        readonly TreeListSettingsEditing settingsEditing = new TreeListSettingsEditing();
        readonly TreeListStyles styles = new TreeListStyles();
        readonly ClientSideEvents clientSideEvents = new ClientSideEvents();

        HashSet<string> expandedKeys = new HashSet<string>();
        HashSet<string> collapsedKeys = new HashSet<string>();
        HashSet<string> selectedKeys = new HashSet<string>();
        TreeListNode root;
        List<object> boundRows;
        string errorText;
        string customDataResult;
        bool dataCallback;

        Table table;
        readonly Dictionary<TreeListDataColumn, Control> editCells = new Dictionary<TreeListDataColumn, Control>();

        public ASPxTreeList()
        {
            columns = new TreeListColumnCollection(this);
        }

        public event TreeListCustomCallbackEventHandler CustomCallback;
        public event TreeListCustomDataCallbackEventHandler CustomDataCallback;
        public new event TreeListCustomJSPropertiesEventHandler CustomJSProperties;
        public event TreeListCustomErrorTextEventHandler CustomErrorText;
        public event TreeListHtmlRowEventHandler HtmlRowPrepared;
        public event TreeListHtmlDataCellEventHandler HtmlDataCellPrepared;
        public event TreeListColumnEditorEventHandler CellEditorInitialize;
        public event TreeListVirtualModeCreateChildrenEventHandler VirtualModeCreateChildren;
        public event TreeListVirtualModeNodeCreatingEventHandler VirtualModeNodeCreating;
        public event TreeListCustomNodeSortEventHandler CustomNodeSort;
        public event TreeListNodeDragEventHandler ProcessDragNode;
        public event TreeListNodeValidationEventHandler NodeValidating;
        public event ASPxDataInsertingEventHandler NodeInserting;
        public event ASPxDataInsertedEventHandler NodeInserted;
        public event ASPxDataUpdatingEventHandler NodeUpdating;
        public event ASPxDataUpdatedEventHandler NodeUpdated;
        public event ASPxDataDeletingEventHandler NodeDeleting;
        public event ASPxDataDeletedEventHandler NodeDeleted;
        public event ASPxDataInitNewRowEventHandler InitNewNode;
        public event ASPxStartRowEditingEventHandler StartNodeEditing;
        public event EventHandler FocusedNodeChanged;
        public event EventHandler SelectionChanged;

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TreeListColumnCollection Columns { get { return columns; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TreeListSettings Settings { get { return settings; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TreeListSettingsBehavior SettingsBehavior { get { return settingsBehavior; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TreeListSettingsSelection SettingsSelection { get { return settingsSelection; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TreeListSettingsEditing SettingsEditing { get { return settingsEditing; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TreeListStyles Styles { get { return styles; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ClientSideEvents ClientSideEvents { get { return clientSideEvents; } }

        public string KeyFieldName
        {
            get { return (string)ViewState["KeyFieldName"] ?? string.Empty; }
            set { ViewState["KeyFieldName"] = value; }
        }

        public string ParentFieldName
        {
            get { return (string)ViewState["ParentFieldName"] ?? string.Empty; }
            set { ViewState["ParentFieldName"] = value; }
        }

        public object RootValue { get; set; }
        public string PreviewFieldName { get; set; }
        public bool AutoGenerateColumns { get; set; }
        public string Caption { get; set; }

        internal bool IsVirtualMode { get { return VirtualModeCreateChildren != null; } }

        internal string FocusedNodeKey
        {
            get { return (string)ViewState["FocusedNodeKey"]; }
            set { ViewState["FocusedNodeKey"] = value; }
        }

        public TreeListNode FocusedNode
        {
            get { string key = FocusedNodeKey; return key == null ? null : FindNodeByKeyValue(key); }
        }

        public string EditingNodeKey
        {
            get { return (string)ViewState["EditingNodeKey"]; }
            private set { ViewState["EditingNodeKey"] = value; }
        }

        public bool IsNewNodeEditing
        {
            get { object o = ViewState["IsNewNodeEditing"]; return o != null && (bool)o; }
            private set { ViewState["IsNewNodeEditing"] = value; }
        }

        public string NewNodeParentKey
        {
            get { return (string)ViewState["NewNodeParentKey"]; }
            private set { ViewState["NewNodeParentKey"] = value; }
        }

        public bool IsEditing { get { return IsNewNodeEditing || EditingNodeKey != null; } }

        public int SelectionCount { get { return AllNodes.Skip(1).Count(n => selectedKeys.Contains(n.Key)); } }

        /// <summary>The invisible root; the top-level nodes are its children.</summary>
        public TreeListNode RootNode { get { return EnsureNodes(); } }

        public IEnumerable<TreeListNode> Nodes { get { return RootNode.Children; } }

        internal IEnumerable<TreeListNode> AllNodes
        {
            get
            {
                var stack = new Stack<TreeListNode>();
                stack.Push(RootNode);
                while (stack.Count > 0)
                {
                    var node = stack.Pop();
                    yield return node;
                    for (int i = node.Children.Count - 1; i >= 0; i--)
                        stack.Push(node.Children[i]);
                }
            }
        }

        #region nodes

        protected override void PerformDataBinding(IEnumerable data)
        {
            boundRows = data.Cast<object>().ToList();
            root = null;
            ChildControlsCreated = false;
            EnsureChildControls();
        }

        public override void DataBind()
        {
            if (IsVirtualMode)
            {
                OnDataBinding(EventArgs.Empty);
                RefreshVirtualTree();
                return;
            }
            base.DataBind();
        }

        /// <summary>Removes every node (until the next DataBind).</summary>
        public void ClearNodes()
        {
            boundRows = new List<object>();
            root = null;
            selectedKeys.Clear();
            FocusedNodeKey = null;
            ChildControlsCreated = false;
        }

        /// <summary>Builds the nodes again through the virtual-mode events.</summary>
        public void RefreshVirtualTree()
        {
            root = null;
            ChildControlsCreated = false;
        }

        TreeListNode EnsureNodes()
        {
            if (root != null)
                return root;
            root = new TreeListNode(this, null, null, null);
            if (IsVirtualMode)
                CreateVirtualChildren(root, null);
            else
            {
                if (boundRows == null && HasDataSource)
                    boundRows = SelectData().Cast<object>().ToList();
                BuildBoundTree(boundRows ?? new List<object>());
            }
            SortNodes(root);
            return root;
        }

        void BuildBoundTree(List<object> rows)
        {
            var byKey = new Dictionary<string, TreeListNode>();
            var nodes = new List<KeyValuePair<TreeListNode, string>>();
            foreach (var row in rows)
            {
                string key = ASPxGridView.ASPxGridView.KeyToString(DataHelper.GetValue(row, KeyFieldName));
                if (key == null || byKey.ContainsKey(key))
                    continue;
                var node = new TreeListNode(this, key, row, null);
                byKey[key] = node;
                nodes.Add(new KeyValuePair<TreeListNode, string>(node, string.IsNullOrEmpty(ParentFieldName) ? null : ASPxGridView.ASPxGridView.KeyToString(DataHelper.GetValue(row, ParentFieldName))));
            }
            string rootValue = ASPxGridView.ASPxGridView.KeyToString(RootValue);
            foreach (var pair in nodes)
            {
                TreeListNode parent;
                if (pair.Value == null || pair.Value == rootValue || pair.Value == pair.Key.Key || !byKey.TryGetValue(pair.Value, out parent))
                    parent = root;
                Attach(pair.Key, parent);
            }
        }

        static void Attach(TreeListNode node, TreeListNode parent)
        {
            node.ParentNode = parent;
            parent.Children.Add(node);
        }

        void CreateVirtualChildren(TreeListNode parent, object nodeObject)
        {
            var args = new TreeListVirtualModeCreateChildrenEventArgs(nodeObject);
            VirtualModeCreateChildren(this, args);
            if (args.Children == null)
                return;
            foreach (object child in args.Children)
            {
                var creating = new TreeListVirtualModeNodeCreatingEventArgs(child);
                if (VirtualModeNodeCreating != null)
                    VirtualModeNodeCreating(this, creating);
                string key = ASPxGridView.ASPxGridView.KeyToString(creating.NodeKeyValue) ?? Convert.ToString(child, CultureInfo.InvariantCulture);
                var node = new TreeListNode(this, key, child, parent) { IsLeaf = creating.IsLeaf };
                foreach (var value in creating.Values)
                    node.Values[value.Key] = value.Value;
                parent.Children.Add(node);
                if (!creating.IsLeaf && IsExpanded(key))
                    CreateVirtualChildren(node, child);
            }
        }

        void SortNodes(TreeListNode node)
        {
            // Only the first column with a sort order counts in this stub, and values are compared
            // as formatted strings, so 10 sorts before 9. DevExpress sorts by several columns in
            // SortIndex order and compares the values themselves.
            var column = columns.OfType<TreeListDataColumn>().FirstOrDefault(c => c.SortOrder != ColumnSortOrder.None);
            if (column == null || node.Children.Count < 2)
                return;
            Comparison<TreeListNode> compare = (a, b) =>
            {
                if (CustomNodeSort != null)
                {
                    var args = new TreeListCustomNodeSortEventArgs(a, b, column);
                    CustomNodeSort(this, args);
                    if (args.Handled)
                        return args.Result;
                }
                return string.Compare(DataHelper.Format(a.GetValue(column.FieldName)), DataHelper.Format(b.GetValue(column.FieldName)), StringComparison.CurrentCultureIgnoreCase);
            };
            var sorted = node.Children.OrderBy(n => n, Comparer<TreeListNode>.Create(compare)).ToList();
            if (column.SortOrder == ColumnSortOrder.Descending)
                sorted.Reverse();
            node.Children.Clear();
            node.Children.AddRange(sorted);
            foreach (var child in node.Children)
                SortNodes(child);
        }

        public TreeListNode FindNodeByKeyValue(string keyValue)
        {
            return keyValue == null ? null : AllNodes.Skip(1).FirstOrDefault(n => n.Key == keyValue);
        }

        public TreeListNodeIterator CreateNodeIterator()
        {
            return new TreeListNodeIterator(RootNode);
        }

        /// <summary>Nodes shown: every node whose ancestors are all expanded, in display order.</summary>
        public List<TreeListNode> GetVisibleNodes()
        {
            var result = new List<TreeListNode>();
            AddVisible(RootNode, result);
            return result;
        }

        void AddVisible(TreeListNode node, List<TreeListNode> result)
        {
            foreach (var child in node.Children)
            {
                result.Add(child);
                if (child.Expanded)
                    AddVisible(child, result);
            }
        }

        public List<TreeListNode> GetSelectedNodes()
        {
            return AllNodes.Skip(1).Where(n => selectedKeys.Contains(n.Key)).ToList();
        }

        internal bool IsExpanded(string key)
        {
            if (key == null)
                return true;
            return settingsBehavior.AutoExpandAllNodes || ViewState["AllExpanded"] != null ? !collapsedKeys.Contains(key) : expandedKeys.Contains(key);
        }

        internal void SetExpanded(TreeListNode node, bool expanded)
        {
            if (expanded) { expandedKeys.Add(node.Key); collapsedKeys.Remove(node.Key); }
            else { expandedKeys.Remove(node.Key); collapsedKeys.Add(node.Key); }
            if (expanded && IsVirtualMode && node.Children.Count == 0 && !node.IsLeaf)
                CreateVirtualChildren(node, node.DataItem);
            ChildControlsCreated = false;
        }

        internal bool IsSelected(string key) { return selectedKeys.Contains(key); }

        internal void SetSelected(string key, bool selected)
        {
            if (selected) selectedKeys.Add(key); else selectedKeys.Remove(key);
        }

        public void ExpandAll()
        {
            ViewState["AllExpanded"] = true;
            collapsedKeys.Clear();
            if (IsVirtualMode)
                root = null;
            foreach (var node in AllNodes.Skip(1))
                expandedKeys.Add(node.Key);
            ChildControlsCreated = false;
        }

        public void CollapseAll()
        {
            ViewState.Remove("AllExpanded");
            expandedKeys.Clear();
            collapsedKeys.Clear();
            ChildControlsCreated = false;
        }

        /// <summary>Expands the nodes above the given level (level 1 shows the top nodes' children).</summary>
        public void ExpandToLevel(int level)
        {
            CollapseAll();
            foreach (var node in AllNodes.Skip(1).Where(n => n.Level <= level).ToList())
                SetExpanded(node, true);
        }

        public void UnselectAll()
        {
            selectedKeys.Clear();
        }

        #endregion

        #region editing

        public void StartEdit(string nodeKey)
        {
            var args = new ASPxStartRowEditingEventArgs(nodeKey);
            if (StartNodeEditing != null)
                StartNodeEditing(this, args);
            if (args.Cancel)
                return;
            IsNewNodeEditing = false;
            EditingNodeKey = nodeKey;
            ChildControlsCreated = false;
        }

        /// <summary>Starts editing a new node under parentNodeKey (empty for a top-level node).</summary>
        public void StartEditNewNode(string parentNodeKey)
        {
            EditingNodeKey = null;
            IsNewNodeEditing = true;
            NewNodeParentKey = parentNodeKey;
            if (!string.IsNullOrEmpty(parentNodeKey))
            {
                var parent = FindNodeByKeyValue(parentNodeKey);
                if (parent != null && !parent.Expanded)
                    SetExpanded(parent, true);
            }
            // The handler's NewValues dictionary is thrown away in this stub, so the new node's
            // editors always start empty. In DevExpress, values set in InitNewNode's e.NewValues
            // become the editors' starting values.
            if (InitNewNode != null)
                InitNewNode(this, new ASPxDataInitNewRowEventArgs(new OrderedDictionary()));
            ChildControlsCreated = false;
        }

        public void CancelEdit()
        {
            EditingNodeKey = null;
            IsNewNodeEditing = false;
            NewNodeParentKey = null;
            ChildControlsCreated = false;
        }

        public void UpdateEdit()
        {
            if (!IsEditing)
                return;
            EnsureChildControls();
            bool isNew = IsNewNodeEditing;
            var node = isNew ? null : FindNodeByKeyValue(EditingNodeKey);
            var keys = new OrderedDictionary();
            var oldValues = new OrderedDictionary();
            var newValues = new OrderedDictionary();
            if (node != null)
            {
                keys[KeyFieldName] = node.Key;
                foreach (var column in columns.OfType<TreeListDataColumn>().Where(c => !string.IsNullOrEmpty(c.FieldName)))
                    oldValues[column.FieldName] = node.GetValue(column.FieldName);
            }
            else if (!string.IsNullOrEmpty(ParentFieldName))
            {
                // The parent's own key value (as its data holds it), or null for a top-level node.
                var parent = string.IsNullOrEmpty(NewNodeParentKey) ? null : FindNodeByKeyValue(NewNodeParentKey);
                newValues[ParentFieldName] = parent == null || parent.DataItem == null ? null : DataHelper.GetValue(parent.DataItem, KeyFieldName);
            }
            foreach (var pair in editCells)
            {
                var editor = pair.Value as ASPxEdit;
                if (editor != null)
                {
                    if (Page != null && Page.IsPostBack && Page.Request.Form[editor.UniqueID] != null)
                        ((IPostBackDataHandler)editor).LoadPostData(editor.UniqueID, Page.Request.Form);
                    newValues[pair.Key.FieldName] = editor.Value;
                }
                else
                {
                    var bindable = pair.Key.EditCellTemplate as IBindableTemplate;
                    if (bindable != null)
                        foreach (DictionaryEntry entry in bindable.ExtractValues(pair.Value))
                            newValues[entry.Key] = entry.Value;
                }
            }
            var validation = new TreeListNodeValidationEventArgs(isNew, keys, oldValues, newValues);
            if (NodeValidating != null)
                NodeValidating(this, validation);
            if (validation.HasErrors)
            {
                errorText = validation.NodeError ?? string.Join("; ", validation.Errors.Values);
                return;
            }
            var source = GetDataSourceControl();
            if (isNew)
            {
                var args = new ASPxDataInsertingEventArgs(newValues);
                if (NodeInserting != null)
                    NodeInserting(this, args);
                if (args.Cancel)
                    return;
                Change(source, (view, done) => view.Insert(newValues, done), (affected, ex) =>
                {
                    var done = new ASPxDataInsertedEventArgs(affected, ex, newValues);
                    if (NodeInserted != null) NodeInserted(this, done);
                    return Finish(ex, done.ExceptionHandled);
                });
            }
            else
            {
                var args = new ASPxDataUpdatingEventArgs(keys, oldValues, newValues);
                if (NodeUpdating != null)
                    NodeUpdating(this, args);
                if (args.Cancel)
                    return;
                Change(source, (view, done) => view.Update(keys, newValues, oldValues, done), (affected, ex) =>
                {
                    var done = new ASPxDataUpdatedEventArgs(affected, ex, keys, oldValues, newValues);
                    if (NodeUpdated != null) NodeUpdated(this, done);
                    return Finish(ex, done.ExceptionHandled);
                });
            }
        }

        public void DeleteNode(string nodeKey)
        {
            var node = FindNodeByKeyValue(nodeKey);
            if (node == null)
                return;
            var keys = new OrderedDictionary { { KeyFieldName, node.Key } };
            var values = new OrderedDictionary();
            foreach (var column in columns.OfType<TreeListDataColumn>().Where(c => !string.IsNullOrEmpty(c.FieldName)))
                values[column.FieldName] = node.GetValue(column.FieldName);
            var args = new ASPxDataDeletingEventArgs(keys, values);
            if (NodeDeleting != null)
                NodeDeleting(this, args);
            if (args.Cancel)
                return;
            Change(GetDataSourceControl(), (view, done) => view.Delete(keys, values, done), (affected, ex) =>
            {
                var done = new ASPxDataDeletedEventArgs(affected, ex, keys, values);
                if (NodeDeleted != null) NodeDeleted(this, done);
                return Finish(ex, done.ExceptionHandled);
            });
        }

        /// <summary>
        /// Runs the change on the data source control's view. Without one the change fails as DevExpress's does: the
        /// Node*ed handler is given the exception and may mark it handled (the nodes then come from the code's own lists).
        /// </summary>
        void Change(IDataSource source, Action<DataSourceView, DataSourceViewOperationCallback> operation, DataSourceViewOperationCallback done)
        {
            if (source != null)
            {
                operation(source.GetView(DataMember), done);
                return;
            }
            var exception = new NotSupportedException("The tree list '" + ID + "' has no data source control to change nodes; handle the event and set e.Cancel.");
            if (!done(0, exception))
                throw exception;
        }

        bool Finish(Exception exception, bool handled)
        {
            if (exception != null && !handled)
                return false;
            if (exception == null || handled)
                CancelEdit();
            boundRows = null;
            root = null;
            ChildControlsCreated = false;
            return true;
        }

        #endregion

        #region templates

        /// <summary>A control of the edit cell template of a column in the node being edited.</summary>
        public Control FindInlineEditCellTemplateControl(TreeListDataColumn column, string id)
        {
            EnsureChildControls();
            Control cell;
            return column != null && editCells.TryGetValue(column, out cell) ? (cell.ID == id ? cell : cell.FindControl(id)) : null;
        }

        #endregion

        #region state and commands

        protected override object SaveViewState()
        {
            return new object[] { base.SaveViewState(), expandedKeys.ToArray(), collapsedKeys.ToArray(), selectedKeys.ToArray() };
        }

        protected override void LoadViewState(object savedState)
        {
            var state = (object[])savedState;
            base.LoadViewState(state[0]);
            expandedKeys = new HashSet<string>((string[])state[1]);
            collapsedKeys = new HashSet<string>((string[])state[2]);
            selectedKeys = new HashSet<string>((string[])state[3]);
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
            // A tree added with its page's Load gets its posted state only after every control has loaded; it takes it
            // now, so a control loading after it (a grid selecting its rows for the focused node) sees the focus.
            if (Page != null && Page.IsPostBack)
                LoadPostedState(Page.Request.Form[UniqueID]);
            if (Page != null && Page.IsPostBack && IsEditing)
                EnsureDataHierarchy();
        }

        /// <summary>Builds the nodes again when they were built before the data source was available.</summary>
        void EnsureDataHierarchy()
        {
            if (boundRows == null && HasDataSource && !IsVirtualMode)
            {
                root = null;
                ChildControlsCreated = false;
            }
            EnsureChildControls();
        }

        bool postedStateLoaded, postedStateChanged;

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            return LoadPostedState(postCollection[postDataKey]);
        }

        bool LoadPostedState(string posted)
        {
            if (postedStateLoaded)
                return postedStateChanged;
            postedStateLoaded = true;
            if (string.IsNullOrEmpty(posted))
                return false;
            var state = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(posted);
            bool changed = false;
            object value;
            if (state.TryGetValue("s", out value))
            {
                var keys = new HashSet<string>(((IEnumerable)value).Cast<object>().Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)));
                if (!keys.SetEquals(selectedKeys))
                {
                    selectedKeys = keys;
                    ViewState["SelectionChanged"] = true;
                    changed = true;
                }
            }
            // The node being edited travels with the client's state, as a callback's view state is the page's.
            if (state.TryGetValue("n", out value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture) != IsNewNodeEditing)
            {
                IsNewNodeEditing = !IsNewNodeEditing;
                NewNodeParentKey = state.TryGetValue("p", out value) ? (string)value : null;
                ChildControlsCreated = false;
            }
            if (state.TryGetValue("e", out value) && (string)value != EditingNodeKey)
            {
                EditingNodeKey = (string)value;
                ChildControlsCreated = false;
            }
            if (state.TryGetValue("f", out value) && value != null && (string)value != FocusedNodeKey)
            {
                FocusedNodeKey = (string)value;
                ViewState["FocusedNodeChanged"] = true;
                changed = true;
            }
            postedStateChanged = changed;
            return changed;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            if (ViewState["SelectionChanged"] != null)
            {
                ViewState.Remove("SelectionChanged");
                if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
            }
            if (ViewState["FocusedNodeChanged"] != null)
            {
                ViewState.Remove("FocusedNodeChanged");
                if (FocusedNodeChanged != null) FocusedNodeChanged(this, EventArgs.Empty);
            }
        }

        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            ProcessCommand(eventArgument);
        }

        protected override void RaiseCallbackEvent(string eventArgument)
        {
            ProcessCommand(eventArgument);
        }

        protected override string GetCallbackResult()
        {
            return dataCallback ? customDataResult ?? string.Empty : base.GetCallbackResult();
        }

        string GetCommandScript(string command)
        {
            if (Page == null)
                return string.Empty;
            if (!EnableCallBacks)
                return Page.ClientScript.GetPostBackEventReference(this, command);
            return GetCallbackScript("'" + HttpUtility.JavaScriptStringEncode(command) + "'", ReplaceScript);
        }

        /// <summary>The tree's callback result replaces it; then the client EndCallback handler runs (given the new client object).</summary>
        string ReplaceScript
        {
            get { return "function(r){" + ReplaceElementScript(ClientID) + EndCallbackScript(clientSideEvents.EndCallback) + "}"; }
        }

        /// <summary>Commands: CUSTOM|arg, DATA|arg, EXPAND|key, COLLAPSE|key, FOCUS|key, STARTEDIT|key, NEWNODE|parentKey, UPDATE, CANCEL, DELETE|key, DRAG|key|newParentKey, SORT|column.</summary>
        void ProcessCommand(string argument)
        {
            errorText = null;
            string[] parts = (argument ?? string.Empty).Split(new[] { '|' }, 3);
            try
            {
                switch (parts[0])
                {
                    case "CUSTOM":
                        if (CustomCallback != null)
                            CustomCallback(this, new TreeListCustomCallbackEventArgs(argument.Length > 7 ? argument.Substring(7) : string.Empty));
                        break;
                    case "DATA":
                        dataCallback = true;
                        var data = new TreeListCustomDataCallbackEventArgs(argument.Length > 5 ? argument.Substring(5) : string.Empty);
                        if (CustomDataCallback != null)
                            CustomDataCallback(this, data);
                        customDataResult = data.Result == null ? null : Convert.ToString(data.Result, CultureInfo.InvariantCulture);
                        break;
                    case "EXPAND":
                    case "COLLAPSE":
                        var node = FindNodeByKeyValue(parts[1]);
                        if (node != null)
                            SetExpanded(node, parts[0] == "EXPAND");
                        break;
                    case "FOCUS":
                        if (FocusedNodeKey != parts[1])
                        {
                            FocusedNodeKey = parts[1];
                            if (FocusedNodeChanged != null) FocusedNodeChanged(this, EventArgs.Empty);
                        }
                        break;
                    case "STARTEDIT": StartEdit(parts[1]); break;
                    case "NEWNODE": StartEditNewNode(parts.Length > 1 ? parts[1] : string.Empty); break;
                    case "UPDATE": UpdateEdit(); break;
                    case "CANCEL": CancelEdit(); break;
                    case "DELETE": DeleteNode(parts[1]); break;
                    case "DRAG":
                        var dragged = FindNodeByKeyValue(parts[1]);
                        var target = FindNodeByKeyValue(parts[2]);
                        if (dragged != null && ProcessDragNode != null)
                            ProcessDragNode(this, new TreeListNodeDragEventArgs(dragged, target ?? RootNode));
                        root = null;
                        break;
                    case "SORT":
                        int index;
                        if (int.TryParse(parts[1], out index) && index >= 0 && index < columns.Count && columns[index] is TreeListDataColumn)
                        {
                            var column = (TreeListDataColumn)columns[index];
                            foreach (var other in columns.OfType<TreeListDataColumn>().Where(c => c != column))
                                other.SortOrder = ColumnSortOrder.None;
                            column.SortOrder = column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
                            root = null;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                var args = new TreeListCustomErrorTextEventArgs(ex, ex.Message);
                if (CustomErrorText != null)
                    CustomErrorText(this, args);
                errorText = args.ErrorText;
            }
            ChildControlsCreated = false;
        }

        #endregion

        #region rendering

        List<TreeListColumn> VisibleColumns
        {
            get
            {
                return columns.Select((c, i) => new { c, i }).Where(x => x.c.Visible)
                    .OrderBy(x => x.c.VisibleIndex < 0 ? int.MaxValue : x.c.VisibleIndex).ThenBy(x => x.i).Select(x => x.c).ToList();
            }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            editCells.Clear();
            table = new Table { ID = "DXMainTable", CellSpacing = 0 };
            Controls.Add(table);
            // The node being edited shows, under its parents expanded (a callback's view state is the page's, without the
            // nodes expanded by earlier callbacks).
            var edited = IsNewNodeEditing ? null : FindNodeByKeyValue(EditingNodeKey);
            for (var parent = edited == null ? null : edited.ParentNode; parent != null; parent = parent.ParentNode)
                if (!parent.Expanded)
                    parent.Expanded = true;
            var visibleColumns = VisibleColumns;
            var visibleNodes = GetVisibleNodes();
            MaxVisibleLevel = visibleNodes.Count == 0 ? 1 : visibleNodes.Max(n => n.Level);
            if (settings.ShowColumnHeaders)
            {
                var header = new TableRow();
                table.Rows.Add(header);
                header.Cells.Add(new TableHeaderCell { ColumnSpan = MaxVisibleLevel });
                foreach (var column in visibleColumns)
                {
                    var cell = new TableHeaderCell();
                    cell.ApplyStyle(styles.Header);
                    cell.ApplyStyle(column.HeaderStyle);
                    var dataColumn = column as TreeListDataColumn;
                    string caption = HttpUtility.HtmlEncode(column.DisplayCaption);
                    if (dataColumn != null && settingsBehavior.AllowSort && dataColumn.AllowSort != DefaultBoolean.False && dataColumn.Settings.AllowSort != DefaultBoolean.False)
                        cell.Text = "<a href=\"#\" onclick=\"" + HttpUtility.HtmlAttributeEncode(GetCommandScript("SORT|" + column.Index.ToString(CultureInfo.InvariantCulture)) + ";return false;") + "\">" + caption + "</a>";
                    else
                        cell.Text = caption;
                    header.Cells.Add(cell);
                }
            }
            int number = 0;
            foreach (var node in visibleNodes)
            {
                bool editing = !IsNewNodeEditing && node.Key == EditingNodeKey;
                AddNodeRow(node, visibleColumns, editing, number++ % 2 == 1);
                if (IsNewNodeEditing && node.Key == NewNodeParentKey)
                    AddNewNodeRow(node, visibleColumns);
            }
            if (IsNewNodeEditing && string.IsNullOrEmpty(NewNodeParentKey))
                AddNewNodeRow(RootNode, visibleColumns);
            if (!string.IsNullOrEmpty(errorText))
            {
                var row = new TableRow();
                table.Rows.Add(row);
                row.Cells.Add(new TableCell { ColumnSpan = Math.Max(1, visibleColumns.Count), Text = HttpUtility.HtmlEncode(errorText), CssClass = "dxtlError" });
            }
        }

        /// <summary>The deepest level shown: the indent cells a row of the top level spans.</summary>
        int MaxVisibleLevel { get; set; }

        sealed class NodeRow : TableRow
        {
            public TreeListNode Node;
            public TreeListRowKind Kind;
        }

        void AddNodeRow(TreeListNode node, List<TreeListColumn> visibleColumns, bool editing, bool alternating)
        {
            var row = new NodeRow { Node = node, Kind = editing ? TreeListRowKind.InlineEdit : TreeListRowKind.Data };
            table.Rows.Add(row);
            row.ApplyStyle(alternating ? styles.AlternatingNode : styles.Node);
            if (selectedKeys.Contains(node.Key))
                row.ApplyStyle(styles.SelectedNode);
            if (node.Key == FocusedNodeKey && settingsBehavior.AllowFocusedNode)
                row.ApplyStyle(styles.FocusedNode);
            if (settingsBehavior.AllowFocusedNode)
            {
                // A click focuses the node (not one on an editor or button in its cells); the client FocusedNodeChanged handler runs when the focus moved.
                string key = HttpUtility.JavaScriptStringEncode(node.Key), focused = clientSideEvents.FocusedNodeChanged;
                row.Attributes["onclick"] = "if(/^(INPUT|BUTTON|SELECT|TEXTAREA)$/.test(event.target.tagName))return;" + StateScript("var c=o.f!='" + key + "';o.f='" + key + "';")
                    + (focused.Length > 0 ? "if(c)(" + focused + ")(window['" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "'],{});" : string.Empty)
                    + (settingsBehavior.ProcessFocusedNodeChangedOnServer ? GetCommandScript("FOCUS|" + node.Key) + ";" : string.Empty);
            }
            // A right click gives the client ContextMenu handler the node; a node dropped on another gives EndDragNode the
            // dragged node's key and the row it was dropped on (GetNodeKeyByRow reads that row's key).
            string nodeKey = HttpUtility.JavaScriptStringEncode(node.Key), client = "window['" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "']";
            if (clientSideEvents.ContextMenu.Length > 0)
                row.Attributes["oncontextmenu"] = "(" + clientSideEvents.ContextMenu + ")(" + client + ",{objectType:'Node',objectKey:'" + nodeKey + "',htmlEvent:event});";
            if (settingsEditing.AllowNodeDragDrop)
            {
                row.Attributes["draggable"] = "true";
                row.Attributes["data-key"] = node.Key;
                row.Attributes["ondragstart"] = "event.dataTransfer.setData('text','" + nodeKey + "');";
                row.Attributes["ondragover"] = "event.preventDefault();";
                if (clientSideEvents.EndDragNode.Length > 0)
                    row.Attributes["ondrop"] = "event.preventDefault();(" + clientSideEvents.EndDragNode + ")(" + client + ",{nodeKey:event.dataTransfer.getData('text'),targetElement:this,htmlEvent:event,cancel:false});";
            }
            // As DevExpress lays a node out: one indent cell per level, the last holding the expand
            // button, so Cells[node.Level] is the first data cell; it spans the deeper levels' indents.
            for (int level = 1; level < node.Level; level++)
            {
                var indent = new TableCell();
                indent.ApplyStyle(styles.Indent);
                indent.Style[HtmlTextWriterStyle.Width] = "18px";
                row.Cells.Add(indent);
            }
            bool first = true;
            foreach (var column in visibleColumns)
            {
                var cell = new TableCell();
                if (first)
                {
                    row.Cells.Add(cell);
                    cell.ApplyStyle(styles.Indent);
                    cell = new TableCell { ColumnSpan = MaxVisibleLevel - node.Level + 1 };
                }
                row.Cells.Add(cell);
                cell.ApplyStyle(styles.Cell);
                cell.ApplyStyle(column.CellStyle);
                if (first)
                {
                    var indentCell = row.Cells[row.Cells.Count - 2];
                    string toggle = node.HasChildren
                        ? "<a href=\"#\" onclick=\"" + HttpUtility.HtmlAttributeEncode(GetCommandScript((node.Expanded ? "COLLAPSE|" : "EXPAND|") + node.Key) + (settingsBehavior.FocusNodeOnExpandButtonClick ? string.Empty : ";event.stopPropagation()") + ";return false;") + "\">" + (node.Expanded ? "&#9660;" : "&#9658;") + "</a> "
                        : "<span style=\"display:inline-block;width:1em\"></span> ";
                    indentCell.Controls.Add(new LiteralControl(toggle));
                    if (settingsSelection.Enabled && node.AllowSelect)
                        indentCell.Controls.Add(new LiteralControl("<input type=\"checkbox\"" + (selectedKeys.Contains(node.Key) ? " checked=\"checked\"" : string.Empty) + " onclick=\""
                            + HttpUtility.HtmlAttributeEncode(StateScript("var k='" + HttpUtility.JavaScriptStringEncode(node.Key) + "',i=o.s.indexOf(k);if(this.checked){if(i<0)o.s.push(k);}else if(i>=0)o.s.splice(i,1);") + "event.cancelBubble=true;") + "\" /> "));
                    first = false;
                }
                var dataColumn = column as TreeListDataColumn;
                if (dataColumn == null)
                    continue;
                if (editing)
                {
                    cell.Controls.Add(CreateEditCell(dataColumn, node));
                    continue;
                }
                if (dataColumn.DataCellTemplate != null)
                {
                    var container = new TreeListDataCellTemplateContainer(this, node, dataColumn) { ID = "DXCell" + table.Rows.Count.ToString(CultureInfo.InvariantCulture) + "_" + column.Index.ToString(CultureInfo.InvariantCulture) };
                    dataColumn.DataCellTemplate.InstantiateIn(container);
                    cell.Controls.Add(container);
                    container.DataBind();
                }
                else
                    cell.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(dataColumn.GetDisplayText(node.GetValue(dataColumn.FieldName)))));
            }
        }

        void AddNewNodeRow(TreeListNode parent, List<TreeListColumn> visibleColumns)
        {
            var row = new NodeRow { Node = parent, Kind = TreeListRowKind.InlineEdit };
            table.Rows.Add(row);
            for (int level = 0; level < parent.Level; level++)
                row.Cells.Add(new TableCell());
            foreach (var column in visibleColumns)
            {
                var cell = new TableCell();
                row.Cells.Add(cell);
                var dataColumn = column as TreeListDataColumn;
                if (dataColumn != null)
                    cell.Controls.Add(CreateEditCell(dataColumn, null));
            }
            var commands = new TableCell();
            commands.Controls.Add(new LiteralControl("<a href=\"#\" onclick=\"" + HttpUtility.HtmlAttributeEncode(GetCommandScript("UPDATE") + ";return false;") + "\">Update</a> <a href=\"#\" onclick=\"" + HttpUtility.HtmlAttributeEncode(GetCommandScript("CANCEL") + ";return false;") + "\">Cancel</a>"));
            row.Cells.Add(commands);
        }

        Control CreateEditCell(TreeListDataColumn column, TreeListNode node)
        {
            string suffix = column.Index.ToString(CultureInfo.InvariantCulture);
            if (column.EditCellTemplate != null)
            {
                var container = new TreeListEditCellTemplateContainer(this, node, column) { ID = "DXEditCell" + suffix };
                column.EditCellTemplate.InstantiateIn(container);
                editCells[column] = container;
                container.DataBind();
                return container;
            }
            var editor = column.PropertiesEdit.CreateEditor();
            editor.ID = "DXEditor" + suffix;
            editor.ReadOnly = column.ReadOnly;
            object value = node == null ? null : node.GetValue(column.FieldName);
            editor.Value = value;
            editCells[column] = editor;
            if (CellEditorInitialize != null)
                CellEditorInitialize(this, new TreeListColumnEditorEventArgs(column, editor, node == null ? null : node.Key, value));
            return editor;
        }

        string StateScript(string body)
        {
            return "var h=document.getElementById('" + ClientID + "_State'),o=JSON.parse(h.value);" + body + "h.value=JSON.stringify(o);";
        }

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
                var row = tableRow as NodeRow;
                if (row == null)
                    continue;
                if (HtmlDataCellPrepared != null && row.Kind == TreeListRowKind.Data)
                {
                    var visibleColumns = VisibleColumns;
                    for (int i = 0; i + row.Node.Level < row.Cells.Count && i < visibleColumns.Count; i++)
                    {
                        var dataColumn = visibleColumns[i] as TreeListDataColumn;
                        if (dataColumn != null)
                            HtmlDataCellPrepared(this, new TreeListHtmlDataCellEventArgs(row.Node, row.Cells[i + row.Node.Level], dataColumn));
                    }
                }
                if (HtmlRowPrepared != null)
                    HtmlRowPrepared(this, new TreeListHtmlRowEventArgs(row.Node, row, row.Kind));
            }
            table.RenderControl(writer);
            var state = new Dictionary<string, object> { { "s", selectedKeys.ToArray() }, { "f", FocusedNodeKey }, { "n", IsNewNodeEditing }, { "e", EditingNodeKey }, { "p", NewNodeParentKey } };
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_State");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, new JavaScriptSerializer().Serialize(state));
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The cp* properties are given whenever the tree renders, also in a callback (which renders without PreRender).
            if (CustomJSProperties != null)
                CustomJSProperties(this, new TreeListCustomJSPropertiesEventArgs(JSProperties));
            base.Render(writer);
            if (Page == null)
                return;
            string name = HttpUtility.JavaScriptStringEncode(ClientObjectName);
            writer.Write("<script type=\"text/javascript\">(function(t){t.PerformCallback=function(arg){" + GetCallbackScript("'CUSTOM|'+arg", ReplaceScript) + ";};"
                + "t.PerformCustomDataCallback=function(arg){" + GetCallbackScript("'DATA|'+arg", "function(r){" + (clientSideEvents.CallbackComplete.Length > 0 ? "(" + clientSideEvents.CallbackComplete + ")(t,{result:r});" : string.Empty) + "}") + ";};"
                + "t.StartEditNewNode=function(k){" + GetCallbackScript("'NEWNODE|'+k", ReplaceScript) + ";};"
                + "t.StartEdit=function(k){" + GetCallbackScript("'STARTEDIT|'+k", ReplaceScript) + ";};"
                + "t.UpdateEdit=function(){" + GetCallbackScript("'UPDATE'", ReplaceScript) + ";};"
                + "t.CancelEdit=function(){" + GetCallbackScript("'CANCEL'", ReplaceScript) + ";};"
                + "t.DeleteNode=function(k){" + GetCallbackScript("'DELETE|'+k", ReplaceScript) + ";};"
                + "t.GetNodeKeyByRow=function(r){while(r&&!(r.getAttribute&&r.getAttribute('data-key')))r=r.parentNode;return r?r.getAttribute('data-key'):null;};"
                + "t.GetFocusedNodeKey=function(){var f=JSON.parse(document.getElementById('" + ClientID + "_State').value).f;return f==null?'':f;};"
                + "})(window[\"" + name + "\"]);</script>");
        }

        #endregion
    }
}
