/*
 * Keeps data request form templates in [adm].[security_request_form_template] together with their
 * per-field attribute rows. MapDataRow builds each DataRequestTemplateData; on the id column it
 * also loads the template's attributes, and it resolves the connection column into an FTP location
 * through DdlService. Save and Update call stored procedures with that location's LocationId, so a
 * saved template reads back with the same location. Attribute rows are changed separately, by
 * template id, through delete and insert commands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;
using TALLENEX.GalveVo.Service.Import.ImportHelpers;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Service.DataRequest.Repositories
{
    internal class DataRequestTemplateRepository: DataRequestBaseRepository
    {
        protected const string SCHEMA_NAME = "adm";

        protected const string CMD_SELECT_TEMPLATES = @"select * from [" + SCHEMA_NAME + "].[security_request_form_template]";
        protected const string CMD_SELECT_TEMPLATE_BY_ID = @"select * from [" + SCHEMA_NAME + "].[security_request_form_template] where id = {0}";
        private const string CMD_INSERT_TEMPLATE = "exec [" + SCHEMA_NAME + "].[sp_InsertDataRequestTemplate] @schema_name, @connection,@form_name";
        private const string CMD_UPDATE_TEMPLATE = "exec [" + SCHEMA_NAME + "].[sp_UpdateDataRequestTemplate] @schema_name, @connection,@form_name,@id";
        private const string CMD_SELECT_TEMPLATE_ATTRIBUTES = @"select * from [" + SCHEMA_NAME + "].[security_request_form_template_attributes] where security_request_form_template_id = @id";
        private const string CMD_DELETE_TEMPLATE_ATTRIBUTES = @"delete from [" + SCHEMA_NAME + "].[security_request_form_template_attributes] where security_request_form_template_id=@id";
        private const string CMD_INSERT_TEMPLATE_ATTRIBUTE = @"insert into [" + SCHEMA_NAME + "].[security_request_form_template_attributes] (security_request_form_template_id, field_name, field_label, show) values (@id, @name, @label, @show)";
        private const string CMD_SELECT_TEMPLATES_BY_SCHEMA_NAME = @"SELECT id, schema_name, connection, inactive, form_name FROM [" + SCHEMA_NAME + @"].[security_request_form_template] WHERE schema_name = @schema_name AND ((isnull(inactive,0) = @returnInactive) OR (inactive IS NULL))";

        private const string CMD_UPDATE_TEMPLATE_INACTIVE = @"update [" + SCHEMA_NAME + "].[security_request_form_template] set inactive= @inactive where id = @id";

        private const string CMD_SELECT_SCHEMA_ID_BY_NAME = @"SELECT TOP 1 schema_id FROM mdm._schema WHERE schema_name = @schemaName";

        protected DDLService DdlService;
        protected TALLENEX.TM.Framework.DDL.SimpleDataAccess Dal;

        /// <summary>
        /// The base repository runs on dal's connection. The DDLService and dal are kept because
        /// MapDataRow needs them to load FTP locations and attributes for each row.
        /// </summary>
        public DataRequestTemplateRepository(DDLService ddlService, TALLENEX.TM.Framework.DDL.SimpleDataAccess dal) : base(dal.Connection)
        {
            DdlService = ddlService;
            Dal = dal;
        }

        public IList<DataRequestTemplateData> GetAll()
        {
            return ToList<DataRequestTemplateData>(ExecuteReader(CMD_SELECT_TEMPLATES, CommandType.Text));
        }

        public DataRequestTemplateData GetById(long id)
        {
            // Unlike the other queries, this one places the id into the SQL text through
            // string.Format rather than binding it as a parameter.
            return UniqueResult<DataRequestTemplateData>(ExecuteReader(string.Format(CMD_SELECT_TEMPLATE_BY_ID, id), CommandType.Text));
        }

        internal IList<DataRequestTemplateAttributeData> GetDataRequestAttributes(DataRequestTemplateData template)
        {
            return ToList<DataRequestTemplateAttributeData>(ExecuteReader(CMD_SELECT_TEMPLATE_ATTRIBUTES, CommandType.Text, new SqlParameter("@id", template.Id)));
        }

        internal void DeleteAttributesByTemplateId(int p)
        {
            ExecuteScalarQuery(CMD_DELETE_TEMPLATE_ATTRIBUTES, CommandType.Text, new SqlParameter("@id", p));
        }

        internal void AddAttribute(int templateId, DataRequestTemplateAttributeData item)
        {
            ExecuteScalarQuery(CMD_INSERT_TEMPLATE_ATTRIBUTE, CommandType.Text,
                new SqlParameter("@id", templateId),
                new SqlParameter("@name", item.FieldName),
                new SqlParameter("@label", item.FieldLabel),
                new SqlParameter("@show", item.Show)
            );
        }

        internal IList<DataRequestTemplateData> GetBySchemaName(string schemaName, bool returnInactive)
        {
            return ToList<DataRequestTemplateData>(ExecuteReader(CMD_SELECT_TEMPLATES_BY_SCHEMA_NAME, CommandType.Text, new SqlParameter("@schema_name", schemaName),
                                                                                             new SqlParameter("@returnInactive", returnInactive)));
        }

        /// <summary>
        /// Handles two row shapes: any T assignable to DataRequestLookupItemData, and otherwise
        /// DataRequestTemplateData.
        /// </summary>
        protected override T MapDataRow<T>(T rowItem, string col, object value)
        {
            //lookup
            if (typeof (DataRequestLookupItemData).IsAssignableFrom(typeof(T)))
            {
                var lookupItem = rowItem as DataRequestLookupItemData;
                // Every string column is copied into Description whatever its name, so with
                // several string columns the last one mapped wins. Non-string values, including
                // DBNull, are skipped.
                if (value is string)
                    lookupItem.Description = value as string;

                return lookupItem as T;
            }

            //templates
            DataRequestTemplateData template = rowItem as DataRequestTemplateData;

            switch (col)
            {
                case "id":
                    template.Id = (int)value;
                    // Runs a further query for each mapped template on Dal.Connection, so reading
                    // n templates issues n attribute queries.
                    template.Attributes = new DataRequestTemplateAttributeRepository(Dal.Connection).GetItems(template);
                    break;
                case "schema_name":
                    template.SchemaName = value as string;
                    break;
                case "form_name":
                    template.FormName = value as string;
                    break;
                case "connection":
                    if (value == DBNull.Value)
                        break;
                    // The stored value is a location id. For example, 42 becomes
                    // Convert.ToInt64(42) and is replaced by the location object found for that
                    // id. A NULL connection leaves Connection unset.
                    template.Connection = new ImportDataFileFtpLocationAdmin(DdlService).GetFileFtpLocationById(Convert.ToInt64(value));
                    break;
                case "inactive":
                    if (value != DBNull.Value)
                    {
                        // Convert.ToBoolean turns any nonzero number into true. A NULL leaves
                        // Inactive unset.
                        template.Inactive = Convert.ToBoolean(value);
                    }
                    break;                
            }

            return template as T;
        }

        public int Save(DataRequestTemplateData template)
        {
            // Converts the insert procedure's scalar result to int and returns it as the new
            // template id. A null Connection is sent as DBNull.
            var id = Convert.ToInt32(ExecuteScalarQuery(CMD_INSERT_TEMPLATE, CommandType.Text,
                new SqlParameter("@schema_name", template.SchemaName), 
                new SqlParameter("@connection", template.Connection == null ? (object)DBNull.Value : (object)template.Connection.LocationId),
                new SqlParameter("@form_name", template.FormName)

                ));

            return id;
        }

        public void Update(DataRequestTemplateData template)
        {
            // Rewrites the schema name, connection and form name of the row with template.Id;
            // attribute rows are not touched here.
            ExecuteScalarQuery(CMD_UPDATE_TEMPLATE, CommandType.Text,
                new SqlParameter("@schema_name", template.SchemaName),  
                new SqlParameter("@connection", template.Connection == null ? (object) DBNull.Value : (object) template.Connection.LocationId),
                new SqlParameter("@form_name", template.FormName),
                new SqlParameter("@id", template.Id)
            );
        }

        public void Deactivate(int template_id)
        {
            // Sets inactive to 1, after which GetBySchemaName with returnInactive false no longer
            // returns this template.
            ExecuteScalarQuery(CMD_UPDATE_TEMPLATE_INACTIVE, CommandType.Text, new SqlParameter("@inactive", true), new SqlParameter("@id", template_id));
        }

        public object GetDataRequestSchemaId()
        {
            // Looks up the schema_id of the schema named dreq in mdm._schema; TOP 1 keeps a single
            // row if several share that name.
            return ExecuteScalarQuery(CMD_SELECT_SCHEMA_ID_BY_NAME, CommandType.Text, new SqlParameter("@schemaName", "dreq"));
        }
    }
}
