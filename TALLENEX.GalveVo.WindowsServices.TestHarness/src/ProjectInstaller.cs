using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;
using TALLENEX.GalveVo.Utilities.WindowsServices;

namespace TALLENEX.GalveVo.WindowsServices
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller9;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This method overrides the System.Configuration.Install.Installer.OnAfterInstall method
        /// </summary>
		/// <param name="savedState">An System.Collections.IDictionary that represents the state of a computer, 
		/// such as the registry settings on a computer before installation occurred.
        /// </param>
        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);
            // Counters are set up only after the installers added in InitializeComponent have done
            // their work.
            GalveVoPerformanceCounters.Install();
        }

        /// <summary>
        /// This method overrides the System.Configuration.Install.Installer.OnAfterUninstall method
        /// </summary>
		/// <param name="savedState">An System.Collections.IDictionary that represents the state of a computer, 
		/// such as the registry settings on a computer before installation occurred.
        /// </param>
        protected override void OnAfterUninstall(IDictionary savedState)
        {
            base.OnAfterUninstall(savedState);
            GalveVoPerformanceCounters.Uninstall();
        }

        private void serviceInstaller9_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
        {
            // Runs only after the service has been registered, so the name is already known to the
            // service control manager. It turns the Automatic start type set below into a delayed
            // automatic start.
            ServiceStart.SetStartAutomaticDelayed(serviceInstaller9.ServiceName);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The service runs as LocalSystem, so no user name or password is stored.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller9 = new ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller9
            // 
            this.serviceInstaller9.DisplayName = "AC.GalveVo.WindowsServices.TestHarness";
            this.serviceInstaller9.ServiceName = "AC.GalveVo.WindowsServices.TestHarness";
            this.serviceInstaller9.StartType = ServiceStartMode.Automatic;
            this.serviceInstaller9.AfterInstall += new InstallEventHandler(this.serviceInstaller9_AfterInstall);
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller9});
        }
    }
}
