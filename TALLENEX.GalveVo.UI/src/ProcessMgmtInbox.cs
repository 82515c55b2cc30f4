namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// The process-management inbox user control that ctlDashboard and ctlExceptionsSummary embed
    /// (field procMgmtInbox); they only hold it, so it adds nothing to BaseControl.
    /// </summary>
    public class ProcessMgmtInbox : BaseControl
    {
    }
}
