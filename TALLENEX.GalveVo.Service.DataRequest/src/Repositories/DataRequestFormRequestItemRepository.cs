/*
 * Loads the items of data request forms from the dreq schema. One query returns the items still
 * without a request id for a form template, and another returns every item of one form by its ac
 * id. ToList in the base class turns each reader into DataRequestFormRequestItemData objects and
 * calls MapDataRow once per column. GetRequestItems hands back the raw reader instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;

namespace TALLENEX.GalveVo.Service.DataRequest.Repositories
{
    internal class DataRequestFormRequestItemRepository : DataRequestBaseRepository
    {
        #region Variables

        private const string SCHEMA = "dreq";
        private const string TABLE = "security_data_request_form_request_items";
        /// <summary>
        /// An item counts as pending when request_id is NULL or 0. IsNull folds both cases into 0,
        /// in the filter and in the returned column alike.
        /// </summary>
        private const string CMD_SELECT_PENDING_REQUEST_ITEMS_BY_TEMPLATE = "select fi.[ac id], market_sector, security, security_id, [description], user_def_id, IsNull(request_id, 0) as request_id from [dreq].[security_data_request_form_request_items] fi " +
                                     "inner join [dreq].security_data_request_form f on f.[ac id] = fi.security_data_request_form_ac_id " +
                                     "where f.security_request_form_template_id = @templateId and IsNull(request_id, 0) = 0";
        private const string DATA_REQUEST_FORM_ENTITY_FORM_TABLE = "security_data_request_form";
        /// <summary>
        /// select * over the join returns columns from both tables. Only the names handled in
        /// MapDataRow are kept, and any other column falls through the switch unchanged.
        /// </summary>
        private const string CMD_SELECT_PENDING_FORM_REQUEST_ITEMS_BY_TEMPLATE = "select * from [dreq].[security_data_request_form] f inner join [dreq].[security_data_request_form_request_items] a on a.security_data_request_form_ac_id = f.[ac id] " +
                                            "where security_request_form_template_id = @templateId and IsNull(request_id, 0) = 0";
        private const string CMD_SELECT_REQUEST_ITEMS_BY_FORM = "SELECT * FROM [dreq].[security_data_request_form_request_items] WHERE security_data_request_form_ac_id = @acId";

        #endregion

        #region Constructors

        public DataRequestFormRequestItemRepository(SqlConnection connection) : base(connection) { }

        #endregion Constructors

        #region Override Methods

        protected override T MapDataRow<T>(T rowItem, string col, object value)
        {
            var requestItem = rowItem as DataRequestFormRequestItemData;

            // Column names are lower-cased before matching, so "AC ID" or "Request_ID" map the
            // same as their lowercase cases.
            switch (col.ToLower())
            {
                case "ac id":
                    // This unboxing cast requires ac id to come back as bigint; any other type
                    // throws InvalidCastException.
                    requestItem.AcId = (long)value;
                    break;
                case "security_id":
                    requestItem.SecurityId = value as string;
                    break;
                case "security":
                    requestItem.Security = value as string;
                    break;
                case "market_sector":
                    requestItem.MarketSector = value as string;
                    break;
                case "description":
                    requestItem.Description = value as string;
                    break;
                case "user_def_id":
                    requestItem.UserDefId = value as string;
                    break;
                case "request_id":
                    // A NULL request id becomes 0, which matches the query's notion of a pending
                    // item. For example, DBNull gives RequestId 0 and 12 gives 12.
                    requestItem.RequestId = (value != DBNull.Value) ? Convert.ToInt32(value) : 0;
                    break;
            }

            return requestItem as T;

        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The two overloads differ only in parameter type. An int argument selects this
        /// template-based query, and a long selects the per-form query below.
        /// </summary>
        internal IList<DataRequestFormRequestItemData> GetRequestItemData(int templateId)
        {
            return ToList<DataRequestFormRequestItemData>(ExecuteReader(CMD_SELECT_PENDING_FORM_REQUEST_ITEMS_BY_TEMPLATE, CommandType.Text, new SqlParameter("@templateId", templateId)));
        }

        internal IList<DataRequestFormRequestItemData> GetRequestItemData(long acId)
        {
            return ToList<DataRequestFormRequestItemData>(ExecuteReader(CMD_SELECT_REQUEST_ITEMS_BY_FORM, CommandType.Text, new SqlParameter("@acId", acId)));
        }

        #endregion Internal Methods

        #region Public Methods

        /// <summary>
        /// The reader is not disposed here, so the caller must close it.
        /// </summary>
        public IDataReader GetRequestItems(long formId)
        {
            return ExecuteReader(CMD_SELECT_PENDING_REQUEST_ITEMS_BY_TEMPLATE, CommandType.Text, new SqlParameter("@templateId", formId));
        }

        #endregion
    }
}
