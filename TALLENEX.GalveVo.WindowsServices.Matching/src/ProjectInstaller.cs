/*
 * Installer picked up through RunInstaller that registers the service as LocalSystem with
 * automatic start, then changes it to delayed automatic start. It installs the performance
 * counters after install and removes them after uninstall.
 */
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;
using TALLENEX.GalveVo.Utilities.WindowsServices;

namespace TALLENEX.GalveVo.WindowsServices
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);

            //Install Performance Counters
            GalveVoPerformanceCounters.Install();
        }

        protected override void OnAfterUninstall(IDictionary savedState)
        {
            base.OnAfterUninstall(savedState);

            GalveVoPerformanceCounters.Uninstall();
        }

        private void serviceInstaller6_AfterInstall(object sender, InstallEventArgs e)
        {
            // Runs once the service installer has registered the service, because the start mode
            // can only be changed for a service that already exists.
            ServiceStart.SetStartAutomaticDelayed(serviceInstaller6.ServiceName);
        }
    }
}
