using System;
using System.Configuration;
using System.Diagnostics;
using System.Threading;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.WorkflowActivities
{
    /// <summary>
    /// Host of one workflow activity: Start() runs a thread that polls the work queue for the
    /// activity's waiting workers, hands each to DoWork and saves the outcome, so a succeeded
    /// worker moves on to the next activity; Stop() ends the thread once the worker in hand is done.
    /// </summary>
    public abstract class WorkflowActivity
    {
        /// <summary>
        /// appSettings key of the pause, in milliseconds, between two polls of an empty queue.
        /// </summary>
        private const string POLLING_INTERVAL_SETTING = "PollingInterval";
        private const int DEFAULT_POLLING_INTERVAL = 10000;

        /// <summary>
        /// Set by the activity when its counters exist (category installed by its service); null
        /// otherwise, and then not written.
        /// </summary>
        protected PerformanceCounter memoryPerformanceCounter;
        protected PerformanceCounter cpuPerformanceCounter;

        private readonly string connectionString;
        private readonly string activityName;
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        private IWorkflow workflow;
        private Thread pollingThread;
        private TimeSpan lastProcessorTime;
        private DateTime lastSampleTime;

        /// <summary>
        /// The grouping contexts name the rules and parameters of the activity's logic engine; the
        /// workflow is created without an engine, as Workflow keeps it but never runs it.
        /// </summary>
        protected WorkflowActivity(string connectionString, string activityName, GroupingContext rulesCacheContext, GroupingContext globalParametersContext, GroupingContext activityParametersContext)
        {
            this.connectionString = connectionString;
            this.activityName = activityName;
        }

        /// <summary>
        /// Processes one worker taken from the queue; true when it succeeded.
        /// </summary>
        protected abstract bool DoWork(Worker worker);

        /// <summary>
        /// Loads the activity map and starts polling; a database that cannot be read makes the
        /// start fail.
        /// </summary>
        public void Start()
        {
            workflow = Workflow.CreateWorkflow(connectionString, null);
            stopEvent.Reset();
            pollingThread = new Thread(Poll) { Name = activityName, IsBackground = true };
            pollingThread.Start();
            LoggingManager.Info(string.Format("{0} activity started, polling its work queue every {1} ms", activityName, GetPollingInterval()));
        }

        /// <summary>
        /// Waits for the worker in hand, if any, to finish.
        /// </summary>
        public void Stop()
        {
            stopEvent.Set();
            if (pollingThread != null)
            {
                pollingThread.Join();
                pollingThread = null;
            }
            LoggingManager.Info(string.Format("{0} activity stopped", activityName));
        }

        /// <summary>
        /// Takes waiting workers until the queue is empty, then pauses; a failed poll is logged and
        /// tried again after the pause.
        /// </summary>
        private void Poll()
        {
            int pollingInterval = GetPollingInterval();
            do
            {
                try
                {
                    UpdatePerformanceCounters();
                    Worker worker;
                    while (!stopEvent.WaitOne(0) && (worker = workflow.GetNextWorker(activityName)) != null)
                    {
                        RunWorker(worker);
                    }
                }
                catch (Exception ex)
                {
                    LoggingManager.LogGalveVoSystemError(string.Format("{0} activity failed to poll its work queue", activityName), ex);
                }
            }
            while (!stopEvent.WaitOne(pollingInterval));
        }

        /// <summary>
        /// The worker arrives InProcess; a worker the activity cancelled keeps that state, any
        /// other ends ProcessingSucceeded or ProcessingFailed.
        /// </summary>
        private void RunWorker(Worker worker)
        {
            LoggingManager.Info(string.Format("{0} activity took worker {1} ({2})", activityName, worker.Id, worker.Name));
            bool success = false;
            try
            {
                success = DoWork(worker);
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("{0} activity failed to process worker {1}", activityName, worker.Name), ex);
            }

            if (worker.Status != WorkState.AdHocDataProcessingCancelled)
            {
                worker.Status = success ? WorkState.ProcessingSucceeded : WorkState.ProcessingFailed;
            }
            workflow.UpdateWorkerStatus(worker, 0);
            LoggingManager.Info(string.Format("{0} activity finished worker {1}: {2}", activityName, worker.Id, worker.Status));
        }

        private static int GetPollingInterval()
        {
            int pollingInterval;
            if (!int.TryParse(ConfigurationManager.AppSettings[POLLING_INTERVAL_SETTING], out pollingInterval))
            {
                pollingInterval = DEFAULT_POLLING_INTERVAL;
            }
            return pollingInterval;
        }

        /// <summary>
        /// Available memory of the machine in bytes, and the CPU share in percent this process used
        /// since the previous poll.
        /// </summary>
        private void UpdatePerformanceCounters()
        {
            if (memoryPerformanceCounter != null)
            {
                memoryPerformanceCounter.RawValue = (long)new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory;
            }
            if (cpuPerformanceCounter != null)
            {
                TimeSpan processorTime = Process.GetCurrentProcess().TotalProcessorTime;
                DateTime now = DateTime.Now;
                if (lastSampleTime != DateTime.MinValue)
                {
                    cpuPerformanceCounter.RawValue = (long)(100 * (processorTime - lastProcessorTime).TotalMilliseconds / (now - lastSampleTime).TotalMilliseconds / Environment.ProcessorCount);
                }
                lastProcessorTime = processorTime;
                lastSampleTime = now;
            }
        }
    }
}
