/*
 * Stores and looks up schedule entries in [adm].[security_request_reuters_schedule], a table of
 * ids and descriptions. Reads pass through ExecuteReader into UniqueResult or ToList, and this
 * class's MapDataRow builds each DataRequestScheduleItemData from the id and description columns.
 * Inserts return the new row's identity.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;

namespace TALLENEX.GalveVo.Service.DataRequest.Repositories
{
    internal class DataRequestScheduleRepository : DataRequestBaseRepository
    {
        private const string CMD_SELECT_SCHEDULES = @"select * from [adm].[security_request_reuters_schedule]";
        private const string CMD_INSERT_SCHEDULE = @"insert into [adm].[security_request_reuters_schedule] ([description]) values (@description); SELECT scope_identity();";
        private const string CMD_SELECT_SCHEDULE_BY_ID = @"select * from [adm].[security_request_reuters_schedule] where id= @id";

        public DataRequestScheduleRepository(SqlConnection connection) : base(connection)
        {
        }

        /// <summary>
        /// The switch matches column names case-sensitively, so a column returned as Id or ID falls
        /// through and is not set.
        /// </summary>
        protected override T MapDataRow<T>(T rowItem, string col, object value)
        {
            var lookupItem = rowItem as DataRequestScheduleItemData;
            switch (col)
            {
                case "id":
                    lookupItem.Id = (int)value;
                    break;
                case "description":
                    if (value != DBNull.Value)
                    {
                        lookupItem.Description = value as string;
                    }
                    break;
            }

            return lookupItem as T;
        }

        public DataRequestScheduleItemData GetSchedule(object value)
        {
            return UniqueResult<DataRequestScheduleItemData>(ExecuteReader(CMD_SELECT_SCHEDULE_BY_ID, CommandType.Text, new SqlParameter("@id", value)));
        }

        internal object AddSchedule(string item)
        {
            return ExecuteScalarQuery(CMD_INSERT_SCHEDULE, CommandType.Text, new SqlParameter("@description", item));
        }
        public System.Collections.Generic.IList<DataRequestScheduleItemData> GetAllSchedules()
        {
            return ToList<DataRequestScheduleItemData>(ExecuteReader(CMD_SELECT_SCHEDULES, CommandType.Text));
        }
    }
}
