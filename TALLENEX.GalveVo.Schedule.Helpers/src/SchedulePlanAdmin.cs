/*
 * Reads, updates and inserts schedule plans through stored procedures in the adm schema. Each
 * method casts the DDLService connection to SqlConnection and wraps it in a SimpleDataAccess for
 * the length of one call. It then passes a SchedulePlan, or a list to fill, to
 * DataAccessGenericHelper together with the procedure name and parameters. The class keeps no
 * state of its own beyond the DDLService it was given, so its methods can be called in any order.
 */
using System.Collections.Generic;
using TALLENEX.TM.Framework.DDL;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Service.Common;

namespace TALLENEX.GalveVo.Schedule.Helpers
{
    public class SchedulePlanAdmin
    {
        private DDLService _ddlService;
        /// <summary>
        /// Creates a private DDLService, so this instance does not share a data context with other
        /// admin objects.
        /// </summary>
        public SchedulePlanAdmin()
        {
            _ddlService = new DDLService();
        }

        /// <summary>
        /// Uses a caller-supplied DDLService; SchedulePlanTaskAdmin builds its helper admins this
        /// way so that they all go through one service.
        /// </summary>
        public SchedulePlanAdmin(DDLService ddlService)
        {
            _ddlService = ddlService;
        }

        public List<SchedulePlan> GetSchedulePlansByPlanType(string schedulePlanType)
        {
            // The cast throws InvalidCastException when the context connection is not a
            // SqlConnection; SimpleDataAccess is disposed when the block ends, after the return
            // value has been taken.
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                List<SchedulePlan> schedulePlans = new List<SchedulePlan>();

                // Parameter names and values are kept as two arrays in the same order, one value
                // per name; adding a parameter means extending both.
                string[] paramPropertyNames = new string[]{
                "@schedule_plan_type"
                };

                object[] paramValues = new object[] 
                {
                schedulePlanType
                };

                // The helper fills the list passed in, so an unmatched type yields an empty list,
                // never null.
                DataAccessGenericHelper.GenericRetrieve(schedulePlans, typeof(SchedulePlan), "adm.sp_helper_schedule_get_SchedulePlansByPlanType", paramPropertyNames, paramValues, sda.Connection);


                return schedulePlans;
            }
        }
        public SchedulePlan GetSchedulePlanById(long schedulePlanId)
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                // The instance is created before the lookup and returned as is, so this method
                // never returns null; any field the procedure does not fill keeps its default,
                // such as 0 for the id.
                SchedulePlan schedulePlan = new SchedulePlan();

                string[] paramPropertyNames = new string[]{
                "@schedule_plan_id"
                };

                object[] paramValues = new object[] 
                {
                schedulePlanId
                };

                DataAccessGenericHelper.GenericRetrieve(schedulePlan, typeof(SchedulePlan), "adm.sp_helper_schedule_get_SchedulePlan", paramPropertyNames, paramValues, sda.Connection);


                return schedulePlan;
            }
        }


        public void Update(SchedulePlan schedulePlan)
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                // No parameter arrays are passed here; the values come from the tagged properties
                // of the plan itself.
                DataAccessGenericHelper.GenericModify(schedulePlan, typeof(SchedulePlan), "adm.sp_helper_schedule_update_SchedulePlan", DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, sda.Connection);
            }

        }

        public long Add(SchedulePlan schedulePlan)
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                // The ExecuteScalar result of the insert procedure is returned as a long, which
                // callers can use as the new plan's id.
                return DataAccessGenericHelper.GenericModify(schedulePlan, typeof(SchedulePlan), "adm.sp_helper_schedule_insert_SchedulePlan", DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, sda.Connection);
            }
        }

    }
}
