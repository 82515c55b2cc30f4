/*
 * Runs the matching work as a Windows service: start and stop requests from the service control
 * manager are forwarded to the shared MatchingActivity instance.
 */
using System.ServiceProcess;
using TALLENEX.GalveVo.WorkflowActivities;

namespace TALLENEX.GalveVo.WindowsServices
{
    partial class MatchingService : ServiceBase
    {
        public MatchingService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            MatchingActivity.Instance.Start();
        }

        protected override void OnStop()
        {
            MatchingActivity.Instance.Stop();
        }

    }
}
