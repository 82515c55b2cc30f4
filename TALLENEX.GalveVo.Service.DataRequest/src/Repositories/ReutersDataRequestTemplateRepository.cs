/*
 * Stores and loads the Reuters-specific part of a data request template, which is a row in
 * adm.security_request_form_template_reuters joined to its shared row in
 * adm.security_request_form_template. Save and Update send the same seven parameters to an insert
 * or an update stored procedure, and turn missing or zero-id references into database NULL.
 * GetById runs a text query and passes its rows to the base class, which hands each column to
 * MapDataRow. That override fills in the Reuters fields and loads the attributes, input list item,
 * schedule and report template through other repositories on this repository's connection.
 */
using System;
using TALLENEX.TM.Framework;
using TALLENEX.TM.Framework.DDL;
using System.Data.SqlClient;
using System.Data;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;

namespace TALLENEX.GalveVo.Service.DataRequest.Repositories
{
    class ReutersDataRequestTemplateRepository : DataRequestTemplateRepository
    {
        //Procedures
        private const string CMD_INSERT_REUTERS_TEMPLATE = "exec [adm].[sp_InsertDataRequestTemplate_Reuters] @security_request_form_template_id, @security_request_reuters_input_list_id, @input_list_action , @security_request_reuters_schedule_id , @security_request_reuters_report_template_id , @identifier_type_attributeLookupId , @default_identifier_type ";
        private const string CMD_UPDATE_REUTERS_TEMPLATE = "exec [adm].[sp_UpdateDataRequestTemplate_Reuters] @security_request_form_template_id , @security_request_reuters_input_list_id , @input_list_action , @security_request_reuters_schedule_id , @security_request_reuters_report_template_id , @identifier_type_attributeLookupId , @default_identifier_type ";
        /// <summary>
        /// GetById fills the {0} placeholder with the id through string.Format. A template counts
        /// as active when its inactive flag is NULL or 0; inactive templates are never returned.
        /// </summary>
        private const string CMD_SELECT_REUTERS_TEMPLATE_BY_ID = "SELECT security_request_form_template_id, schema_name, connection, form_name, security_request_reuters_input_list_id, input_list_action, security_request_reuters_schedule_id, security_request_reuters_report_template_id, identifier_type_attributeLookupId, default_identifier_type FROM adm.security_request_form_template t JOIN [adm].[security_request_form_template_reuters] r ON t.id = r.security_request_form_template_id WHERE COALESCE(t.inactive,0) = 0 AND t.id = {0}";
        
        public ReutersDataRequestTemplateRepository(DDLService ddlService, SimpleDataAccess dal) : base(ddlService, dal) { }

        public ReutersDataRequestTemplateData GetById(long id)
        {
            // Each column of the joined row reaches MapDataRow below, so a new column added to the
            // SELECT also needs a case there.
            return UniqueResult<ReutersDataRequestTemplateData>(
                ExecuteReader(string.Format(CMD_SELECT_REUTERS_TEMPLATE_BY_ID, id), System.Data.CommandType.Text));                    
        }

        /// <summary>
        /// A null reference and a reference whose Id is 0 both become DBNull.Value, so a Schedule
        /// object with Id 0 is stored as NULL. IdentifierTypeId also treats 0 as unset, while
        /// DefaultIdentifierTypes becomes NULL only when it is null and an empty string is sent as
        /// is.
        /// </summary>
        public void Save(ReutersDataRequestTemplateData template)
        {
            // The exec text passes arguments by position, so each @name in CMD_INSERT_REUTERS_TEMPLATE must stay in the
            // stored procedure's parameter order. The SqlParameter objects bind by name and may
            // appear in any order.
            ExecuteScalarQuery(CMD_INSERT_REUTERS_TEMPLATE, System.Data.CommandType.Text,
                new SqlParameter("@security_request_form_template_id", template.Id)
                , new SqlParameter("@security_request_reuters_input_list_id", (template.InputListItem != null) && template.InputListItem.Id != 0 ? template.InputListItem.Id : (object) DBNull.Value)
                , new SqlParameter("@input_list_action", template.InputListAction)
                , new SqlParameter("@security_request_reuters_schedule_id", (template.Schedule != null) && template.Schedule.Id != 0 ? template.Schedule.Id : (object) DBNull.Value)    
                , new SqlParameter("@security_request_reuters_report_template_id", (template.ReportTemplate != null) && template.ReportTemplate.Id != 0 ? template.ReportTemplate.Id : (object) DBNull.Value)
                , new SqlParameter("@identifier_type_attributeLookupId", template.IdentifierTypeId != null && template.IdentifierTypeId != 0 ? template.IdentifierTypeId : (object) DBNull.Value)
                , new SqlParameter("@default_identifier_type", (object) template.DefaultIdentifierTypes ?? DBNull.Value)
                );
        }

        public void Update(ReutersDataRequestTemplateData template)
        {
            // This mirrors Save but with CMD_UPDATE_REUTERS_TEMPLATE, so a parameter change must be made in both
            // methods.
            ExecuteScalarQuery(CMD_UPDATE_REUTERS_TEMPLATE, System.Data.CommandType.Text,
                new SqlParameter("@security_request_form_template_id", template.Id)
                , new SqlParameter("@security_request_reuters_input_list_id", (template.InputListItem != null) && template.InputListItem.Id != 0 ? template.InputListItem.Id : (object)DBNull.Value)
                , new SqlParameter("@input_list_action", template.InputListAction)
                , new SqlParameter("@security_request_reuters_schedule_id", (template.Schedule != null) && template.Schedule.Id != 0 ? template.Schedule.Id : (object)DBNull.Value)    
                , new SqlParameter("@security_request_reuters_report_template_id", (template.ReportTemplate != null) && template.ReportTemplate.Id != 0 ? template.ReportTemplate.Id : (object)DBNull.Value)
                , new SqlParameter("@identifier_type_attributeLookupId", template.IdentifierTypeId != null && template.IdentifierTypeId != 0 ? template.IdentifierTypeId : (object)DBNull.Value)
                , new SqlParameter("@default_identifier_type", (object)template.DefaultIdentifierTypes ?? DBNull.Value)
                );
        }

        /// <summary>
        /// For a T that cannot take a ReutersDataRequestTemplateData, every column is ignored and
        /// default(T) is returned, which is null for reference types.
        /// </summary>
        protected override T MapDataRow<T>(T rowItem, string col, object value)
        {
            // This is true when T is ReutersDataRequestTemplateData itself or one of its base
            // types or interfaces.
            if (typeof(T).IsAssignableFrom(typeof(ReutersDataRequestTemplateData)))
            {
                var data = rowItem as ReutersDataRequestTemplateData;
                // The base class maps the column first. The method then returns data, which is the
                // same object as the incoming rowItem, with the Reuters fields below set on it. If
                // rowItem is a different type, data is null.
                rowItem = base.MapDataRow(data as T, col, value);
                switch (col)
                {
                    case "security_request_form_template_id":
                        // The direct cast needs the column to arrive as a boxed int, so a long or
                        // DBNull value throws InvalidCastException here. Id is set before GetItems
                        // receives data.
                        data.Id = (int)value;
                        data.Attributes = new DataRequestTemplateAttributeRepository(this.Dal.Connection).GetItems(data);
                        break;
                    case "security_request_reuters_input_list_id":
                        // A NULL column leaves the property as the object already held it, and no
                        // lookup query is run.
                        if (value == DBNull.Value) break;
                        data.InputListItem = new DataRequestInputListItmeRepository(this.Dal.Connection).GetInputListItem(value);
                        break;
                    case "input_list_action":
                        if (value == DBNull.Value) break;
                        // Only the integer values of Append and Replace are mapped. Any other
                        // number leaves InputListAction unchanged, so a stored 7, matching neither
                        // case, keeps the property's prior value.
                        switch (Convert.ToInt32(value))
                        {
                            case (int)InputListActions.Append:
                                data.InputListAction = InputListActions.Append;
                                break;
                            case (int)InputListActions.Replace:
                                data.InputListAction = InputListActions.Replace;
                                break;
                        }
                        break;
                    case "security_request_reuters_schedule_id":
                        if (value == DBNull.Value) break;
                        data.Schedule = new DataRequestScheduleRepository(this.Dal.Connection).GetSchedule(value);
                        break;
                    case "security_request_reuters_report_template_id":
                        if (value == DBNull.Value) break;
                        data.ReportTemplate = new DataRequestReportTemplateRepository(this.Dal.Connection).GetReportTemplate(value);
                        break;                    
                    case "identifier_type_attributeLookupId":
                        if (value == DBNull.Value) break;
                        // Convert.ToInt64 accepts either an int or a bigint column, for example an
                        // int 12 becomes 12L.
                        data.IdentifierTypeId = Convert.ToInt64(value);
                        break;  
                    case "default_identifier_type":
                        // The as cast turns DBNull into null, which is why this case needs no
                        // DBNull check and a NULL column clears the property.
                        data.DefaultIdentifierTypes = value as string;
                        break;
                }

                return data as T;
            }
            return default(T);

        }
    }
}
