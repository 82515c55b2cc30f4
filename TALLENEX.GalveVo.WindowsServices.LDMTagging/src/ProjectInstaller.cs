using TALLENEX.GalveVo.Utilities.WindowsServices;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TALLENEX.GalveVo.WindowsServices
{
    /// <summary>
    /// RunInstaller(true) lets installutil find and run this installer.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// ServiceInstaller needs a ServiceProcessInstaller in the same Installers collection; this
        /// one runs the service as LocalSystem.
        /// </summary>
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller5;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Override method for install the perfomance counters.
        /// </summary>
        /// <param name="savedState"></param>
        protected override void OnAfterInstall(System.Collections.IDictionary savedState)
        {
            base.OnAfterInstall(savedState);
            // Counters are created only after base has run the service installers, so a failed
            // service install leaves no category.
            GalveVoPerformanceCounters.Install();
        }

        /// <summary>
        /// Override metod for uninstall the perfomance counters.
        /// </summary>
        /// <param name="savedState"></param>
        protected override void OnAfterUninstall(System.Collections.IDictionary savedState)
        {
            base.OnAfterUninstall(savedState);
            GalveVoPerformanceCounters.Uninstall();
        }

        /// <summary>
        /// Change the start up type of the service.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void serviceInstaller5_AfterInstall(object sender, InstallEventArgs e)
        {
            // ServiceStartMode on this framework has no delayed option, so the delay is applied
            // once the service exists.
            ServiceStart.SetStartAutomaticDelayed(this.serviceInstaller5.ServiceName);
        }

        /// <summary>
        /// Clean up any resources being used.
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
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller5 = new ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller5
            // 
            this.serviceInstaller5.DisplayName = "TALLENEX.GalveVo.WindowsServices.LDMTagging";
            this.serviceInstaller5.ServiceName = "TALLENEX.GalveVo.WindowsServices.LDMTagging";
            this.serviceInstaller5.StartType = ServiceStartMode.Automatic;
            this.serviceInstaller5.AfterInstall += new InstallEventHandler(this.serviceInstaller5_AfterInstall);
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new Installer[] {
                this.serviceProcessInstaller1,
                this.serviceInstaller5});
        }
    }
}
