/*
 * Reads and adds rows of the [adm].[security_request_reuters_input_list] lookup table, where each
 * row is an id with a description. The queries run through the base repository's ExecuteReader and
 * ExecuteScalarQuery. The MapDataRow override turns each returned row into a
 * DataRequestInputListItemData, filling it one column at a time.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;

namespace TALLENEX.GalveVo.Service.DataRequest.Repositories
{
    internal class DataRequestInputListItmeRepository : DataRequestBaseRepository
    {
        //input
        private const string CMD_INSERT_INPUT_LIST_ITEM = @"insert into [adm].[security_request_reuters_input_list] ([description]) values (@description); SELECT scope_identity();";
        private const string CMD_SELECT_INPUT_LIST_ITEM_BY_ID = @"select * from [adm].[security_request_reuters_input_list] where id= @id";
        private const string CMD_SELECT_INPUT_LIST_ITEMS = @"select * from [adm].[security_request_reuters_input_list]";

        public DataRequestInputListItmeRepository(SqlConnection connection) : base(connection)
        {
        }

        /// <summary>
        /// Maps one column of one row and ignores any column other than id and description, so
        /// extra columns from select * are skipped. If rowItem is not a
        /// DataRequestInputListItemData, lookupItem is null and either known column throws.
        /// </summary>
        protected override T MapDataRow<T>(T rowItem, string col, object value)
        {
            var lookupItem = rowItem as DataRequestInputListItemData;
            switch (col)
            {
                case "id":
                    // This is an unboxing cast, so it throws if the id column is not a SQL int,
                    // for example a bigint.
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

        public DataRequestInputListItemData GetInputListItem(object value)
        {
            return UniqueResult<DataRequestInputListItemData>(ExecuteReader(CMD_SELECT_INPUT_LIST_ITEM_BY_ID, CommandType.Text, new SqlParameter("@id", value)));
        }

        internal object AddInputList(string item)
        {
            return ExecuteScalarQuery(CMD_INSERT_INPUT_LIST_ITEM, CommandType.Text, new SqlParameter("@description", item));
        }
        public System.Collections.Generic.IList<DataRequestInputListItemData> GetAllInputLists()
        {
            return ToList<DataRequestInputListItemData>(ExecuteReader(CMD_SELECT_INPUT_LIST_ITEMS, CommandType.Text));
        }
    }
}
