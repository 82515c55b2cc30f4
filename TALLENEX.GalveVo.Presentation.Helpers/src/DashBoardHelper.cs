/*
 * Builds the dashboard's data sources. Exception counts per process come from
 * ExceptionManagerService and are projected into chart rows or anonymous pivot rows. The newest
 * process-log entry for each process and data source is read with raw SQL. Legend titles come from
 * either severity names or state names. Every method is static and creates its own service or
 * data-access object, so there is no shared state and no required call order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Web.Security;
using TALLENEX.GalveVo.Service.ExceptionManager;
using System.Collections;

using System.Linq.Expressions;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Service.StateMachine;
using System.Data;
using DevExpress.Web.ASPxClasses;
using System.Data.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.Matching;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Service.Composition;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.GalveVo.Service.Matching;
using System.Text;

namespace TALLENEX.GalveVo.Presentation.Helpers
{
    public class DashBoardHelper
    {
         public const string DASHBOARD_HELPER_CACHE_KEY = "DASHBOARD_HELPER_CACHE_DEP";
         public const string DASHBOARD_SEVERITIES = "DASHBOARD_SEVERITIES";

        /// <summary>
        /// Both outputs come from a single service call. The Select projections are deferred, so
        /// they run only when the caller enumerates them. Convert.ToInt32 throws OverflowException
        /// if a count falls outside the Int32 range.
        /// </summary>
        public static void GetExcByProcDatasource(out IEnumerable<ExceptionChart> exceptionCountsBySeverity, out IEnumerable<ExceptionChart> exceptionCountsByStatus)
        {
            ExceptionManagerService exceptionService = new ExceptionManagerService();
            var exceptionServiceResponse = exceptionService.ListExceptionsCountByProcess();
            exceptionCountsBySeverity = exceptionServiceResponse.ExceptionsCountBySeverity.Select(e => new ExceptionChart { Count = Convert.ToInt32(e.Counts), ProcessName = e.ProcessName, CategoryName = e.CategoryName });
            exceptionCountsByStatus = exceptionServiceResponse.ExceptionsCountByStatus.Select(e => new ExceptionChart { Count = Convert.ToInt32(e.Counts), ProcessName = e.ProcessName, CategoryName = e.CategoryName });
        }


        /// <summary>
        /// Only the per-severity counts are used. The rows are anonymous objects returned as a
        /// non-generic IQueryable, so a binding control must find ProcessName, Severity,
        /// Exceptions, LastRunExceptions and AcitvityOrder by property name.
        /// </summary>
        public static IQueryable GetExceptionPivotGridDataSource()
        {
            ExceptionManagerService exceptionService = new ExceptionManagerService();
            var exceptionServiceCounts = exceptionService.ListExceptionsCountByProcess().ExceptionsCountBySeverity;
            var exceptionCountsBySeverity = exceptionServiceCounts.AsEnumerable()
                .Select(r => new
                                 {
                                     ProcessName = r.ProcessName,
                                     Severity = r.CategoryName,
                                     Exceptions = r.Counts,
                                     LastRunExceptions = r.OverwriteCounts,
                                     AcitvityOrder = r.ActivityOrder,
                                 });

            return exceptionCountsBySeverity.AsQueryable();
        }

        public static IQueryable GetActivitiesLog()
        {
            // The inner query groups log rows by "process - data source" and keeps max(log_id), so
            // it selects the newest log row for each pair. The outer query joins back to
            // process_log to get the full row and adds a constant group label. It returns a null
            // end_time while Status is 'Started' and sorts by activity order, then by the process
            // label. The inner joins drop any log whose process_name matches no activity_name.
            StringBuilder sb = new StringBuilder("select tmp.log_id log_id,'Last Run Process' as DataSourceGroup, Process,Status,exception_count as Exceptions, start_time, case when Status='Started' then null else end_time end as end_time, insert_count, update_count, Alert_desc ");
            sb.Append(" from (");
            sb.Append("select max(case when status='Started' then start_time else end_time end) as startendtime,");
            sb.Append("process_name + ' - ' + data_source_name Process ");
            sb.Append(", max(log_id) as log_id from adm.process_log p inner join adm.activities a on p.process_name = a.activity_name ");
            sb.Append("group by process_name + ' - ' + data_source_name");
            sb.Append(") tmp ");
            sb.Append(" inner join adm.process_log p on tmp.log_id = p.log_id ");
            sb.Append(" inner join adm.activities a on p.process_name = a.activity_name ");
            sb.Append(" order by a.activity_order, tmp.process");
            using (SimpleDataAccess sda = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            using (DataTable dt = sda.ExecuteQuery(sb.ToString()))
            {
                // The ordinals must follow the SELECT column order. Field<int> on log_id throws if
                // that value is null, and every Field<T> throws if the database type does not
                // match T.
                var items = dt.Rows.Cast<DataRow>().AsEnumerable().Select(r => new
                {
                   log_id = r.Field<int>(0),
                   DataSourceGroup = r.Field<string>(1),
                   Process = r.Field<string>(2),
                   Status = r.Field<string>(3),
                   Exceptions = r.Field<int?>(4),
                   start_time = r.Field<DateTime?>(5),
                   end_time = r.Field<DateTime?>(6),
                   insert_count = r.Field<long?>(7),
                   update_count = r.Field<long?>(8),
                   Alert_desc = r.Field<string>(9)
               });
                return items.AsQueryable();
            }
        }

        /// <summary>
        /// When true, the method returns severity names; otherwise it returns the state names for
        /// the FinalForProceess and Releasing contexts. Both lists keep the order the helper
        /// returns.
        /// </summary>
        public static List<string> GetLegendTitles(bool isSeverity)
        {
            if (isSeverity)
            {
                return ExceptionHelper.ListAllSeverities(true).Select(s => s.Name).ToList();
            }
            else
            {
                var allStates = StateMachineHelper.ListAllStates(new List<ContextType>() { ContextType.FinalForProceess, ContextType.Releasing }, true);
                return allStates.Select(s => s.StateName).ToList();
            }
        }
    }

    public class Severities
    {
        public int Id;
        public string Name;
    }

    public class Process
    {
        public string ProcessName;
    }

    /// <summary>
    /// Each instance is one chart point, the exception count for a process within a category, where
    /// the category is a severity or a status name.
    /// </summary>
    public class ExceptionChart
    {
        public string CategoryName { get; set; }
        public string ProcessName { get; set; }
        public int Count { get; set; }
    }

} //namespace AC.GalveVo.Presentation.Helpers
