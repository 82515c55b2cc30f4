/*
 * Page shell for role administration, holding a panel, a tree list and a process data source. All
 * behaviour comes from markup and the base control, since both page handlers are empty.
 */
using System;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxRoundPanel;
using DevExpress.Web.ASPxTreeList;

namespace TALLENEX.GalveVo.UI
{
    public class ctlRoleAdmin : BaseControl
    {
        protected ASPxRoundPanel Rpnl;
        protected ASPxTreeList Tl;
        protected ObjectDataSource ProcessObjDs;

        #region Events

        /// <summary>
        /// Both handlers are intentionally left empty.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        #endregion Events

    }
}
