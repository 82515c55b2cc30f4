/*
 * Reads and writes Bloomberg data request templates, which are stored as a base template row
 * joined to a Bloomberg extension row. GetById runs a join query and sends each column through
 * MapDataRow. MapDataRow builds the template and loads its fields, attributes, header options,
 * program and reply file from other repositories on the same connection. Save and Update send the
 * template's values to stored procedures. The internal Delete and Add methods clear or insert the
 * field, attribute and header option rows for one template id.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;
using TALLENEX.TM.Framework.DDL;


namespace TALLENEX.GalveVo.Service.DataRequest.Repositories
{
    internal class BloombergDataRequestTemplateRepository : DataRequestTemplateRepository
    {
        /// <summary>
        /// Only templates that have a Bloomberg extension row and are not inactive come back. A
        /// NULL inactive flag counts as active through COALESCE. GetById fills the {0} placeholder
        /// with String.Format.
        /// </summary>
        private const string CMD_SELECT_BLOOMBERG_TEMPLATE_BY_ID = @"SELECT security_request_form_template_id, schema_name, connection, form_name, security_request_form_program_id, reply_file, secid_attributeLookupId, yellowkey_attributeLookupId, default_secid, default_yellowkey FROM adm.security_request_form_template t JOIN [adm].[security_request_form_template_bloomberg] b ON t.id = b.security_request_form_template_id WHERE COALESCE(t.inactive,0) = 0 AND t.id = {0}";

        /// <summary>
        /// The procedure arguments are bound by name from the SqlParameters that Save builds.
        /// </summary>
        private const string CMD_INSERT_BLOOMBERG_TEMPLATE = "exec [adm].[sp_InsertDataRequestTemplate_Bloomberg] @security_request_form_template_id , @security_request_form_program_id , @reply_file , @firm_name , @file_type , @secid_attributeLookupId , @yellowkey_attributeLookupId , @default_secid , @default_yellowkey ";

        /// <summary>
        /// Takes the same argument list as the insert procedure, and is run by Update.
        /// </summary>
        private const string CMD_UPDATE_BLOOMBERG_TEMPLATE = "exec [adm].[sp_UpdateDataRequestTemplate_Bloomberg] @security_request_form_template_id , @security_request_form_program_id , @reply_file , @firm_name , @file_type , @secid_attributeLookupId , @yellowkey_attributeLookupId , @default_secid , @default_yellowkey ";

        /// <summary>
        /// Deletes every attribute row of one template; the child tables are keyed on
        /// security_request_form_template_id.
        /// </summary>
        private const string CMD_DELETE_TEMPLATE_ATTRIBUTES = "delete from [adm].[security_request_form_template_attributes] where security_request_form_template_id=@id";

        private const string CMD_DELETE_TEMPLATE_HEADER_OPTIONS = "delete from [adm].[security_request_form_template_header_options] where security_request_form_template_id=@id";

        private const string CMD_DELETE_TEMPLATE_FIELDS = "delete from [adm].[security_request_form_template_fields] where security_request_form_template_id=@id";

        /// <summary>
        /// Stores one reply field name per row.
        /// </summary>
        private const string CMD_INSERT_TEMPLATE_FIELD = "insert into [adm].[security_request_form_template_fields] (security_request_form_template_id, [reply_field]) values (@id, @replyField)";

        /// <summary>
        /// Stores one option/value pair per row; AddHeaderOption supplies the two parts.
        /// </summary>
        private const string CMD_INSERT_TEMPLATE_HEADER_OPTION = "insert into [adm].[security_request_form_template_header_options] (security_request_form_template_id, [option], [value]) values (@id, @option, @value)";

        private const string CMD_INSERT_TEMPLATE_ATTRIBUTE = "insert into [adm].[security_request_form_template_attributes] (security_request_form_template_id, field_name, field_label) values (@id, @name, @label)";

        /// <summary>
        /// ctr
        /// </summary>
        public BloombergDataRequestTemplateRepository(DDLService ddlService, SimpleDataAccess dal) : base(ddlService, dal) { }

        public BloombergDataRequestTemplateData GetById(long id)
        {
            // The id is written into the SQL text as a number, so no SqlParameters are passed. The
            // reader result goes to the base UniqueResult for a single typed template.
            return UniqueResult<BloombergDataRequestTemplateData>(this.ExecuteReader(String.Format(CMD_SELECT_BLOOMBERG_TEMPLATE_BY_ID, id), CommandType.Text, new SqlParameter[0]));
        }

        public void Save(BloombergDataRequestTemplateData template)
        {
            // A missing program or reply file, or one with Id 0, is stored as NULL. Firm name and
            // file type are always sent as empty strings. An empty DefaultYellowKeys becomes NULL,
            // while a null DefaultSecIds becomes NULL and any other value is passed as it stands.
            this.ExecuteScalarQuery(CMD_INSERT_BLOOMBERG_TEMPLATE, CommandType.Text,
                    new SqlParameter("@security_request_form_template_id", template.Id),
                    new SqlParameter("@security_request_form_program_id", template.Program == null || template.Program.Id == 0 ? (object)DBNull.Value : template.Program.Id),
                    new SqlParameter("@reply_file", template.ReplyFile == null || template.ReplyFile.Id == 0 ? (object)DBNull.Value : template.ReplyFile.Id),
                    new SqlParameter("@firm_name", String.Empty),
                    new SqlParameter("@file_type", String.Empty),
                    new SqlParameter("@secid_attributeLookupId", template.SecIdPath == null ? (object)DBNull.Value : (object)template.SecIdPath),
                    new SqlParameter("@yellowkey_attributeLookupId", template.YellowKeyPath == null ? (object)DBNull.Value : (object)template.YellowKeyPath),
                    new SqlParameter("@default_secid", (object)template.DefaultSecIds ?? DBNull.Value),
                    new SqlParameter("@default_yellowkey", (String.IsNullOrEmpty(template.DefaultYellowKeys) ? (object)DBNull.Value : template.DefaultYellowKeys)));
        }

        /// <summary>
        /// Builds its parameters the same way Save does, with the same NULL and empty-string
        /// conversions, but runs the update procedure.
        /// </summary>
        public void Update(BloombergDataRequestTemplateData template)
        {
            this.ExecuteScalarQuery(CMD_UPDATE_BLOOMBERG_TEMPLATE, CommandType.Text,
                    new SqlParameter("@security_request_form_template_id", template.Id),                    
                    new SqlParameter("@schema_name", template.SchemaName),
                    new SqlParameter("@security_request_form_program_id", template.Program == null || template.Program.Id == 0 ? (object)DBNull.Value : template.Program.Id),
                    new SqlParameter("@reply_file", template.ReplyFile == null || template.ReplyFile.Id == 0 ? (object)DBNull.Value : template.ReplyFile.Id),
                    new SqlParameter("@firm_name", String.Empty),
                    new SqlParameter("@file_type", String.Empty),
                    new SqlParameter("@secid_attributeLookupId", template.SecIdPath == null ? (object)DBNull.Value : (object)template.SecIdPath),
                    new SqlParameter("@yellowkey_attributeLookupId", template.YellowKeyPath == null ? (object)DBNull.Value : (object)template.YellowKeyPath),
                    new SqlParameter("@default_secid", (object)template.DefaultSecIds ?? DBNull.Value),
                    new SqlParameter("@default_yellowkey", (String.IsNullOrEmpty(template.DefaultYellowKeys) ? (object)DBNull.Value : template.DefaultYellowKeys)));
        }

        /// <summary>
        /// Runs once for each column of a result row and fills the Bloomberg properties of the same
        /// object. rowItem must be a BloombergDataRequestTemplateData; otherwise dto is null and
        /// any matched column below throws.
        /// </summary>
        protected override T MapDataRow<T>(T rowItem, string col, object value)
        {
            var dto = rowItem as BloombergDataRequestTemplateData;
            // The base mapping runs first for every column; the switch then handles the Bloomberg
            // columns.
            rowItem = base.MapDataRow(dto as T, col, value);

            switch (col)
            {
                case "security_request_form_template_id":
                    // The direct cast needs a boxed int; a bigint column value would throw
                    // InvalidCastException.
                    dto.Id = (int)value;

                    // Child collections are loaded as soon as the id is known, using new
                    // repositories on this repository's connection. Each column read therefore can
                    // cause three more queries.
                    dto.Fields = new DataRequestFieldRepository(this.Dal.Connection).GetItems(dto);
                    dto.Attributes = new DataRequestTemplateAttributeRepository(this.Dal.Connection).GetItems(dto);
                    dto.HeaderOptions = new DataRequestHeaderOptionRepository(this.Dal.Connection).GetItems(dto);
                    break;
                case "form_name":
                    dto.FormName = value as string;
                    break;
                case "security_request_form_program_id":
                    // A NULL program id leaves Program unset rather than loading anything. The
                    // same pattern holds for the reply file and the lookup and default columns
                    // below.
                    if (value == DBNull.Value)
                        break;
                    dto.Program = new DataRequestProgramRepository(this.Dal.Connection).GetById((int)value);
                    break;
                case "reply_file":
                    if (value == DBNull.Value)
                        break;
                    dto.ReplyFile = new DataRequestReplyFileRepository(this.Dal.Connection).GetById((int)value);
                    break;
                case "secid_attributeLookupId":
                    if (value == DBNull.Value)
                        break;
                    // Convert.ToInt64 accepts any numeric column type, unlike the int casts above.
                    // For example, a stored int 42 becomes 42L.
                    dto.SecIdPath = Convert.ToInt64(value);            
                    break;
                case "yellowkey_attributeLookupId":
                    if (value == DBNull.Value)
                        break;
                    dto.YellowKeyPath = Convert.ToInt64(value);       
                    break;
                case "default_secid":
                    if (value == DBNull.Value)
                        break;
                    // The value is mapped with "as string", so a non-string column value would
                    // yield null rather than an exception.
                    dto.DefaultSecIds = value as string;
                    break;
                case "default_yellowkey":
                    if (value == DBNull.Value)
                        break;
                    dto.DefaultYellowKeys = value as string;                   
                    break;
            }

            // The object returned is the same dto whose properties were just set.
            return dto as T;
        }

        internal void DeleteAttributesByTemplateId(int p)
        {
            // Removes all attribute rows for template p; an id with no rows deletes nothing.
            ExecuteScalarQuery(CMD_DELETE_TEMPLATE_ATTRIBUTES, CommandType.Text, new SqlParameter("@id", p));
        }

        internal void DeleteHeaderOptionsByTemplateId(int p)
        {
            // Removes all header option rows for template p.
            ExecuteScalarQuery(CMD_DELETE_TEMPLATE_HEADER_OPTIONS, CommandType.Text, new SqlParameter("@id", p));
        }

        internal void DeleteFieldsByTemplateId(int p)
        {
            // Removes all reply field rows for template p.
            ExecuteScalarQuery(CMD_DELETE_TEMPLATE_FIELDS, CommandType.Text, new SqlParameter("@id", p));
        }

        internal void AddField(int templateId, string item)
        {
            // Inserts a single reply field name as one new row; no check is made for duplicates.
            ExecuteScalarQuery(CMD_INSERT_TEMPLATE_FIELD, CommandType.Text, new SqlParameter("@id", templateId), new SqlParameter("@replyField", item));
        }

        internal void AddHeaderOption(int templateId, string item)
        {
            // item must hold at least one comma. For example, "Format,CSV" stores option "Format"
            // and value "CSV". With "a,b,c", the part "c" is ignored. With no comma, values[1]
            // throws IndexOutOfRangeException.
            var values = item.Split(',');
            ExecuteScalarQuery(CMD_INSERT_TEMPLATE_HEADER_OPTION, CommandType.Text, new SqlParameter("@id", templateId), new SqlParameter("@option", values[0]), new SqlParameter("@value", values[1]));
        }

        internal void AddAttribute(int templateId, DataRequestTemplateAttributeData item)
        {
            // Copies the attribute's FieldName and FieldLabel into one new row for the template.
            ExecuteScalarQuery(CMD_INSERT_TEMPLATE_ATTRIBUTE, CommandType.Text, new SqlParameter("@id", templateId), new SqlParameter("@name", item.FieldName), new SqlParameter("@label", item.FieldLabel));
        }        
    }
}
