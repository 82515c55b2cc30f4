/*
 * Writes log lines to System.Diagnostics.Trace only when the "Xpf.Printing" trace switch is at
 * Info level or higher. A null message becomes empty, and an optional prefix adds the local time
 * with milliseconds.
 */
using System;
using System.Diagnostics;
namespace DevExpress.Xpf.Printing.Service.Native.Services {
    public class LoggingService : ILoggingService {
        readonly TraceSwitch traceSwitch = new TraceSwitch("Xpf.Printing", string.Empty);
        public LoggingService() {
        }
        public virtual void Write(string message, bool shouldPlaceTimeStamp) {
            message = message ?? string.Empty;
            if(shouldPlaceTimeStamp)
                message = string.Format("[{0:T}.{0:fff}] {1}", DateTime.Now, message);
            Trace.WriteLineIf(traceSwitch.TraceInfo, message);
        }
    }
}
