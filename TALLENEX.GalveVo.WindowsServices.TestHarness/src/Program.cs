/*
 * Runs the test harness as a Windows service: log4net is configured from the application config
 * before anything logs, an AppDomain handler sends unhandled exceptions to the system error log,
 * and the service is handed to the service control runtime.
 */
using System;
using System.ServiceProcess;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.WindowsServices
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main()
        {
            log4net.Config.XmlConfigurator.Configure();
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            ServiceBase[] servicesToRun = new ServiceBase[] 
			{ 
				new TestHarness() 
			};
            // Blocks until the service stops.
            ServiceBase.Run(servicesToRun);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = (Exception)e.ExceptionObject;
            LoggingManager.LogGalveVoSystemError("TestHarness Unhandled Exception: ", exception);
        }
    }
}
