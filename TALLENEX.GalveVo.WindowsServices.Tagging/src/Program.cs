/*
 * Entry point of the Tagging Windows service: it loads the log4net settings, hooks a logger for
 * unhandled exceptions, and then hands a single TaggingService to the Service Control Manager.
 */
using System;
using System.ServiceProcess;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.WorkflowActivities;

namespace TALLENEX.GalveVo.WindowsServices
{
    /// <summary>
    /// Program Tagging Service
    /// </summary>
    static class Program
    {
        /// <summary>
        /// First function do execute
        /// </summary>
        static void Main()
        {
            log4net.Config.XmlConfigurator.Configure();
            // Subscribing before Run means exceptions that escape on any thread while the service
            // runs are logged before the process ends.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
                new TaggingService() 
            };
            // Run blocks until the service stops.
            ServiceBase.Run(ServicesToRun);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = (Exception)e.ExceptionObject;
            LoggingManager.LogGalveVoSystemError(string.Format("TaggingService Unhandled Exception: "), exception);
        }
    }
}
