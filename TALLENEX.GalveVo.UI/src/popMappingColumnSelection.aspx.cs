/*
 * Backs a popup whose grid lists columns in order: a client callback asks to shift the selected
 * rows up or down, and the page first checks that such a shift stays inside the visible rows. A
 * helper also runs an SQL string against the default connection and returns the rows as a table.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxRoundPanel;
using DevExpress.Data;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxClasses;

using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.UI
{
    public partial class popMappingColumnSelection : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        private readonly string ConnectionString = DDLService.GetDefaultConnectionString();

        /// <summary>
        /// The callback parameter must be exactly "up" or "down"; any other value, including a
        /// different letter case, does nothing.
        /// </summary>
        protected void grdColumnOrder_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            if (e.Parameters == "up")
                MoveSelection(-1);
            if (e.Parameters == "down")
                MoveSelection(1);
            
        }

        /// <summary>
        /// Offset -1 means one row up and +1 one row down; the method returns at once when no row
        /// is selected or when the shift would leave the grid.
        /// </summary>
        private void MoveSelection(int offset)
        {            
            if (grdColumnOrder.Selection.Count < 1)
                return;
            if (!CanMoveSelection(offset))
                return;

        }

        private bool CanMoveSelection(int offset)
        {
            int selectedIndexMin = int.MaxValue;
            int selectedIndexMax = int.MinValue;
            // Scans every visible row once and keeps the lowest and highest selected index, so a
            // gap in the selection is treated as one block.
            for (int i = 0; i < grdColumnOrder.VisibleRowCount; i++)
                if (grdColumnOrder.Selection.IsRowSelected(i))
                {
                    if (i < selectedIndexMin) selectedIndexMin = i;
                    if (i > selectedIndexMax) selectedIndexMax = i;
                }
            // Example with 5 visible rows and rows 0 and 2 selected: offset -1 gives 0-1 = -1, so
            // false; offset +1 gives 2+1 = 3 < 5, so true.
            return selectedIndexMin + offset > -1 && selectedIndexMax + offset < grdColumnOrder.VisibleRowCount;
        }

        /// <summary>
        /// Opens a new connection on each call, fills a DataTable through an adapter, and closes
        /// the connection before returning the table.
        /// </summary>
        protected DataTable GetControlData(string strSQL)
        {
            SqlConnection oConn = new SqlConnection(ConnectionString);
            SqlCommand oCmd = oConn.CreateCommand();
            oCmd.CommandText = strSQL;
            oConn.Open();
            SqlDataAdapter oAdapter = new SqlDataAdapter(oCmd);
            DataTable oTable = new DataTable();
            oAdapter.Fill(oTable);
            oConn.Close();
            return oTable;
        }
    }
}
