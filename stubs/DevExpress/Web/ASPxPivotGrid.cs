// Stands in for DevExpress ASPxPivotGrid (DevExpress.Web.ASPxPivotGrid, DevExpress.XtraPivotGrid): a cross tab of
// its data source rows, grouped by the row-area and column-area fields, with the data-area fields summed or
// counted, rendered as an HTML table; FieldValueDisplayText lets the page change the header texts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Data.PivotGrid;
using DevExpress.Web.ASPxClasses;
using DevExpress.XtraPivotGrid;

namespace DevExpress.XtraPivotGrid
{
    public enum PivotArea { RowArea, ColumnArea, FilterArea, DataArea }
}

namespace DevExpress.Web.ASPxPivotGrid
{
    public class PivotGridField
    {
        public PivotGridField() { Visible = true; }
        public PivotGridField(string fieldName, PivotArea area) : this() { FieldName = fieldName; Area = area; }

        public string ID { get; set; }
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public PivotArea Area { get; set; }
        public int AreaIndex { get; set; }
        public bool Visible { get; set; }
        public PivotSummaryType SummaryType { get; set; }
        /// <summary>
        /// A composite format string passed to string.Format here, for example "{0:n2}", where
        /// DevExpress's CellFormat is a FormatInfo object with FormatType and FormatString.
        /// </summary>
        public string CellFormat { get; set; }

        internal string DisplayCaption { get { return string.IsNullOrEmpty(Caption) ? FieldName : Caption; } }
    }

    public class PivotGridFieldCollection : Collection<PivotGridField>
    {
        public PivotGridField Add(string fieldName, PivotArea area)
        {
            var field = new PivotGridField(fieldName, area);
            Add(field);
            return field;
        }

        public PivotGridField this[string fieldName] { get { return this.FirstOrDefault(f => f.FieldName == fieldName || f.ID == fieldName); } }
    }

    public class PivotFieldDisplayTextEventArgs : EventArgs
    {
        public PivotFieldDisplayTextEventArgs(PivotGridField field, object value, string displayText)
        {
            Field = field;
            Value = value;
            DisplayText = displayText;
        }

        public PivotGridField Field { get; private set; }
        public object Value { get; private set; }
        public string DisplayText { get; set; }
    }

    public delegate void PivotFieldDisplayTextEventHandler(object sender, PivotFieldDisplayTextEventArgs e);

    [ParseChildren(true), PersistChildren(false)]
    public class ASPxPivotGrid : ASPxDataWebControl
    {
        readonly PivotGridFieldCollection fields = new PivotGridFieldCollection();
        List<object> rows;

        public event PivotFieldDisplayTextEventHandler FieldValueDisplayText;

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public PivotGridFieldCollection Fields { get { return fields; } }

        /// <summary>Whether the row and column groups are shown expanded (with their values) or only as totals.</summary>
        public bool Expanded
        {
            get { object o = ViewState["Expanded"]; return o == null || (bool)o; }
            set { ViewState["Expanded"] = value; }
        }

        public void ExpandAll() { Expanded = true; }
        /// <summary>
        /// Collapsing drops every row and column field, so only the Grand Total row and column
        /// remain, unlike DevExpress, where the outermost field's values stay visible.
        /// </summary>
        public void CollapseAll() { Expanded = false; }

        protected override void PerformDataBinding(IEnumerable data)
        {
            rows = data.Cast<object>().ToList();
        }

        List<object> Rows
        {
            get
            {
                if (rows == null)
                    rows = HasDataSource ? SelectData().Cast<object>().ToList() : new List<object>();
                return rows;
            }
        }

        List<PivotGridField> InArea(PivotArea area)
        {
            return fields.Where(f => f.Visible && f.Area == area).OrderBy(f => f.AreaIndex).ToList();
        }

        string Key(object row, List<PivotGridField> group)
        {
            // Rows are grouped by display text joined with " | ", so values with equal display
            // text merge and nested fields give no subtotals, unlike DevExpress, which groups by
            // value under nested headers.
            return string.Join(" | ", group.Select(f => DisplayText(f, DataHelper.GetValue(row, f.FieldName))));
        }

        string DisplayText(PivotGridField field, object value)
        {
            var args = new PivotFieldDisplayTextEventArgs(field, value, DataHelper.Format(value));
            if (FieldValueDisplayText != null)
                FieldValueDisplayText(this, args);
            return args.DisplayText;
        }

        static object Summarize(PivotGridField field, IEnumerable<object> rows)
        {
            var values = rows.Select(r => DataHelper.GetValue(r, field.FieldName)).Where(v => v != null && v != DBNull.Value).ToList();
            switch (field.SummaryType)
            {
                case PivotSummaryType.Count: return values.Count;
                case PivotSummaryType.Min: return values.Count == 0 ? null : values.Min(v => (IComparable)v);
                case PivotSummaryType.Max: return values.Count == 0 ? null : values.Max(v => (IComparable)v);
                case PivotSummaryType.Average: return values.Count == 0 ? (object)null : values.Average(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture));
                default: return values.Sum(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture));
            }
        }

        string Cell(PivotGridField field, IEnumerable<object> rows)
        {
            object value = Summarize(field, rows);
            return string.IsNullOrEmpty(field.CellFormat) ? DataHelper.Format(value) : string.Format(CultureInfo.CurrentCulture, field.CellFormat, value);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            var rowFields = Expanded ? InArea(PivotArea.RowArea) : new List<PivotGridField>();
            var columnFields = Expanded ? InArea(PivotArea.ColumnArea) : new List<PivotGridField>();
            var dataFields = InArea(PivotArea.DataArea);
            var data = Rows;
            // Keys sort as culture-ordered strings, so 10 comes before 9, unlike DevExpress, which
            // sorts by value; FilterArea fields are never read.
            var rowKeys = data.Select(r => Key(r, rowFields)).Distinct().OrderBy(k => k, StringComparer.CurrentCulture).ToList();
            var columnKeys = data.Select(r => Key(r, columnFields)).Distinct().OrderBy(k => k, StringComparer.CurrentCulture).ToList();

            writer.AddAttribute(HtmlTextWriterAttribute.Border, "1");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.WriteEncodedText(string.Join(" / ", rowFields.Select(f => f.DisplayCaption)));
            writer.RenderEndTag();
            foreach (var columnKey in columnKeys)
                foreach (var dataField in dataFields)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Th);
                    writer.WriteEncodedText((columnKey.Length > 0 ? columnKey + " - " : string.Empty) + dataField.DisplayCaption);
                    writer.RenderEndTag();
                }
            foreach (var dataField in dataFields)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.WriteEncodedText("Grand Total " + dataField.DisplayCaption);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            foreach (var rowKey in rowKeys.Concat(new[] { (string)null }))
            {
                var inRow = rowKey == null ? data : data.Where(r => Key(r, rowFields) == rowKey).ToList();
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.WriteEncodedText(rowKey ?? "Grand Total");
                writer.RenderEndTag();
                foreach (var columnKey in columnKeys)
                {
                    var cellRows = inRow.Where(r => Key(r, columnFields) == columnKey).ToList();
                    foreach (var dataField in dataFields)
                    {
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        writer.WriteEncodedText(cellRows.Count == 0 ? string.Empty : Cell(dataField, cellRows));
                        writer.RenderEndTag();
                    }
                }
                foreach (var dataField in dataFields)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    writer.WriteEncodedText(Cell(dataField, inRow));
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }
}
