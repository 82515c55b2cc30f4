// Stands in for DevExpress ASPxGridLookup (DevExpress.Web.ASPxGridLookup): a text box whose drop-down holds a
// grid; the selected rows' keys are its Value and their TextFormatString texts its Text.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;

namespace DevExpress.Web.ASPxGridLookup
{
    public enum GridLookupSelectionMode { Single, Multiple }

    /// <summary>The settings of the lookup's drop-down grid.</summary>
    public class GridViewProperties
    {
        readonly DevExpress.Web.ASPxGridView.ASPxGridView grid;

        internal GridViewProperties(DevExpress.Web.ASPxGridView.ASPxGridView grid) { this.grid = grid; }

        public ASPxGridViewSettings Settings { get { return grid.Settings; } }
        public ASPxGridViewBehaviorSettings SettingsBehavior { get { return grid.SettingsBehavior; } }
        public ASPxGridViewPagerSettings SettingsPager { get { return grid.SettingsPager; } }
        public GridViewTemplates Templates { get { return grid.Templates; } }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class ASPxGridLookup : ASPxDropDownEditBase, INamingContainer
    {
        readonly DevExpress.Web.ASPxGridView.ASPxGridView grid = new DevExpress.Web.ASPxGridView.ASPxGridView { ID = "DDD_gv", AutoGenerateColumns = false };
        readonly GridViewProperties gridViewProperties;
        readonly AppearanceStyle dropDownWindowStyle = new AppearanceStyle();

        public ASPxGridLookup()
        {
            gridViewProperties = new GridViewProperties(grid);
            MultiTextSeparator = ";";
        }

        public DevExpress.Web.ASPxGridView.ASPxGridView GridView { get { return grid; } }
        public GridViewProperties GridViewProperties { get { return gridViewProperties; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewColumnCollection Columns { get { return grid.Columns; } }

        public AppearanceStyle DropDownWindowStyle { get { return dropDownWindowStyle; } }
        /// <summary>
        /// Nothing in this stub reads IncrementalFilteringMode, so typing in the box never filters
        /// the drop-down grid; in DevExpress this setting filters the grid's rows as the user
        /// types.
        /// </summary>
        public IncrementalFilteringMode IncrementalFilteringMode { get; set; }
        public GridLookupSelectionMode SelectionMode { get; set; }
        public string TextFormatString { get; set; }
        public string MultiTextSeparator { get; set; }
        /// <summary>
        /// AllowMouseWheel is kept but never read here, whereas DevExpress uses it to let the mouse
        /// wheel move the selection.
        /// </summary>
        public bool AllowMouseWheel { get; set; }

        public string KeyFieldName { get { return grid.KeyFieldName; } set { grid.KeyFieldName = value; } }
        public object DataSource { get { return grid.DataSource; } set { grid.DataSource = value; } }
        public string DataSourceID { get { return grid.DataSourceID; } set { grid.DataSourceID = value; } }

        public override void DataBind()
        {
            OnDataBinding(System.EventArgs.Empty);
            grid.DataBind();
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            Controls.Add(grid);
        }

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
            // As in DevExpress, a click on a row of the drop-down chooses it and the lookup's value changes.
            grid.SettingsBehavior.AllowSelectByRowClick = true;
            grid.SettingsBehavior.AllowSelectSingleRowOnly = SelectionMode != GridLookupSelectionMode.Multiple;
            if (ClientSideEvents.ValueChanged.Length > 0)
                grid.ClientSideEvents.SelectionChanged = "function(s,e){(" + ClientSideEvents.ValueChanged + ")(window['" + System.Web.HttpUtility.JavaScriptStringEncode(ClientObjectName) + "'],e);}";
        }

        /// <summary>Key of the selected row (single selection) or the list of selected keys.</summary>
        public override object Value
        {
            get
            {
                EnsureChildControls();
                var keys = grid.GetSelectedFieldValues(grid.KeyFieldName);
                if (SelectionMode == GridLookupSelectionMode.Multiple)
                    return keys.Count == 0 ? null : keys;
                return keys.FirstOrDefault();
            }
            set
            {
                EnsureChildControls();
                grid.Selection.UnselectAll();
                var list = value as System.Collections.IEnumerable;
                if (value == null)
                    return;
                if (list != null && !(value is string))
                    foreach (var key in list)
                        grid.Selection.SelectRowByKey(key);
                else
                    grid.Selection.SelectRowByKey(value);
            }
        }

        /// <summary>The selected rows shown through TextFormatString (by default the first column).</summary>
        public override string Text
        {
            get
            {
                EnsureChildControls();
                var columns = grid.Columns.OfType<GridViewDataColumn>().Select(c => c.FieldName).ToArray();
                if (columns.Length == 0)
                    return string.Empty;
                var rows = grid.GetSelectedFieldValues(columns);
                return string.Join(MultiTextSeparator, rows.Select(r => FormatRow(columns.Length == 1 ? new[] { r } : (object[])r)));
            }
            set { base.Text = value; }
        }

        string FormatRow(object[] values)
        {
            if (string.IsNullOrEmpty(TextFormatString))
                return DataHelper.Format(values.FirstOrDefault());
            return string.Format(CultureInfo.CurrentCulture, TextFormatString, values);
        }

        protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // The value lives in the drop-down grid's selection, which the grid reads itself.
            return false;
        }

        protected override string InputText { get { return Text; } }

        protected override void RenderEditor(HtmlTextWriter writer)
        {
            base.RenderEditor(writer);
            dropDownWindowStyle.AddAttributesToRender(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_DDD");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            grid.RenderControl(writer);
            writer.RenderEndTag();
        }
    }
}
