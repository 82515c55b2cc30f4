/*
 * Starts background threads that inherit the caller's culture and log any exception from their
 * body instead of rethrowing it, so a failing worker does not end the process. All overloads
 * funnel into one method: the ThreadStart forms wrap their delegate, and the forms without an
 * apartment state use MTA. Sleep is the 50 ms pause used by polling loops such as TimeoutService.
 */
using System;
using System.Threading;
using DevExpress.Xpf.Printing.Service.Native.Services;
namespace DevExpress.Xpf.Printing.Service.Native {
    static class ThreadHelper {
        public static Thread StartThread(ThreadStart threadStart, ApartmentState apartmentState) {
            ParameterizedThreadStart startParameterized = delegate { threadStart.Invoke(); };
            return StartThread(startParameterized, apartmentState);
        }
        public static Thread StartThread(ThreadStart threadStart) {
            ParameterizedThreadStart startParameterized = delegate { threadStart.Invoke(); };
            return StartThread(startParameterized);
        }
        public static Thread StartThread(ParameterizedThreadStart threadStart, ApartmentState apartmentState) {
            var thread = new Thread(args => {
                try {
                    threadStart(args);
                } catch(Exception ex) {
                    ServiceContainer.Logger.Write(ex.ToString());
                }
            }) {
                // Culture is copied from the starting thread because a new thread would otherwise
                // get the default culture.
                CurrentCulture = Thread.CurrentThread.CurrentCulture,
                CurrentUICulture = Thread.CurrentThread.CurrentUICulture
            };
            thread.SetApartmentState(apartmentState);
            thread.Start();
            return thread;
        }
        public static Thread StartThread(ParameterizedThreadStart threadStart) {
            return StartThread(threadStart, ApartmentState.MTA);
        }
        public static void Sleep() {
            Thread.Sleep(50);
        }
    }
}
