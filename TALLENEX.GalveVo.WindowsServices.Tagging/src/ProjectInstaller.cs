using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TALLENEX.GalveVo.WindowsServices
{
    /// <summary>
    /// Implements the ProjectInstaller - installer class
    /// </summary>
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectInstaller"/> class.
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void OnAfterInstall(System.Collections.IDictionary savedState)
        {
            // Runs after all child installers, so the counters are created only once the service
            // is registered.
            base.OnAfterInstall(savedState);
            // Creates the performance counters after install
            GalveVoPerformanceCounters.Install();
        }

        protected override void OnAfterUninstall(System.Collections.IDictionary savedState)
        {
            // Counters are removed only after the service itself has been uninstalled.
            base.OnAfterUninstall(savedState);
            // Remove the performance counters after uninstall
            GalveVoPerformanceCounters.Uninstall();
        }

        /// <summary>
        /// Runs only after the service exists. Delayed start is set here because the designer's
        /// StartType gives plain automatic start.
        /// </summary>
        private void serviceInstaller8_AfterInstall(object sender, InstallEventArgs e)
        {
            // Set this service to delayed start
            TALLENEX.GalveVo.Utilities.WindowsServices.ServiceStart.SetStartAutomaticDelayed(serviceInstaller8.ServiceName);
        }
    }
}
