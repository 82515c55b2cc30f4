using System.ServiceProcess;

namespace TALLENEX.GalveVo.WindowsServices
{
    /// <summary>
    /// Implements the TaggingService - service class
    /// </summary>
    partial class TaggingService
    {
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Components are disposed only on an explicit Dispose, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Always called so ServiceBase releases its own resources.
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "TALLENEX.GalveVo.WindowsServices.Tagging";
        }

        #endregion

    }
}
