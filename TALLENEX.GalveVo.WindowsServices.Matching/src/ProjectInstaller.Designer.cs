using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TALLENEX.GalveVo.WindowsServices
{
    partial class ProjectInstaller
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller6 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller6
            // 
            this.serviceInstaller6.DisplayName = "TALLENEX.GalveVo.WindowsServices.Matching";
            this.serviceInstaller6.ServiceName = "TALLENEX.GalveVo.WindowsServices.Matching";
            this.serviceInstaller6.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.serviceInstaller6.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller6_AfterInstall);
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller6});
        }

        #endregion

        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller6;

    }
}
