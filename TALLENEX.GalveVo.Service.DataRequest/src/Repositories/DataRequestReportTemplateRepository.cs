/*
 * Gives access to the [adm].[security_request_reuters_report_template] table of report templates,
 * each an id and a description. GetReportTemplate and GetAllReportTemplates read rows that
 * MapDataRow turns into DataRequestReportTemplateItemData. AddReportTemplate inserts one
 * description and returns the new identity.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;

namespace TALLENEX.GalveVo.Service.DataRequest.Repositories
{
    internal class DataRequestReportTemplateRepository : DataRequestBaseRepository
    {
        private const string CMD_SELECT_REPORT_TEMPLATES = @"select * from [adm].[security_request_reuters_report_template]";
        private const string CMD_SELECT_REPORT_TEMPLATE_BY_ID = @"select * from [adm].[security_request_reuters_report_template] where id= @id";
        private const string CMD_INSERT_REPORT_TEMPLATE = @"insert into [adm].[security_request_reuters_report_template] ([description]) values (@description); SELECT scope_identity();";
                
        public DataRequestReportTemplateRepository(SqlConnection connection) : base(connection)
        {
        }

        protected override T MapDataRow<T>(T rowItem, string col, object value)
        {
            var lookupItem = rowItem as DataRequestReportTemplateItemData;
            switch (col)
            {
                case "id":
                    lookupItem.Id = (int)value;
                    break;
                case "description":
                    // For DBNull, value as string would give null anyway; this check just skips
                    // the assignment and leaves Description as it was.
                    if (value != DBNull.Value)
                    {
                        lookupItem.Description = value as string;
                    }
                    break;
            }

            return lookupItem as T;
        }

        public DataRequestReportTemplateItemData GetReportTemplate(object value)
        {
            return UniqueResult<DataRequestReportTemplateItemData>(ExecuteReader(CMD_SELECT_REPORT_TEMPLATE_BY_ID, CommandType.Text, new SqlParameter("@id", value)));
        }

        /// <summary>
        /// The batch inserts the row and then selects scope_identity(), so the scalar result is the
        /// id generated by this insert. SQL Server types that value as numeric, not int.
        /// </summary>
        internal object AddReportTemplate(string item)
        {
            return ExecuteScalarQuery(CMD_INSERT_REPORT_TEMPLATE, CommandType.Text, new SqlParameter("@description", item));
        }
        public System.Collections.Generic.IList<DataRequestReportTemplateItemData> GetAllReportTemplates()
        {
            return ToList<DataRequestReportTemplateItemData>(ExecuteReader(CMD_SELECT_REPORT_TEMPLATES, CommandType.Text));
        }
    }
}
