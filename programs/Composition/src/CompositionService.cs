/*
 * Runs the composition activity as a Windows service: starting the service starts the shared
 * activity instance, and stopping it stops that instance.
 */
using System.ServiceProcess;
using TALLENEX.GalveVo.WorkflowActivities;

namespace TALLENEX.GalveVo.WindowsServices
{
    class CompositionService : ServiceBase
    {
        public CompositionService()
        {
            ServiceName = "TALLENEX.GalveVo.WindowsServices.Composition";
        }

        protected override void OnStart(string[] args)
        {
            CompositionActivity.Instance.Start();
        }

        protected override void OnStop()
        {
            CompositionActivity.Instance.Stop();
        }
    }
}
