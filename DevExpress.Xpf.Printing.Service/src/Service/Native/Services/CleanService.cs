/*
 * Runs a background loop that repeatedly deletes stored and exported documents older than the
 * configured keep interval. Start reads the interval from configuration and launches the loop on
 * its own thread. Each pass sleeps for the interval, then deletes outdated records in one
 * transaction. When the loop throws, it logs the error, clears the started flag and calls Start
 * again, which launches a new loop.
 */
using System;
using System.Threading;
using DevExpress.Xpf.Printing.Service.Native.DAL;
using DevExpress.Xpo;
using DevExpress.Xpf.Printing.Service.ConfigSections.Native;

namespace DevExpress.Xpf.Printing.Service.Native.Services {
    public class CleanService : ICleanService {
        Boolean isStarted;

        void Process(Int32 keepInterval) {
            try {
                while(true) {
                    // Worked example: with a keepInterval of 60000 ms, each pass waits one minute
                    // and then uses a cutoff of one minute before the current UTC time.
                    Thread.Sleep(keepInterval);
                    var criteria = DateTime.UtcNow.AddMilliseconds(-keepInterval);
                    Clean(criteria);
                }
            } catch(Exception fail) {
                ServiceContainer.Logger.Write("Can't clean - {0}", fail);
                isStarted = false;
                Start();
            }
        }

        void Clean(DateTime criteria) {
            using(var session = ServiceContainer.SessionUtility.CreateTransactionDALSession()) {
                CleanCore(criteria, session);
                // Both deletions are committed together. If either throws, the commit is skipped
                // and the exception reaches the loop in Process.
                session.CommitChanges();
            }
        }
        protected virtual void CleanCore(DateTime criteria, Session session) {
            session.Delete(StoredDocument.FindOutdated(criteria, session));
            session.Delete(ExportedDocument.FindOutdated(criteria, session));
        }
        public void Start() {
            // The lock and the flag keep repeated Start calls from running more than one cleaning
            // loop. The interval falls back to the default constant when no document store section
            // is configured.
            lock(this) {
                if(isStarted)
                    return;
                var keepInterval = (ServiceContainer.ConfigurationContainer.DocumentStore != null) ? ServiceContainer.ConfigurationContainer.DocumentStore.KeepInterval : ConfigurationDefaultConstants.DocumentStoreKeepInterval;
                ThreadHelper.StartThread(() => Process(keepInterval));
                isStarted = true;
            }
        }
    }
}
