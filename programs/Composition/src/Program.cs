using System;
using System.ServiceProcess;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.WindowsServices
{
    /// <summary>
    /// Starts the Composition activity (CompositionActivity, 036) as a service, in the shape of the matching service (033).
    /// </summary>
    static class Program
    {
        static void Main()
        {
            log4net.Config.XmlConfigurator.Configure();
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            ServiceBase.Run(new ServiceBase[] { new CompositionService() });
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            LoggingManager.LogGalveVoSystemError("CompositionService Unhandled Exception: ", (Exception)args.ExceptionObject);
        }
    }
}
