/*
 * Entry point that sets up log4net from the application configuration and hooks a last-chance
 * logger for unhandled exceptions, then hands MatchingService to the service control manager.
 */
using System;
using System.ServiceProcess;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.WindowsServices
{
    static class Program
    {

        static void Main()
        {
            // Configured before the handler is attached and before the service runs, so logging is
            // set up for both.
            log4net.Config.XmlConfigurator.Configure();
            // This code will log exceptions that are not handled elsewhere.
            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);


            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            { 
                new MatchingService()
            };
            // ServiceBase.Run blocks until the service stops, so Main returns only after shutdown.
            ServiceBase.Run(ServicesToRun);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            LoggingManager.LogGalveVoSystemError(string.Format("MatchingService Unhandled Exception: "), e);
        }
    }
}
