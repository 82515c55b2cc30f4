using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;
using TALLENEX.GalveVo.Framework.ContractModel.Import;
using TALLENEX.GalveVo.Service.DataRequest.Repositories;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Service.DataRequest
{
    /// <summary>
    /// DataRequestForm class
    /// </summary>
    public class DataRequestForm : DataRequestBase
    {
        private readonly DataRequestFormRepository _dataRequestFormRepository;
        private readonly DataRequestFile _dataRequestFile;

        /// <summary>
        /// Gets or sets the form data.
        /// </summary>
        /// <value>
        /// The form.
        /// </value> 
        public virtual DataRequestFormData FormData { get; set; }

        /// <summary>
        /// Gets or sets the template.
        /// </summary>
        /// <value>
        /// The template.
        /// </value>
        public virtual DataRequestTemplate Template { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataRequestForm"/> class.
        /// </summary>
        /// <param name="ddlService">The DDL service.</param>
        /// <param name="dal">The dal.</param>
        public DataRequestForm(DDLService ddlService, SimpleDataAccess dal)
        {
            // The form repository and file logger share the caller's connection.
            _dataRequestFormRepository = new DataRequestFormRepository(ddlService, dal);
            _dataRequestFile = new DataRequestFile(dal.Connection);
            FormInit();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataRequestForm"/> class.
        /// </summary>
        public DataRequestForm()
        {
            var ddlService = new DDLService();
            // The data access object is disposed when the constructor ends, so the repositories
            // hold a connection whose owner is already gone.
            using (var dataContext = new SimpleDataAccess((SqlConnection)ddlService.DataContext.Connection))
            {
                _dataRequestFormRepository = new DataRequestFormRepository(ddlService, dataContext);
                _dataRequestFile = new DataRequestFile(dataContext.Connection);
                FormInit();
            }
        }

        private void FormInit()
        {
            FormData = new DataRequestFormData { RequestItems = new DataTable() };
        }

        /// <summary>
        /// Refreshes the request items columns.
        /// </summary>
        public void RefreshRequestItemsColumns()
        {
            // Columns are rebuilt from the template attributes, so any existing row data in
            // RequestItems no longer lines up with them.
            FormData.RequestItems.Columns.Clear();
            foreach (var item in Template.TemplateData.Attributes)
            {
                var column = new DataColumn(item.UnderlyingColumnName);
                column.Caption = item.FieldLabel;
                FormData.RequestItems.Columns.Add(column);
            }
        }

        /// <summary>
        /// Refreshes the caption for the request items columns.
        /// </summary>
        public void RefreshRequestItemsCaptions()
        {
            foreach (var item in Template.TemplateData.Attributes)
            {
                // Every attribute's column must already exist, or the indexer returns null and
                // setting the caption throws.
                FormData.RequestItems.Columns[item.UnderlyingColumnName].Caption = item.FieldLabel;
            }
        }

        /// <summary>
        /// Copies the items of this form's latest request into new rows, each with a fresh id, so
        /// they can be requested again.
        /// </summary>
        public void ImportLastData()
        {
            string cmd = @"
                --DECLARE @requestId BIGINT
                --SET @requestId = 1314888

                DECLARE @rowCurrent INT
                DECLARE @maxRows INT
                DECLARE @nextId BIGINT

                DECLARE @import TABLE 
                (
	                row_id INT IDENTITY (1, 1) PRIMARY KEY NOT NULL, 
	                ac_id BIGINT
                )

                INSERT INTO @import (ac_id)
	                SELECT [ac id] FROM [dreq].[security_data_request_form_request_items] where request_id = (
		                SELECT MAX(request_id) FROM [dreq].[security_data_request_form_request_items] WHERE [security_data_request_form_ac_id] = @requestId AND [request_id] IS NOT NULL
	                )	

                SET @rowCurrent = 1
                SELECT @maxRows = COUNT(1) FROM @import

                WHILE @rowCurrent <= @maxRows
                BEGIN
	                EXEC [mdm].[get_next_identifier] NULL, @nextId OUTPUT
	
	                INSERT INTO [dreq].[security_data_request_form_request_items]([ac id], [external reference id], security_data_request_form_ac_id, security_id, [security], market_sector)
		                SELECT @nextId, [external reference id], security_data_request_form_ac_id, security_id, [security], market_sector FROM [dreq].[security_data_request_form_request_items]
			                WHERE [ac id] = (SELECT TOP 1 ac_id FROM @import WHERE row_id = @rowCurrent)

                    SET @rowCurrent = @rowCurrent + 1
                END";
            // The form id is passed as Int32, so ids beyond the Int32 range cannot be sent.
            var ddlService = new DDLService();
            SimpleDataAccess.AttachTo(ddlService.DataContext.Connection)
                .Statement(cmd)
                .WithInParameter("@requestId", DbType.Int32, default(int), FormData.Id)
                .Execute();
        }
        /// <summary>
        /// Saves the specified user id.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns></returns>
        public long Save(string userId)
        {
            // The template is saved first so a new template has its id before the form row points
            // to it.
            Template.Save();

            var isNewForm = FormData.Id == default(int);
            // An existing form returns the template id, while a new form returns the id from the
            // form repository, so the meaning of the result differs by case.
            long result = Template.TemplateData.Id;

            if (!isNewForm)
            {
                _dataRequestFormRepository.Update(this, userId); // userName is not used any more
            }
            else
            {
                result = _dataRequestFormRepository.Save(this, userId);// userName is not used any more
            }

            return result;
        }

        /// <summary>
        /// Updates the specified user id.
        /// </summary>
        /// <param name="userId">The user id.</param>
        public void Update(string userId)
        {
            _dataRequestFormRepository.Update(this, userId);// userName is not used any more

        }
        

        public DataRequestForm Load(long templateId)
        {
            DataRequestForm result = _dataRequestFormRepository.Load(templateId);
        
            Template = result.Template;
            return result;
        }
        
        /// <summary>
        /// Requests this instance.
        /// </summary>
        /// <returns></returns>
        public bool Request(string userId)
        {
            var filePath = ConfigurationManager.AppSettings["DataRequestFilePath"];
            var fileNamePrefix = ConfigurationManager.AppSettings["DataRequestFilePrefix"];
            // Prepare also sets request_id on every item row, before the upload runs.
            var file = Template.Prepare(this, filePath, fileNamePrefix);
            var connection = Template.TemplateData.Connection;
            var result = _dataRequestFile.Upload(connection, file);

            // updates: pending_date with the current system date time
            // updates: request_date
            if (result)
            {
                // Items are marked as requested only after a successful upload; on failure the
                // file stays written and logged, and its number is still used up.
                _dataRequestFormRepository.MarkRequestedItems(this, userId); //-- not userName any more
            }

            
            return result;
        }
    }
}
