/*
 * Holds one row of adm.process_log. LoggingManager fills it, publishes its fields to log4net's
 * global context and writes it to SQL, where null values become DBNull. Id is the row identity
 * from the insert, or -1 if the insert failed.
 */
using System;
using System.EnterpriseServices;

namespace TALLENEX.GalveVo.Utilities.Logging.Manager
{
    [Transaction(TransactionOption.NotSupported)]
    public class ProcessLogDetails
    {
        public int Id { get; set; }

        public string ProcessName { get; set; }

        public string DataSourceName { get; set; }

        public string Status { get; set; }

        public long? ExceptionCount { get; set; }

        public long? InsertCount { get; set; }

        public long? UpdateCount { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public int? AlertSeverity { get; set; }

        public string AlertDescription { get; set; }

        public TimeSpan TimeSpan { get; set; }
    }
}
