using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System;
using System.ServiceProcess;

namespace TALLENEX.GalveVo.WindowsServices
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            log4net.Config.XmlConfigurator.Configure();
            // Define event handler for unhandled exceptions.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new LDMTaggingService()
            };
            // Run blocks until the service stops and only works when the process is launched by
            // the Service Control Manager.
            ServiceBase.Run(ServicesToRun);
        }

        /// <summary>
        /// Method for handle Unhandled Exceptions
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // This only logs; the process still terminates once the handler returns.
            Exception ex = (Exception)e.ExceptionObject;
            LoggingManager.LogGalveVoSystemError(
                String.Format("LDMTaggingService Unhandled Exception: "),
                ex
            );
        }
    }
}
