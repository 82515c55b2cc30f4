/*
 * Tests the static logging entry points by pointing log4net at an in-memory appender and reading
 * back the events each named logger received. xUnit builds a fresh instance for every test, and
 * its constructor resets the repository before attaching its own appender, so events from earlier
 * tests never reach the assertions. The tests drive error calls, a disposable performance scope
 * and a process run in turn. Each is checked through the level, rendered message and exception of
 * the captured events.
 */
using System;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using Xunit;

namespace TALLENEX.GalveVo.Utilities.Logging.Manager.Tests
{
    public class LoggingManagerTests
    {
        private readonly MemoryAppender _appender = new MemoryAppender();

        public LoggingManagerTests()
        {
            // The programs configure log4net from their App.config; here the default repository
            // gets an in-memory appender instead.
            var repository = LogManager.GetRepository(typeof(LoggingManager).Assembly);
            // The reset removes appenders and settings left by earlier test instances, so only
            // this instance's appender is attached to the shared repository.
            repository.ResetConfiguration();
            BasicConfigurator.Configure(repository, _appender);
        }

        private LoggingEvent[] Events(string loggerName)
        {
            // The appender receives events from every logger in the repository, so only those with
            // exactly this logger name are counted.
            return _appender.GetEvents().Where(e => e.LoggerName == loggerName).ToArray();
        }

        [Fact]
        public void ErrorsGoToTheirOwnLoggers()
        {
            var failure = new InvalidOperationException("boom");

            LoggingManager.LogGalveVoSystemError("Load failed", failure);
            LoggingManager.LogGalveVoBusinessError("Feed file missing");

            var system = Assert.Single(Events("GalveVo.SystemError"));
            Assert.Equal(Level.Error, system.Level);
            Assert.Equal("Load failed", system.RenderedMessage);
            // Assert.Same checks reference equality: the event must hold the very exception object
            // that was passed in.
            Assert.Same(failure, system.ExceptionObject);
            var business = Assert.Single(Events("GalveVo.BusinessError"));
            // A business error is logged at Warn, not Error.
            Assert.Equal(Level.Warn, business.Level);
            Assert.Equal("Feed file missing", business.RenderedMessage);
        }

        [Fact]
        public void PerformanceScopeLogsStartAndElapsedTimeForItsCaller()
        {
            using (LoggingManager.LogGalveVoPerformance("step 1"))
            {
            }

            var events = Events("GalveVo.PerformanceLog");
            Assert.Equal(2, events.Length);
            // The caller is the full type name plus the method name, e.g.
            // "TALLENEX.GalveVo.Utilities.Logging.Manager.Tests.LoggingManagerTests.PerformanceScopeLogsStartAndElapsedTimeForItsCaller".
            // The label appears in parentheses on the start message only.
            string caller = typeof(LoggingManagerTests).FullName + "." + nameof(PerformanceScopeLogsStartAndElapsedTimeForItsCaller);
            Assert.Equal(caller + " (step 1)- Started", events[0].RenderedMessage);
            // The end message carries the elapsed time, which begins "00:" because the empty scope
            // lasts far less than an hour.
            Assert.StartsWith(caller + " - 00:", events[1].RenderedMessage);
        }

        [Fact]
        public void ProcessRunWithoutDatabaseIsLoggedAsFailed()
        {
            // No DefaultConnectionString is configured here, so the insert fails, is logged as a
            // system error and the run keeps the id -1.
            LoggingManager process;
            using (process = LoggingManager.LogGalveVoProcess("Acquisition.2DImport", "feed.csv"))
            {
                // The id is already -1 inside the using block, so the failed insert happened when
                // the run was started.
                Assert.Equal(-1, process.ProcessLogDetails.Id);
                process.ProcessFailed();
            }

            Assert.Equal("Failed", process.ProcessLogDetails.Status);
            Assert.Null(process.ProcessLogDetails.InsertCount);
            Assert.NotNull(process.ProcessLogDetails.EndTime);
            // One run gives exactly two process log events and two system errors. Both errors
            // carry the same message, built from the process name.
            Assert.Equal(2, Events("GalveVo.ProcessLog").Length);
            var errors = Events("GalveVo.SystemError");
            Assert.Equal(2, errors.Length);
            Assert.All(errors, e => Assert.Equal("Logging Acquisition.2DImport to SQL failed", e.RenderedMessage));
        }
    }
}
