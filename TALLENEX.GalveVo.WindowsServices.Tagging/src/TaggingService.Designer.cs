using System.ServiceProcess;

namespace TALLENEX.GalveVo.WindowsServices
{
    /// <summary>
    /// Implements the TaggingService - service class
    /// </summary>
    partial class TaggingService : ServiceBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaggingService"/> class.
        /// </summary>
        public TaggingService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Start command is sent to the service by the Service Control Manager (SCM) or when the operating system starts (for a service that starts automatically). 
        /// </summary>
        /// <param name="args">Data passed by the start command.</param>
        protected override void OnStart(string[] args)
        {
            TALLENEX.GalveVo.WorkflowActivities.TaggingActivity.Instance.Start();
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Stop command is sent to the service by the Service Control Manager (SCM). Specifies actions to take when a service stops running.
        /// </summary>
        protected override void OnStop()
        {
            TALLENEX.GalveVo.WorkflowActivities.TaggingActivity.Instance.Stop();
        }
    }
}
