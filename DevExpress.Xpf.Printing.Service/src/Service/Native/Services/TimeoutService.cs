/*
 * Polls a condition until it is true or a time limit passes, then throws a FaultException. The
 * limit defaults to 10000 ms and cannot be negative.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using DevExpress.Utils;
namespace DevExpress.Xpf.Printing.Service.Native.Services {
    public class TimeoutService : ITimeoutService {
        readonly long timeout;
        protected long Timeout {
            get { return timeout; }
        }
        public TimeoutService() : this(10000) { }
        public TimeoutService(long timeoutMilliseconds) {
            if(timeoutMilliseconds < 0)
                throw new ArgumentException("timeoutMilliseconds");
            timeout = timeoutMilliseconds;
        }
        public virtual void Do(Func<bool> conditionCheck) {
            Guard.ArgumentNotNull(conditionCheck, "conditionCheck");
            var watch = new Stopwatch();
            watch.Start();
            while(true) {
                // Each round sleeps 50 ms and checks the condition before the time, so even a zero
                // limit gets one check; 10000 ms allows about 200 checks.
                ThreadHelper.Sleep();
                if(conditionCheck()) {
                    return;
                }
                if(watch.Elapsed.TotalMilliseconds >= Timeout)
                    throw new FaultException("Timeout");
            }
        }
    }
}
