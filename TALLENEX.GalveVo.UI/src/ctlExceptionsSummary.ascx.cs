using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxRoundPanel;
using DevExpress.Data.Linq;
using DevExpress.Web.ASPxPivotGrid;

using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Utilities.Lookups;
using TALLENEX.GalveVo.Framework.ContractModel;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Exceptions summary.
    /// </summary>
    public class ctlExceptionsSummary : BaseControl
    {
        protected DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel rplExceptions;
        protected DevExpress.Web.ASPxHiddenField.ASPxHiddenField hParams;
        protected ProcessMgmtInbox procMgmtInbox;

        /// <summary>
        /// Init the page culture.
        /// </summary>
        /// <param name="sender">Info for sender.</param>
        /// <param name="e">Info for event.</param>
        
        protected void Page_Init(object sender, EventArgs e)
        {
            GlobalizationUtil.setThreadCulture(System.Web.HttpContext.Current.Request);
        }

        /// <summary>
        /// Load the page.
        /// </summary>
        /// <param name="sender">Info for sender.</param>
        /// <param name="e">Info for event.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
         
        }

        /// <summary>
        /// The dashboard-tab branch is empty, so only the base initialisation has any effect.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();
            if (((pagACInvest)Page).LastLoadedTabControl == BasePage.ControlTabType.Dashboard)
            {
                
            }
           
        }
    }
}
