/*
 * Reads orders from a Jet database by ship country and composition view values from SQL Server by
 * view id, and returns them either as DataTables or as typed row lists. A null country or a zero
 * view id returns an empty result without opening any connection. Two ITemplate classes build grid
 * header content. One builds, for a single composition column, a name box, a read-only order box
 * and a value hyperlink, each wired to client-side callbacks and context menus. The other builds a
 * column-name filter box. The script relies on jQuery and on the client objects c_cbkComposition,
 * c_hidCV, c_popCompGridContextMenu and c_popActionMenu being present on the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxEditors;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Distribution;
using System.Web.Configuration;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Query helper with two sources: the Jet file in DataFile for orders and the SQL Server
    /// connection in ConnectionString for composition view values. Each method opens its own
    /// connection per call, so an instance holds no state between calls.
    /// </summary>
    public class DataSourceAdmin
    
    {
        /// <summary>
        /// ADO.NET resolves |DataDirectory| to the application's data directory (App_Data in a web
        /// application), so nwind.mdb is found there.
        /// </summary>
        private readonly string DataFile = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=|DataDirectory|nwind.mdb;";
        /// <summary>
        /// Read once, when the instance is constructed, and used by both composition view value
        /// queries.
        /// </summary>
        private readonly string ConnectionString = DDLService.GetDefaultConnectionString();
        
        #region Constructor
        public DataSourceAdmin()
        {
            
        }
        #endregion

        #region User Composition

        /// <summary>
        /// Returns all columns of the Orders rows whose ShipCountry equals the argument. A null
        /// country returns a new empty DataTable with no columns.
        /// </summary>
        public DataTable GetOrdersTable(string ShipCountry)
        {
            DataTable dt = new DataTable();

            if (ShipCountry != null)
            {

                // OleDb binds parameters by position, not by name, so the single ? takes the one
                // value added below; the name given to AddWithValue does not affect binding.
                string strSql = "SELECT * from [Orders] where ShipCountry = ?";
                OleDbConnection Conn = new OleDbConnection(DataFile);
                System.Data.DataSet Ds = new System.Data.DataSet();

                OleDbDataAdapter adapter = new OleDbDataAdapter(strSql, Conn);
                adapter.SelectCommand.Parameters.AddWithValue("ShipCountry", ShipCountry);

                // The connection is opened explicitly, so Fill leaves it open afterwards and the
                // Close below is the step that releases it.
                Conn.Open();
                adapter.Fill(Ds);
                                     
                // Fill puts the result into the first table of the DataSet, so index 0 is the
                // query result.
                dt = Ds.Tables[0];

                Conn.Close();
                
            }
                   return dt;
        }

        /// <summary>
        /// Same query as GetOrdersTable, mapped into typed rows. A null country gives an empty list.
        /// </summary>
        public List<OrderRow> GetOrderRows(string ShipCountry)
        {
            List<OrderRow> orders = new List<OrderRow>();

            if (ShipCountry != null)
            {

                string strSql = "SELECT * from [Orders] where ShipCountry = ?";
                OleDbConnection Conn = new OleDbConnection(DataFile);
                System.Data.DataSet Ds = new System.Data.DataSet();

                OleDbDataAdapter adapter = new OleDbDataAdapter(strSql, Conn);
                adapter.SelectCommand.Parameters.AddWithValue("ShipCountry", ShipCountry);

                Conn.Open();
                adapter.Fill(Ds);

                // Convert.ToInt32 throws on a DBNull value, so an order with a null orderID,
                // EmployeeID or ShipVia stops the mapping. A null string column becomes "" through
                // ToString.
                foreach (DataRow dr in Ds.Tables[0].Rows)
                {
                    OrderRow order = new OrderRow();
                    order.ShipCountry = dr["ShipCountry"].ToString();
                    order.orderID = Convert.ToInt32(dr["orderID"]);
                    order.EmployeeID = Convert.ToInt32(dr["EmployeeID"]);
                    order.ShipAddress = dr["ShipAddress"].ToString();
                    order.ShipName = dr["ShipName"].ToString();
                    order.ShipCity = dr["ShipCity"].ToString();
                    order.ShipVia = Convert.ToInt32(dr["ShipVia"]);
                    orders.Add(order);

                }

                
                Conn.Close();

            }
            return orders;
        }

        /// <summary>
        /// Returns the adm.composition_view_value rows for one composition view. An id of 0 returns
        /// an empty DataTable without querying.
        /// </summary>
        public DataTable GetCompositionViewValuesTable(int compViewid)
        {  
            DataTable dt = new DataTable();

            if (compViewid != 0)
            {

                // The id is an int, so the text is built from its decimal form; for example, 42
                // gives WHERE [composition_view_id] = 42.
                string sql = "SELECT [composition_view_value_id], [composition_view_id], [bucket_id], [column_name], [column_order], [column_value] FROM adm.composition_view_value WHERE [composition_view_id] = " + compViewid;
                SqlConnection connection = new SqlConnection(ConnectionString);
                SqlCommand command = new SqlCommand(sql, connection);
                DataSet sqlData = new DataSet();
                SqlDataAdapter adapter;

                adapter = new SqlDataAdapter(command);
                // Fill opens the closed connection itself and closes it again when done. The
                // result table is named "GetRoles", and the next step reads it back by that name.
                adapter.Fill(sqlData, "GetRoles");

                dt = sqlData.Tables["GetRoles"];

                
            }
            return dt;
        }

        /// <summary>
        /// Typed form of GetCompositionViewValuesTable. The filled table is read by index 0, which is the same table,
        /// because Fill creates only one table here.
        /// </summary>
        public List<CompositionViewValueRow> GetCompositionViewValueRows(int compViewid)
        {
            List<CompositionViewValueRow> viewValues = new List<CompositionViewValueRow>();

            if (compViewid != 0)
            {

                string sql = "SELECT [composition_view_value_id], [composition_view_id], [bucket_id], [column_name], [column_order], [column_value] FROM adm.composition_view_value WHERE [composition_view_id] = " + compViewid;
                SqlConnection connection = new SqlConnection(ConnectionString);
                SqlCommand command = new SqlCommand(sql, connection);
                DataSet sqlData = new DataSet();
                SqlDataAdapter adapter;

                adapter = new SqlDataAdapter(command);
                adapter.Fill(sqlData, "GetRoles");

                // Each row is copied field by field; a DBNull in any of the four integer columns
                // makes Convert.ToInt32 throw.
                foreach (DataRow dr in sqlData.Tables[0].Rows)
                {
                    CompositionViewValueRow viewValue = new CompositionViewValueRow();
                    viewValue.composition_view_value_id = Convert.ToInt32(dr["composition_view_value_id"]);
                    viewValue.composition_view_id = Convert.ToInt32(dr["composition_view_id"]);
                    viewValue.column_value = dr["column_value"].ToString();
                    viewValue.column_order = Convert.ToInt32(dr["column_order"]);
                    viewValue.column_name = dr["column_name"].ToString();
                    viewValue.bucket_id = Convert.ToInt32(dr["bucket_id"]);
                    viewValues.Add(viewValue);

                }


            }
            return viewValues;
        }

        #endregion

    }

    /// <summary>
    /// Typed form of one Orders row, filled by GetOrderRows with the columns it maps.
    /// </summary>
    public class OrderRow
    {
        public int orderID { get; set; }
        public string ShipCountry { get; set; }
        public int EmployeeID { get; set; }
        public int ShipVia { get; set; }
        public string ShipName { get; set; }
        public string ShipCity { get; set; }
        public string ShipAddress { get; set; }
    }

    /// <summary>
    /// Typed form of one adm.composition_view_value row, filled by GetCompositionViewValueRows.
    /// </summary>
    public class CompositionViewValueRow
    {
        public int composition_view_value_id { get; set; }
        public string column_name { get; set; }
        public int column_order { get; set; }
        public int composition_view_id { get; set; }
        public string column_value { get; set; }
        public int bucket_id { get; set; }
    }

    /// <summary>
    /// Header template for one composition column. Set CVID, ControlID, ControlName,
    /// ControlColValue, ControlFullAttribute, IsDefaultColumn and ruleEntry before the grid calls
    /// InstantiateIn. ruleEntry must not be null, because its RuleId and Type are read
    /// unconditionally.
    /// </summary>
    public class hdrCompositionHeaderTemplate : ITemplate
    {
        const string defaultLinkText = "<add data>";
        const string defaultTooltip = "Click to add data to column";
        ASPxGridView gridView;

        public int CVID { get; set; }
        public int ControlID { get; set; }

        public string ControlName { get; set; }
        public string ControlColValue { get; set; }
        public string ControlFullAttribute { get; set; }
        public string ControlSource { get; set; }
        public int Entity { get; set; }
        public string ControlStore { get; set; }
        public string ControlGlobalRule { get; set; }
        public bool IsDefaultColumn { get; set; }

        public TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry ruleEntry { get; set; }
        public hdrCompositionHeaderTemplate(ASPxGridView gridView)
        {
            this.gridView = gridView;
        }

        /// <summary>
        /// Builds a three-row table (name box, order box, value link) and adds it to the header
        /// container; each call creates new controls from the current property values.
        /// </summary>
        public void InstantiateIn(Control container)
        {

            ASPxTextBox txtColumnName= new ASPxTextBox();


            // A text edit posts a pipe-separated list of key~value pairs to the c_cbkComposition
            // callback. With CVID 5, ControlID 12 and the typed text Amount, the string is
            // cvID~5|cvdetailID~12|rulescope~|ColName~Amount, with rulescope left empty.
            txtColumnName.ClientSideEvents.TextChanged = "function(s, e) { var str='cvID~" + CVID + "|cvdetailID~" + ControlID + "|rulescope~|ColName~' + s.GetText(); c_cbkComposition.PerformCallback(str);}";
            txtColumnName.ID = "txtColumnName";
            txtColumnName.ClientInstanceName = "c_txtColumnName";
            txtColumnName.Text = ControlName;

            txtColumnName.ToolTip = ControlName;
            // An empty ControlName shows the "<add data>" placeholder and the add-data tooltip
            // instead of a blank box.
            if (txtColumnName.Text.Length == 0)
            {
                txtColumnName.Text = defaultLinkText;
                txtColumnName.ToolTip = defaultTooltip;

            }

            // Names that contain "Duplicate of" are drawn in red to mark them.
            if(txtColumnName.Text.Contains("Duplicate of"))
            {
             txtColumnName.ForeColor = System.Drawing.Color.Red;
                
            }

            txtColumnName.Height = 10;
            txtColumnName.Width = Unit.Percentage(100);
            txtColumnName.Font.Name = "Verdana;";
            txtColumnName.Style.Add("Align", "center");


            //->when column is right clicked
            StringBuilder sbTemp = new StringBuilder();

            // On client init, binds a jQuery contextmenu handler to the box that cancels the
            // browser menu, records ControlID in c_hidCV as selectedcol, and opens the column
            // popup at the mouse position.
            sbTemp.Append("$('#'+s.name).bind('contextmenu', function(evt) {");
            sbTemp.Append(" if (evt.preventDefault) {evt.preventDefault();evt.stopPropagation();}");
            sbTemp.AppendFormat("c_hidCV.Set('selectedcol', '{0}'); c_popCompGridContextMenu.ShowAtPos(evt.pageX,evt.pageY);", ControlID);
            sbTemp.Append("});return false;");
            // The doubled braces are literal braces in string.Format, so the result is
            // function(s,e){...} wrapping the handler script.
            txtColumnName.ClientSideEvents.Init = string.Format("function(s,e){{{0}}}", sbTemp.ToString());
                       
            //<-when column is right clicked

            ASPxTextBox txtColumnOrder = new ASPxTextBox();
            
            
            txtColumnOrder.ID = "txtColumnOrder";
            // The order box shows ControlID as text and is read-only. Because an int always
            // formats to at least one digit, the box is never empty.
            txtColumnOrder.Text = ControlID.ToString();
            txtColumnOrder.ToolTip=ControlID.ToString();
            txtColumnOrder.ReadOnly = true;
            txtColumnOrder.BackColor = System.Drawing.Color.LightGray;

            if (txtColumnOrder.Text.Length == 0)
            {
                txtColumnOrder.Text = "";
                txtColumnOrder.ToolTip = defaultTooltip;

            }
            txtColumnOrder.Height = 10;
            txtColumnOrder.Width = Unit.Percentage(100);
            txtColumnOrder.Font.Size = System.Web.UI.WebControls.FontUnit.Point(8);
            txtColumnOrder.Font.Name = "Verdana;";
            txtColumnOrder.Style.Add("Align", "center");


            // Value link: its text, tooltip and colours depend on ruleEntry and ControlColValue,
            // set below.
            ASPxHyperLink hypColumnValue = new ASPxHyperLink();
            hypColumnValue.ID = "hypColumnValue";
            hypColumnValue.Font.Name = "Verdana;";
            hypColumnValue.Font.Underline = true;
            hypColumnValue.Height = 14;
            hypColumnValue.Width = Unit.Percentage(100);
            hypColumnValue.BackColor = System.Drawing.Color.White;
            hypColumnValue.Style.Add("Align", "center");
            hypColumnValue.Style.Add("cursor", "pointer");

            //->when column is right clicked
            sbTemp = new StringBuilder();

            sbTemp.Append("$('#'+s.name).bind('contextmenu', function(evt) {");
            sbTemp.Append(" if (evt.preventDefault) {evt.preventDefault();evt.stopPropagation();}");
            // Name and column value are passed through JavaScriptStringEncode because they sit
            // inside single-quoted JS literals; ControlID and RuleId are numeric and go in as they
            // are.
            sbTemp.AppendFormat("c_hidCV.Set('selectedcolid', '{0}'); c_hidCV.Set('selectedcolname', '{1}'); c_hidCV.Set('selectedruleid', '{2}'); c_hidCV.Set('selectedrulename', '{3}'); c_popActionMenu.ShowAtPos(evt.pageX,evt.pageY);", ControlID, HttpUtility.JavaScriptStringEncode(ControlName), ruleEntry.RuleId, HttpUtility.JavaScriptStringEncode(ControlColValue));
            sbTemp.Append("});return false;");
            hypColumnValue.ClientSideEvents.Init = string.Format("function(s,e){{{0}}}", sbTemp.ToString());

            //<-when column is right clicked

            hypColumnValue.Attributes.Add("onmouseover", "this.style.color='Red'");

            // For a rule-type entry with non-empty rule text, the tooltip is the rule's ToString
            // and the link turns orange. With empty rule text, the tooltip falls back to the
            // column value. Non-rule entries use ControlFullAttribute as the tooltip. In every
            // case the text is ControlColValue.
            if (ruleEntry.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Rule)
            {
                if (ruleEntry.Text.Length > 0)
                {
                    hypColumnValue.ToolTip = ruleEntry.ToString();
                    hypColumnValue.BackColor = System.Drawing.Color.Orange;
                }
                else
                {
                    hypColumnValue.ToolTip = this.ControlColValue;
                }
                hypColumnValue.Text = ControlColValue;
            }
            else
            {
                hypColumnValue.Text = ControlColValue;
                hypColumnValue.ToolTip = ControlFullAttribute;
            }
            // An empty value shows the "<add data>" placeholder in red, and mouseout restores red.
            // Otherwise mouseout restores black, undoing the red set on mouseover.
            if (hypColumnValue.Text.Length == 0)
            {
                hypColumnValue.Text = defaultLinkText;
                hypColumnValue.ToolTip = defaultLinkText;
                hypColumnValue.ForeColor = System.Drawing.Color.Red;
                hypColumnValue.Attributes.Add("onmouseout", "this.style.color='Red'");
                        

            }
            else
                hypColumnValue.Attributes.Add("onmouseout", "this.style.color='Black'");
            
            Table tblContainer = new Table();
            TableItemStyle tbleDefaultCol = new TableItemStyle();
            tbleDefaultCol.Width = Unit.Percentage(100);
            tbleDefaultCol.HorizontalAlign = HorizontalAlign.Center;

            TableItemStyle tblOverwriteColCI = new TableItemStyle();
            tblOverwriteColCI.Height = 10;
            tblOverwriteColCI.Width = Unit.Percentage(100);
            tblOverwriteColCI.BorderWidth = Unit.Pixel(3);
            tblOverwriteColCI.BorderStyle = BorderStyle.Double;
            tblOverwriteColCI.BorderColor = System.Drawing.Color.Red;
            tblOverwriteColCI.HorizontalAlign = HorizontalAlign.Center;
            // IsDefaultColumn true gives the table a 3-pixel red double border; otherwise it gets
            // the plain full-width centred style.
            if (IsDefaultColumn)
                tblContainer.ApplyStyle(tblOverwriteColCI);
            else
                tblContainer.ApplyStyle(tbleDefaultCol);
             
            tblContainer.Style.Add("Align", "center");
            tblContainer.Style.Add("Valign", "top");


            TableItemStyle tblRow1 = new TableItemStyle();
            tblRow1.Height = 14;
            tblRow1.HorizontalAlign = HorizontalAlign.Center;

            TableItemStyle tblRow2 = new TableItemStyle();
            tblRow2.Height = 14;
            tblRow2.BackColor = System.Drawing.Color.White;
            tblRow2.HorizontalAlign = HorizontalAlign.Center;

            TableRow tblRow_txtColumnName = new TableRow();
            TableCell tblCell_txtColumnName = new TableCell();
            tblCell_txtColumnName.ApplyStyle(tblRow1);
            tblCell_txtColumnName.Style.Add("Align", "center");

            tblCell_txtColumnName.Controls.Add(txtColumnName);

            tblRow_txtColumnName.Cells.Add(tblCell_txtColumnName);
            tblContainer.Rows.Add(tblRow_txtColumnName);

            TableRow tblRow_txtColumnOrder = new TableRow();
            TableCell tblCell_txtordByColumn = new TableCell();
            tblCell_txtordByColumn.ApplyStyle(tblRow1);
            tblCell_txtordByColumn.Style.Add("Align", "center");

            tblCell_txtordByColumn.Controls.Add(txtColumnOrder);

            tblRow_txtColumnOrder.Cells.Add(tblCell_txtordByColumn);
            tblContainer.Rows.Add(tblRow_txtColumnOrder);

            TableRow tblRow_hypColumnValue = new TableRow();
            TableCell tblCell_hypColumnValue = new TableCell();

            // For rule-type entries, the value cell takes the link's background, so an orange link
            // fills its whole cell. Other entries keep the white cell.
            if (ruleEntry.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Rule)
            {
                tblRow2.BackColor = hypColumnValue.BackColor;
            }

            tblCell_hypColumnValue.ApplyStyle(tblRow2);
            tblCell_hypColumnValue.Style.Add("Align", "center");

            tblCell_hypColumnValue.Controls.Add(hypColumnValue);

            tblRow_hypColumnValue.Cells.Add(tblCell_hypColumnValue);
            tblContainer.Rows.Add(tblRow_hypColumnValue);


            container.Controls.Add(tblContainer);

        }
    }

    /// <summary>
    /// Header template for the title column: a single filter text box whose text is
    /// ColNameFilterText.
    /// </summary>
    public class hdrCompositionHeaderTitleTemplate : ITemplate
    {
        ASPxGridView gridView;

        public string ColNameFilterText { get; set; }

        #region ITemplate Members

        public hdrCompositionHeaderTitleTemplate(ASPxGridView gridView)
        {
            this.gridView = gridView;
        }

        /// <summary>
        /// Builds a 150-pixel, one-cell table that holds the filter box and adds it to the
        /// container.
        /// </summary>
        public void InstantiateIn(Control container)
        {
            ASPxTextBox textBox = new ASPxTextBox();
            

            textBox.ID = "txtColumnName";
            textBox.ClientInstanceName = "c_txtColumnName";
            textBox.Text = "";

            // NullText is the grey prompt shown when the box has no text, for example when
            // ColNameFilterText is null or empty.
            textBox.NullText = "Filter by Column Name.";

            textBox.Height = 10;
            textBox.Width = Unit.Percentage(100);
            textBox.Font.Name = "Verdana;";
            textBox.Font.Size = System.Web.UI.WebControls.FontUnit.Point(8);
            textBox.Style.Add("Align", "center");

            // Each key release calls the client function StartTimer with the editor, the event and
            // CompTimer.
            textBox.ClientSideEvents.KeyUp = "function(s,e){ StartTimer(s, e, CompTimer); }";
            textBox.Text = ColNameFilterText;

            Table tblColumnContainer = new Table();

            TableItemStyle tblColumnWidth = new TableItemStyle();
            tblColumnWidth.Width = Unit.Pixel(150);
            tblColumnContainer.ApplyStyle(tblColumnWidth);
            tblColumnContainer.Style.Add("Align", "left");
            tblColumnContainer.CellPadding = 0;
            tblColumnContainer.CellSpacing = 0;


            TableRow tblColumnNameRow = new TableRow();
            TableCell tblColNametxtboxCell = new TableCell();

            TableItemStyle tblTextBoxStyle = new TableItemStyle();
            tblTextBoxStyle.Height = 18;
            tblTextBoxStyle.HorizontalAlign = HorizontalAlign.Center;
            tblTextBoxStyle.VerticalAlign = VerticalAlign.Bottom;
            tblColNametxtboxCell.ApplyStyle(tblTextBoxStyle);
            tblColNametxtboxCell.Controls.Add(textBox);
            tblColumnNameRow.Cells.Add(tblColNametxtboxCell);
            tblColumnContainer.Rows.Add(tblColumnNameRow);  


            container.Controls.Add(tblColumnContainer);
        }
        #endregion

     }
 }
