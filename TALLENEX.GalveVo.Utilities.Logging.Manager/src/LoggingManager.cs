/*
 * Records each run of a named process, times sections of code, and forwards system error, business
 * error, debug and info messages to fixed log4net loggers. A process instance comes from
 * LogGalveVoProcess, which inserts a Started row into adm.process_log and keeps its identity. The
 * caller then sets counts and status through ProcessSucceeded, ProcessFailed or
 * UpdateProcessDetails. Disposing the instance stamps the end time and duration, rewrites the same
 * row and logs the final details. A performance instance logs a start line naming the calling
 * class and method, and disposing it logs the elapsed time, so a using block around the work times
 * it.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using System.Configuration;
using log4net;
using log4net.Util;

namespace TALLENEX.GalveVo.Utilities.Logging.Manager
{
    public class LoggingManager : IDisposable
    {
        private const string PROCESS_STARTED_STATUS = "Started";
        private const string PROCESS_COMPLETED_STATUS = "Completed";
        private const string PROCESS_FAILED_STATUS = "Failed";

        /// <summary>
        /// Each logger is looked up by name in the log4net configuration, which decides where its
        /// output goes.
        /// </summary>
        private static readonly ILog GalveVoProcessLog = log4net.LogManager.GetLogger("GalveVo.ProcessLog");
        private static readonly ILog GalveVoPerformanceLog = log4net.LogManager.GetLogger("GalveVo.PerformanceLog");
        private static readonly ILog GalveVoSystemErrorLog = log4net.LogManager.GetLogger("GalveVo.SystemError");
        private static readonly ILog GalveVoBusinessErrorLog = log4net.LogManager.GetLogger("GalveVo.BusinessError");
        private static readonly ILog GalveVoDebugLog = log4net.LogManager.GetLogger("GalveVo.Debug");

        /// <summary>
        /// Taken in the constructor; Dispose measures _ProcessTimeSpan from here to _EndTime.
        /// </summary>
        private readonly DateTime _StartTime;
        private DateTime _EndTime;
        private TimeSpan _ProcessTimeSpan;
        /// <summary>
        /// Selects the branch Dispose runs: Process rewrites the SQL row and logs the details,
        /// while Performance only logs the elapsed time.
        /// </summary>
        private readonly Activities _Activity;
        private string _CallerDetails;

        public ILog Log { get; set; }
        public ProcessLogDetails ProcessLogDetails { get; set; }
        /// <summary>
        /// Shown in parentheses in the performance start line; only the
        /// LogGalveVoPerformance(object) overload sets it.
        /// </summary>
        public object _performanceExtraInfo;

        enum Activities
        {
            Process = 1,
            Performance
        };

        /// <summary>
        /// This constructor is not public, so instances come only from the static factories, which
        /// fill in ProcessLogDetails or the caller details.
        /// </summary>
        LoggingManager(Activities activity)
        {
            _Activity = activity;
            _StartTime = DateTime.Now;
        }

        /// <summary>
        /// Process instances need ProcessLogDetails set, so create them only through
        /// LogGalveVoProcess.
        /// </summary>
        public void Dispose()
        {
            _EndTime = DateTime.Now;
            _ProcessTimeSpan = _EndTime.Subtract(_StartTime);

            // The global context properties are refreshed before the SQL update and the Info call,
            // so appenders that read them see the final status, counts, end time and duration.
            if (_Activity == Activities.Process)
            {
                ProcessLogDetails.EndTime = DateTime.Now;
                ProcessLogDetails.TimeSpan = _ProcessTimeSpan;
                SetLogMessageProperties();
                UpdateLogProcessToSql();
                GalveVoProcessLog.Info(ProcessLogDetails);
            }

            if (_Activity == Activities.Performance)
            {
                // Uses the callback overload, so the string is formatted only if Info is enabled.
                // The span prints in TimeSpan's default form, for example 00:00:01.2500000 for
                // 1.25 seconds.
                GalveVoPerformanceLog.Info(() => string.Format("{0} - {1}", _CallerDetails, _ProcessTimeSpan));
            }
        }

        public static LoggingManager LogGalveVoProcess(string processName, string dataSourceName)
        {
            // Status starts as Started and Id as 0; the properties are published before the insert
            // so the start entry carries them.
            var log = new LoggingManager(Activities.Process) { ProcessLogDetails = new ProcessLogDetails { ProcessName = processName, DataSourceName = dataSourceName, StartTime = DateTime.Now, Status = PROCESS_STARTED_STATUS } };
            log.SetLogMessageProperties();
            // Id becomes the scope_identity of the new row, or -1 if the insert failed; Dispose
            // later updates the row where log_id equals this Id.
            log.ProcessLogDetails.Id = log.InsertLogProcessToSql();
            GalveVoProcessLog.Info(log.ProcessLogDetails);
            return log;
        }

        public static LoggingManager LogGalveVoPerformance()
        {
            // The caller is found by walking the stack past LoggingManager frames, so it names the
            // code that asked for the timing.
            var log = new LoggingManager(Activities.Performance) { _CallerDetails = GetCallerDetails().ToString() };
            
            GalveVoPerformanceLog.Info(() => string.Format("{0} - Started", log._CallerDetails));
            return log;
        }

        public static LoggingManager LogGalveVoPerformance(object info)
        {
            var log = new LoggingManager(Activities.Performance) { _CallerDetails = GetCallerDetails().ToString(), _performanceExtraInfo = info };

            GalveVoPerformanceLog.Info(() => string.Format("{0} ({1})- Started", log._CallerDetails, log._performanceExtraInfo));
            return log;
        }



        /// <summary>
        /// updateCount defaults to 0, not null, so an omitted value is stored as 0, while an
        /// explicit null is stored as DBNull.
        /// </summary>
        public void ProcessSucceeded(long? exceptionCount, long? insertCount, long? updateCount = 0)
        {
            UpdateProcessDetails(exceptionCount, insertCount, updateCount);
            ProcessLogDetails.Status = PROCESS_COMPLETED_STATUS;
        }

        /// <summary>
        /// The exception and insert counts default to null and are stored as DBNull. Failed is set
        /// after UpdateProcessDetails has set Completed, so the order of these two lines decides
        /// the final status.
        /// </summary>
        public void ProcessFailed(long? exceptionCount = null, long? insertCount = null, long? updateCount = 0)
        {
            UpdateProcessDetails(exceptionCount, insertCount, updateCount);
            ProcessLogDetails.Status = PROCESS_FAILED_STATUS;
        }

        /// <summary>
        /// Overwrites all three counts, nulls included, and marks the process Completed; these
        /// values reach SQL only when Dispose runs.
        /// </summary>
        public void UpdateProcessDetails(long? exceptionCount, long? insertCount, long? updateCount = 0)
        {
            ProcessLogDetails.ExceptionCount = exceptionCount;
            ProcessLogDetails.InsertCount = insertCount;
            ProcessLogDetails.UpdateCount = updateCount;
            ProcessLogDetails.Status = PROCESS_COMPLETED_STATUS;
        }

        /// <summary>
        /// Copies every field of ProcessLogDetails into log4net's GlobalContext, which all threads
        /// and loggers share, so layouts can print them. When several process instances exist,
        /// later entries show the values of the last one to set them.
        /// </summary>
        void SetLogMessageProperties()
        {
            GlobalContext.Properties["ProcessName"] = ProcessLogDetails.ProcessName;
            GlobalContext.Properties["DataSourceName"] = ProcessLogDetails.DataSourceName;
            GlobalContext.Properties["StartTime"] = ProcessLogDetails.StartTime;
            GlobalContext.Properties["Status"] = ProcessLogDetails.Status;
            GlobalContext.Properties["ExceptionCount"] = ProcessLogDetails.ExceptionCount;
            GlobalContext.Properties["InsertCount"] = ProcessLogDetails.InsertCount;
            GlobalContext.Properties["UpdateCount"] = ProcessLogDetails.UpdateCount;
            GlobalContext.Properties["EndTime"] = ProcessLogDetails.EndTime;
            GlobalContext.Properties["AlertSeverity"] = ProcessLogDetails.AlertSeverity;
            GlobalContext.Properties["AlertDescription"] = ProcessLogDetails.AlertDescription;
            // Before Dispose runs, TimeSpan holds its default value, so this gives 00:00:00.
            GlobalContext.Properties["Duration"] = ProcessLogDetails.TimeSpan.ToString();
        }

        public static void LogGalveVoSystemError(Exception exception)
        {
            // Passes a null message, so only the exception describes the error.
            LogGalveVoSystemError(null, exception);
        }

        public static void LogGalveVoSystemError(object message, Exception exception)
        {
            GalveVoSystemErrorLog.Error(message, exception);
        }

        public static void LogGalveVoBusinessError(object message)
        {
            // Business errors are written at Warn level, not Error.
            GalveVoBusinessErrorLog.Warn(message);
        }

        public static void Debug(object message)
        {
            // Pushes the caller's Class.Method onto this thread's GalveVoDebug context stack for
            // this one call; disposing the using block pops it again.
            var stackTrace = log4net.ThreadContext.Stacks["GalveVoDebug"];
            var methodAndClassName = GetCallerDetails();
            using (stackTrace.Push(methodAndClassName.ToString()))
            {
                GalveVoDebugLog.Debug(message);
            }
        }

        public static void Info(object message)
        {
            var stackTrace = log4net.ThreadContext.Stacks["GalveVoInfo"];
            var methodAndClassName = GetCallerDetails();
            using (stackTrace.Push(methodAndClassName.ToString()))
            {
                // Written at Info level on the debug logger, with the caller kept on the separate
                // GalveVoInfo stack.
                GalveVoDebugLog.Info(message);
            }
        }

        private static ClassAndMethod GetCallerDetails()
        {
            ClassAndMethod classAndMethod = new ClassAndMethod{ClassName = "Unknown", MethodName = "Unknown"};
            // Frames are walked from the innermost outward, and the first one declared outside
            // LoggingManager and Log4NetExtensionMethods is taken as the caller. If no frame
            // qualifies, both names stay Unknown.
            StackTrace myStackTrace = new StackTrace(false);
            for (int i = 0; i <= myStackTrace.FrameCount - 1; i++)
            {
                StackFrame sf = myStackTrace.GetFrame(i);
                MethodBase mb = sf.GetMethod();
                if (!mb.DeclaringType.Equals(typeof(LoggingManager)) && !mb.DeclaringType.Equals(typeof(Log4NetExtensionMethods)))
                {
                    // For a method Run on type My.Jobs.Loader, ToString later gives
                    // My.Jobs.Loader.Run.
                    classAndMethod.ClassName = mb.ReflectedType.FullName;
                    classAndMethod.MethodName = mb.Name;
                    break;
                }
            }
            return classAndMethod;
        }

        private SqlParameter[] GetSqlParameters()
        {
            // Builds one parameter per column from the current ProcessLogDetails and maps null
            // values to DBNull. The insert ignores @LogId, which only the update's where clause
            // reads, and TimeLogged is the current time.
            SqlParameter[] parameters = 
            {
                new SqlParameter("@LogId", (object)ProcessLogDetails.Id ?? DBNull.Value),
                new SqlParameter("@ProcessName", ProcessLogDetails.ProcessName ?? (object) DBNull.Value),
                new SqlParameter("@DataSourceName", ProcessLogDetails.DataSourceName ?? (object) DBNull.Value),
                new SqlParameter("@Status", ProcessLogDetails.Status ?? (object) DBNull.Value),
                new SqlParameter("@ExceptionCount", ProcessLogDetails.ExceptionCount ?? (object) DBNull.Value),
                new SqlParameter("@InsertCount", ProcessLogDetails.InsertCount ?? (object) DBNull.Value),
                new SqlParameter("@UpdateCount", ProcessLogDetails.UpdateCount ?? (object) DBNull.Value),
                new SqlParameter("@StartTime", ProcessLogDetails.StartTime ?? (object) DBNull.Value),
                new SqlParameter("@EndTime", ProcessLogDetails.EndTime ?? (object) DBNull.Value),
                new SqlParameter("@AlertSeverity", ProcessLogDetails.AlertSeverity ?? (object) DBNull.Value),
                new SqlParameter("@AlertDescription", ProcessLogDetails.AlertDescription ?? (object) DBNull.Value),
                new SqlParameter("@TimeLogged", DateTime.Now),
                new SqlParameter("@Duration", ProcessLogDetails.TimeSpan.ToString() ?? (object) DBNull.Value)
            };
            return parameters;
        }

        private int InsertLogProcessToSql()
        {
            // scope_identity() returns the new log_id as a SQL numeric, which arrives as a decimal
            // for ExecuteSqlCommand to convert.
            const string insertStatement = @"insert into adm.process_log (process_name, data_source_name, status, exception_count, start_time, end_time, alert_severity, alert_desc, time_logged, duration, insert_count, update_count) values (@ProcessName, @DataSourceName, @Status, @ExceptionCount, @StartTime, @EndTime, @AlertSeverity, @AlertDescription, @TimeLogged, @Duration, @InsertCount, @UpdateCount); select scope_identity() ";
            return ExecuteSqlCommand(insertStatement);
        }

        private int UpdateLogProcessToSql()
        {
            // select 0.0 yields a decimal, so the same conversion in ExecuteSqlCommand returns 0
            // for updates.
            const string updateSatement = @"update adm.process_log set process_name = @ProcessName, data_source_name = @DataSourceName, status = @Status, exception_count = @ExceptionCount, insert_count = @InsertCount,update_count = @UpdateCount,start_time = @StartTime, end_time = @EndTime, alert_severity = @AlertSeverity, alert_desc = @AlertDescription, time_logged = @TimeLogged, duration = @Duration where log_id = @LogId; select 0.0 ";
            return ExecuteSqlCommand(updateSatement);
        }

        private int ExecuteSqlCommand(string commandString)
        {
            try
            {
                // Reads the DefaultConnectionString entry from the application config and opens a
                // new connection for each command.
                using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand(commandString, conn))
                    {
                        SqlParameter[] parameters = GetSqlParameters();
                        cmd.Parameters.AddRange(parameters);
                        conn.Open();
                        object identity = cmd.ExecuteScalar();
                        // The scalar is cast directly to decimal, so every statement passed here
                        // must end with a select that yields a decimal.
                        return Decimal.ToInt32((decimal) identity);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception, such as a missing connection string or a failed cast, is logged
                // to the system error logger and returned as -1 instead of reaching the caller.
                LogGalveVoSystemError(string.Format("Logging {0} to SQL failed", ProcessLogDetails.ProcessName), exception);
                return -1;
            }
        }

        /// <summary>
        /// Holds the caller found by GetCallerDetails; ToString joins the two names with a dot.
        /// </summary>
        private struct ClassAndMethod
        {
            public string ClassName;
            public string MethodName;

            public override string ToString()
            {
                return ClassName + "." + MethodName;
            }
        }
    }
}
