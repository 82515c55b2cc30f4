/*
 * Sets the current thread's culture and UI culture from a request's first preferred language or
 * from a culture name, and logs any failure.
 */
using System;
using System.Web;
using System.Threading;
using System.Globalization;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.UI
{
    public class GlobalizationUtil : IDisposable
    {
        public GlobalizationUtil()
        {
            
        }
        public void Dispose()
        {
          
        }
        /// <summary>
        /// Sets the Culture Info as specified in the request header
        /// </summary>
        public static Boolean  setThreadCulture(HttpRequest Request )
        {
            // Any failure, such as a missing or empty language list or an unknown culture name, is
            // logged and reported as false, leaving the thread culture unchanged.
            string[] languages = Request.UserLanguages;
            try
            {
              CultureInfo ci = new CultureInfo(languages[0]);
              Thread.CurrentThread.CurrentCulture = ci;
              Thread.CurrentThread.CurrentUICulture = ci;
              return true;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
              return false;

            }
        }
        public static void setThreadCulture(string cultureName)
        {
            // Fallback culture applied to both culture settings when cultureName cannot be turned
            // into a CultureInfo. This overload does not report failure to the caller.
            string culture = "en-IE";
            try
            {
                CultureInfo ci = new CultureInfo(cultureName);
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;

            }
            catch (Exception ex)
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
                LoggingManager.LogGalveVoSystemError(ex);
            }
        } 
    }
}
