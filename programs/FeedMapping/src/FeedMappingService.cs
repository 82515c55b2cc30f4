/*
 * Runs as a Windows service that starts the shared FeedMappingActivity instance when the service
 * starts and stops it when the service stops.
 */
using System.ServiceProcess;
using TALLENEX.GalveVo.WorkflowActivities;

namespace TALLENEX.GalveVo.WindowsServices
{
    class FeedMappingService : ServiceBase
    {
        public FeedMappingService()
        {
            ServiceName = "TALLENEX.GalveVo.WindowsServices.FeedMapping";
        }

        protected override void OnStart(string[] args)
        {
            FeedMappingActivity.Instance.Start();
        }

        protected override void OnStop()
        {
            FeedMappingActivity.Instance.Stop();
        }
    }
}
