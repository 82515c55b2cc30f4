/*
 * Three repositories read a form template's configuration from the adm schema, and each query is
 * keyed by the template's Id. Display attributes come back as a list of
 * DataRequestTemplateAttributeData. Header options and reply fields are each flattened into one
 * string by the base class's ToCSV. Each class supplies its own MapDataRow for its own row type,
 * and the base class calls it per column when mapping rows into objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;

namespace TALLENEX.GalveVo.Service.DataRequest.Repositories
{
    internal class DataRequestTemplateAttributeRepository : DataRequestBaseRepository
    {
        #region Variables

        private const string SCHEMA_NAME = "adm";
        private const string CMD_SELECT_TEMPLATE_ATTRIBUTES = "select * from [adm].[security_request_form_template_attributes] where security_request_form_template_id = @id";

        #endregion

        #region Constructors

        public DataRequestTemplateAttributeRepository(SqlConnection connection) : base(connection) { }

        #endregion

        #region Override   Methods

        protected override T MapDataRow<T>(T rowItem, string col, object value)
        {
            var templateAttribute = rowItem as DataRequestTemplateAttributeData;

            switch (col)
            {
                case "field_name":
                    // Calling ToString on DBNull yields an empty string, so a NULL field_name or
                    // field_label becomes "" rather than null.
                    templateAttribute.FieldName = value.ToString();
                    break;
                case "field_label":
                    templateAttribute.FieldLabel = value.ToString();
                    break;
                case "show":
                    // Convert.ToBoolean reads the value as a bool. A DBNull value throws
                    // InvalidCastException, so show is expected to be non-null.
                    templateAttribute.Show = Convert.ToBoolean(value);
                    break;
            }

            return templateAttribute as T;
        }
        #endregion

        #region Internal Methods

        internal IList<DataRequestTemplateAttributeData> GetItems(DataRequestTemplateData template)
        {
            // template must not be null, because its Id is read directly to bind @id.
            return ToList<DataRequestTemplateAttributeData>(ExecuteReader(CMD_SELECT_TEMPLATE_ATTRIBUTES, System.Data.CommandType.Text,
                                                              new SqlParameter("@id", template.Id)));
        }
        #endregion
    }

    internal class DataRequestHeaderOptionRepository : DataRequestBaseRepository
    {
        #region Variables

        private const string SCHEMA_NAME = "adm";
        /// <summary>
        /// [option] is bracketed because OPTION is a T-SQL keyword. Only these two columns are
        /// selected, so the CSV holds just the option and value of each row.
        /// </summary>
        private const string CMD_SELECT_TEMPLATE_HEADER_OPTIONS = "select [option], [value] from [adm].[security_request_form_template_header_options] where security_request_form_template_id = @id";

        #endregion

        #region Constructors

        public DataRequestHeaderOptionRepository(SqlConnection connection) : base(connection) { }

        #endregion

        #region Override   Methods

        protected override T MapDataRow<T>(T rowItem, string col, object value)
        {
            var headerOption = rowItem as DataRequestHeaderOptionData;

            // These names are lower-cased before matching, unlike the attribute and field mappers,
            // which compare case-sensitively.
            switch (col.ToLower())
            {
                case "option":
                    headerOption.Option = value.ToString();
                    break;
                case "value":
                    headerOption.Value = value.ToString();
                    break;
            }

            return headerOption as T;
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// This returns one string, not a list of DataRequestHeaderOptionData. ToCSV in the base
        /// class decides how the rows and columns are joined.
        /// </summary>
        internal string GetItems(DataRequestTemplateData template)
        {
            return ToCSV(ExecuteReader(CMD_SELECT_TEMPLATE_HEADER_OPTIONS, System.Data.CommandType.Text,
                                                              new SqlParameter("@id", template.Id)));
        }
        #endregion
    }

    internal class DataRequestFieldRepository : DataRequestBaseRepository
    {
        #region Variables

        private const string SCHEMA_NAME = "adm";
        /// <summary>
        /// One column is selected, so each row adds only its reply_field to the resulting CSV.
        /// </summary>
        private const string CMD_SELECT_TEMPLATE_FIELDS = "select reply_field from [adm].[security_request_form_template_fields] where security_request_form_template_id = @id";

        #endregion

        #region Constructors

        public DataRequestFieldRepository(SqlConnection connection) : base(connection) { }

        #endregion

        #region Override   Methods

        protected override T MapDataRow<T>(T rowItem, string col, object value)
        {
            var fieldData = rowItem as DataRequestFieldData;

            switch (col)
            {
                case "reply_field":
                    // A NULL reply_field becomes an empty string through DBNull.ToString.
                    fieldData.ReplyField = value.ToString();
                    break;

            }

            return fieldData as T;
        }
        #endregion

        #region Internal Methods

        internal string GetItems(DataRequestTemplateData template)
        {
            // This works like the header option lookup: the template's Id selects the rows, and
            // ToCSV flattens the reader into one string.
            return ToCSV(ExecuteReader(CMD_SELECT_TEMPLATE_FIELDS, System.Data.CommandType.Text,
                                                              new SqlParameter("@id", template.Id)));
        }
        #endregion
    }
}
