using TALLENEX.GalveVo.WorkflowActivities;
using System.ComponentModel;
using System.ServiceProcess;

namespace TALLENEX.GalveVo.WindowsServices
{
    internal class LDMTaggingService : ServiceBase
    {
        /// <summary>
        /// The basic container of ServiceBase instances
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// LDMTag Service constructor.
        /// </summary>
        public LDMTaggingService()
        {
            // The ServiceName set in InitializeComponent must stay equal to the ServiceName
            // registered by ProjectInstaller.
            this.InitializeComponent();
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Start command is sent to the service by the Service Control Manager (SCM) or when the operating system starts
        /// </summary>
        /// <param name="args">Data passed by the start command.</param>
        protected override void OnStart(string[] args)
        {
            // The activity is a shared instance that the service only starts and stops. An
            // exception thrown here makes the start fail for the SCM.
            LDMTaggingActivity.Instance.Start();
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Stop command is sent to the service by the Service Control Manager (SCM)
        /// </summary>
        protected override void OnStop()
        {
            // Stops the same instance that OnStart started.
            LDMTaggingActivity.Instance.Stop();
        }

        /// <summary>
        /// Clean up any resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "TALLENEX.GalveVo.WindowsServices.LDMTagging";
        }
    }
}
