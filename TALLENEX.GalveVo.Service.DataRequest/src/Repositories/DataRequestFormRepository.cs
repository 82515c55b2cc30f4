/*
 * Persists data-request forms and their request items, then snapshots both tables into history
 * after each write. Save inserts the form header under a new identifier from DDLService, then one
 * row per request item, writing each new identifier back into the item table. Update rewrites the
 * header and reconciles the stored items with the table's rows by inserting, updating and
 * deleting. MarkRequestedItems stores each item's request_id. Load reads a form by template id,
 * and MapDataRow then pulls in its item rows and the matching Bloomberg or Reuters template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.History;

namespace TALLENEX.GalveVo.Service.DataRequest.Repositories
{
    internal class DataRequestFormRepository : DataRequestBaseRepository
    {
        #region Private Member Variables

        private const string SCHEMA_NAME = "dreq";        
        private const string OWNER_SCHEMA = "dbo";
        /// <summary>
        /// SaveHistory looks up these entity names in the "dreq" schema of DDLService, so they must
        /// match the DDL entity names exactly.
        /// </summary>
        private const string DATA_REQUEST_FORM_ENTITY_FORM_TABLE = "security_data_request_form";
        private const string DATA_REQUEST_FORM_ENTITY_FORM_ATTRIBUTES_TABLE = "security_data_request_form_request_items";
        private const string HISTORY_SCHEMA_NAME = "dreq_hist";

        /// <summary>
        /// Each exec passes its values positionally, so the order of the names in these strings
        /// decides which procedure argument receives which SqlParameter.
        /// </summary>
        private const string CMD_INSERT_FORM = "exec [dreq_pdm].[security_data_request_form_security_data_request_form_insert] @ac_id, @external_reference_id, @security_request_form_template_id, @run_datetime";
        private const string CMD_INSERT_FORM_REQUEST_ITEM = "exec [dreq_pdm].[security_data_request_form_request_items_security_data_request_form_request_items_insert] @ac_id, @external_reference_id, @security_data_request_form_ac_id, @security_id, @security, @market_sector, @description, @user_def_id, @request_id";
        /// <summary>
        /// Both selects filter on the template id column, so a form is found through its template
        /// rather than its own ac_id.
        /// </summary>
        private const string CMD_SELECT_FORM_BY_TEMPLATE = "select * from [dreq].[security_data_request_form] where [security_request_form_template_id] = @templateId";
        private const string CMD_SELECT_FORM_REQUEST_ITEMS_BY_TEMPLATE = "select * from [dreq].[security_data_request_form] f inner join [dreq].[security_data_request_form_request_items] a on a.security_data_request_form_ac_id = f.ac_id where security_request_form_template_id = @templateId";
        private const string CMD_UPDATE_FORM_REQUEST_ITEMS_REQUEST_ID = "update [dreq].[security_data_request_form_request_items] set request_id= @request_id where security_data_request_form_ac_id= @security_data_request_form_ac_id";
        private const string CMD_SELECT_FORM_REQUEST_ITEMS_WHERE = "select * from [dreq].[security_data_request_form_request_items] where ";
        private const string CMD_UPDATE_FORM = "exec [dreq_pdm].[security_data_request_form_security_data_request_form_update] @ac_id, @external_reference_id, @security_request_form_template_id, @run_datetime";
        private const string CMD_UPDATE_FORM_REQUEST_ITEM = "exec [dreq_pdm].[security_data_request_form_request_items_security_data_request_form_request_items_update] @ac_id, @external_reference_id, @security_data_request_form_ac_id, @security_id, @security, @market_sector, @description, @user_def_id, @request_id";
        private const string CMD_DELETE_FORM_REQUEST_ITEM = "exec [dreq_pdm].[security_data_request_form_request_items_security_data_request_form_request_items_delete] @ac_id";

        private DDLService _ddlService;
        private DataRequestFormRequestItemRepository _dataRequestFormRequestItemRepository;
        private SimpleDataAccess _dal;

        private Dictionary<string, DataTypeEnum> requestFormEntityColumns = new Dictionary<string, DataTypeEnum>
        {
            {"security_request_form_template_id", DataTypeEnum.Number},
            {"run_datetime", DataTypeEnum.Date}
        };

        private Dictionary<string, DataTypeEnum> requestAttributesEntityColumns = new Dictionary<string, DataTypeEnum>
        {
            {"security_data_request_form_ac_id", DataTypeEnum.Number},
            {"security_id", DataTypeEnum.Text},
            {"security", DataTypeEnum.Text},
            {"market_sector", DataTypeEnum.Text},
            {"description", DataTypeEnum.Text},
            {"user_def_id", DataTypeEnum.Text},
            {"request_id", DataTypeEnum.Number}
        };

        #endregion

        #region Constructor

        /// <summary>
        /// The base class and the item repository both work on dal's connection.
        /// </summary>
        public DataRequestFormRepository(DDLService ddlService, SimpleDataAccess dal)
            : base(dal.Connection)
        {
            _ddlService = ddlService;
            _dataRequestFormRequestItemRepository = new DataRequestFormRequestItemRepository(dal.Connection);
            _dal = dal;
        }
        
        #endregion
        
        #region Load Methods

        /// <summary>
        /// The argument is compared with security_request_form_template_id, so callers pass a
        /// template id. Each column of the row is then mapped by MapDataRow below.
        /// </summary>
        public DataRequestForm Load(long id)
        {
            return UniqueResult<DataRequestForm>(ExecuteReader(CMD_SELECT_FORM_BY_TEMPLATE, CommandType.Text, new[] { new SqlParameter("@templateId", id) }));
        }

        #endregion

        #region Save Methods

        /// <summary>
        /// Requires form.Template and its TemplateData to be set. The method returns the template's
        /// id, while the new form id is placed in form.FormData.Id.
        /// </summary>
        public long Save(DataRequestForm form, string userId)
        {
            #region Create DataRequestForm Tables            
            // The header id is taken from DDLService before the insert, so the item rows can
            // reference it as security_data_request_form_ac_id without reading it back.
            long id = _ddlService.GetNextIdentifier();
            // A null RunDateTime is sent as DBNull.
            ExecuteScalarQuery(CMD_INSERT_FORM, CommandType.Text, new[] {new SqlParameter("@ac_id", id), 
                                                             new SqlParameter("@external_reference_id", string.Empty),
                                                             new SqlParameter("@security_request_form_template_id",form.Template.TemplateData.Id), 
                                                             new SqlParameter("@run_datetime", form.FormData.RunDateTime ?? (object)DBNull.Value) });

            // The form id is stored on the caller's object so a later Update can address the same
            // header.
            form.FormData.Id = id;

            //update request item data with ids
            foreach (DataRow row in form.FormData.RequestItems.Rows)
            {
                // Empty Description and UserDefId values go in as DBNull on save.
                var ui = new DataRequestFormRequestItemData
                {
                    MarketSector = row["market_sector"].ToString(),
                    Security = row["security"].ToString(),
                    SecurityId = row["security_id"].ToString(),
                    Description = row["description"].ToString(),
                    UserDefId = row["user_def_id"].ToString()
                };

                // Each item row gets its own new identifier in its "ac id" column. After Save, the
                // caller's table holds the stored ids that Update later compares against.
                row.SetField<long>("ac id", _ddlService.GetNextIdentifier());

                ExecuteScalarQuery(CMD_INSERT_FORM_REQUEST_ITEM, CommandType.Text, new[] {new SqlParameter("@ac_id", Convert.ToInt64(row["ac id"])), 
                                                                 new SqlParameter("@external_reference_id", string.Empty),
                                                                 new SqlParameter("@security_data_request_form_ac_id",id), 
                                                                 new SqlParameter("@security_id", ui.SecurityId),
                                                                 new SqlParameter("@security", ui.Security),
                                                                 new SqlParameter("@market_sector", ui.MarketSector),
                                                                 new SqlParameter("@description", !string.IsNullOrEmpty(ui.Description) ? ui.Description : (object)DBNull.Value),
                                                                 new SqlParameter("@user_def_id", !string.IsNullOrEmpty(ui.UserDefId)  ? ui.UserDefId : (object)DBNull.Value),
                                                                 new SqlParameter("@request_id", DBNull.Value)});
            }
            #endregion

            #region Create History Record

            // History is taken only after all inserts succeed. If any insert throws, no history is
            // written for this save.
            SaveHistory(userId);
            #endregion

            return form.Template.TemplateData.Id;                                                                                                                     
        }
        #endregion
        #region Update Methods
        /// <summary>
        /// Requires form.FormData.Id to hold the stored form id, as set by Save or by loading.
        /// </summary>
        public void Update(DataRequestForm form, string userId)
        {
            #region Update Request Form 
            ExecuteScalarQuery(CMD_UPDATE_FORM, CommandType.Text, new[] { new SqlParameter("@ac_id", form.FormData.Id),
                                                             new SqlParameter("@external_reference_id", string.Empty),
                                                             new SqlParameter("@security_request_form_template_id",form.Template.TemplateData.Id), 
                                                             new SqlParameter("@run_datetime", form.FormData.RunDateTime ?? (object)DBNull.Value)});
            #endregion

            #region Update Items
            // Stored items are fetched before any write, so the comparison below sees the table as
            // it was before this update.
            IList<DataRequestFormRequestItemData> items = _dataRequestFormRequestItemRepository.GetRequestItemData(form.FormData.Id);
            // Rows whose "ac id" is -1 are left out of the kept ids, while any other value,
            // including 0, counts as kept. Field<long> throws if a row's "ac id" is DBNull.
            var uiIds = (from r in form.FormData.RequestItems.AsEnumerable() where r.Field<long>("ac id") != -1 select r.Field<long>("ac id")).ToList();

            // These are deferred queries over items and uiIds and run again at each Contains and
            // foreach. Example: stored ids {10, 11} and rows with ids {10, -1} give updated {10}
            // and removed {11}. The -1 row is inserted, 10 is updated and 11 is deleted.
            var removed = from r in items where !uiIds.Contains(r.AcId) select r.AcId;
            var updated = from r in items where uiIds.Contains(r.AcId) select r.AcId;

            foreach (DataRow row in form.FormData.RequestItems.Rows)
            {
                var ui = new DataRequestFormRequestItemData
                {
                    MarketSector = row["market_sector"].ToString(),
                    Security = row["security"].ToString(),
                    SecurityId = row["security_id"].ToString(),
                    Description = row["description"].ToString(),
                    UserDefId = row["user_def_id"].ToString()
                };

                var acid = row.Field<long>("ac id");
                // Any id below 1 marks a new row. It is inserted with a fresh identifier, and
                // unlike in Save, that identifier is not written back into the row.
                if (acid < 1)
                {
                    ExecuteScalarQuery(CMD_INSERT_FORM_REQUEST_ITEM, CommandType.Text, new[] {new SqlParameter("@ac_id", _ddlService.GetNextIdentifier()), 
                                                                 new SqlParameter("@external_reference_id", string.Empty),
                                                                 new SqlParameter("@security_data_request_form_ac_id",form.FormData.Id), 
                                                                 new SqlParameter("@security_id", ui.SecurityId),
                                                                 new SqlParameter("@security", ui.Security),
                                                                 new SqlParameter("@market_sector", ui.MarketSector),
                                                                 new SqlParameter("@description", !string.IsNullOrEmpty(ui.Description) ? ui.Description : (object)DBNull.Value),
                                                                 new SqlParameter("@user_def_id", !string.IsNullOrEmpty(ui.UserDefId)  ? ui.UserDefId : (object)DBNull.Value),
                                                                 new SqlParameter("@request_id", DBNull.Value)});
                }
                // This is a separate test rather than an else: a row with a positive id that is
                // not among the stored items is neither inserted nor updated.
                if (updated.Contains(acid))
                {
                    // request_id is sent as DBNull here, just as on insert.
                    ExecuteScalarQuery(CMD_UPDATE_FORM_REQUEST_ITEM, CommandType.Text, new[] {new SqlParameter("@ac_id", acid), 
                                                                 new SqlParameter("@external_reference_id", string.Empty),
                                                                 new SqlParameter("@security_data_request_form_ac_id",form.FormData.Id), 
                                                                 new SqlParameter("@security_id", ui.SecurityId),
                                                                 new SqlParameter("@security", ui.Security),
                                                                 new SqlParameter("@market_sector", ui.MarketSector),
                                                                 new SqlParameter("@description", !string.IsNullOrEmpty(ui.Description) ? ui.Description : (object)DBNull.Value),
                                                                 new SqlParameter("@user_def_id", !string.IsNullOrEmpty(ui.UserDefId)  ? ui.UserDefId : (object)DBNull.Value),
                                                                 new SqlParameter("@request_id", DBNull.Value)});
                }
            }
            // Deletions run only after every insert and update has been issued.
            foreach (var item in removed)
            {
                ExecuteScalarQuery(CMD_DELETE_FORM_REQUEST_ITEM, CommandType.Text, new[] {new SqlParameter("@ac_id", item)});
            }
            #endregion

            #region Create History Record            

            SaveHistory(userId);
            #endregion
                                                                                                                
        }

        /// <summary>
        /// Writes each row's request_id to its stored item by reusing the update procedure with the
        /// row's other values. Both "ac id" and request_id must be present on every row.
        /// </summary>
        internal void MarkRequestedItems(DataRequestForm form, string userId)
        {
            foreach (DataRow row in form.FormData.RequestItems.Rows)
            {
                // Only a Reuters template takes description and user_def_id from the row, turning
                // empty values into DBNull. For any other template, both are sent as empty
                // strings.
                object description = string.Empty;
                object userDefId = string.Empty;

                if (form.Template is ReutersDataRequestTemplate)
                {
                    description = !string.IsNullOrEmpty(row["description"].ToString()) ? row["description"].ToString() : (object)DBNull.Value;
                    userDefId = !string.IsNullOrEmpty(row["user_def_id"].ToString()) ? row["user_def_id"].ToString() : (object)DBNull.Value;
                }

                // Convert.ToInt32 throws on a DBNull request_id, so every row needs a request id
                // before this call.
                ExecuteScalarQuery(CMD_UPDATE_FORM_REQUEST_ITEM, CommandType.Text, new[] {new SqlParameter("@ac_id", Convert.ToInt64(row["ac id"])), 
                                                                 new SqlParameter("@external_reference_id", string.Empty),
                                                                 new SqlParameter("@security_data_request_form_ac_id",form.FormData.Id), 
                                                                 new SqlParameter("@security_id", row["security_id"].ToString()),
                                                                 new SqlParameter("@security", row["security"].ToString()),
                                                                 new SqlParameter("@market_sector", row["market_sector"].ToString()),
                                                                 new SqlParameter("@description", description),
                                                                 new SqlParameter("@user_def_id", userDefId),
                                                                 new SqlParameter("@request_id", Convert.ToInt32(row["request_id"]))});
            }

            SaveHistory(userId);
        }

        /// <summary>
        /// Creates one history log entry in the history schema of the form table's entity. The same
        /// log id is then handed to a HistoryManager for the form table and one for the item table,
        /// so both snapshots share one entry.
        /// </summary>
        private void SaveHistory(string userId)
        {
            #region Save History         
            
            // If the form table's entity is absent, FirstOrDefault yields null and the
            // HistoryEntity access below throws NullReferenceException.
            Schema requestFormSchema = _ddlService.Schemas[SCHEMA_NAME];
            //Get security_data_request_form table definition
            Entity requestFormEntity = requestFormSchema.Entities.Where(e => e.Name == DATA_REQUEST_FORM_ENTITY_FORM_TABLE).FirstOrDefault();

            //Get security_data_request_form_request_items table definition
            Entity requestAttributesEntity = requestFormSchema.Entities.Where(e => e.Name == DATA_REQUEST_FORM_ENTITY_FORM_ATTRIBUTES_TABLE).FirstOrDefault();

            // first create the history log
            long historyLogId = HistoryManager.CreateHistoryLogRecord(requestFormEntity.HistoryEntity.Schema, DateTime.Now, userId);

            var recordCopier = new HistoryManager(requestFormEntity);
            recordCopier.SaveHistory(historyLogId, false);

            recordCopier = new HistoryManager(requestAttributesEntity);
            recordCopier.SaveHistory(historyLogId, false);

            #endregion
        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// Column names are lower-cased before matching, so "AC ID" also matches. rowItem must be a
        /// DataRequestForm whose FormData already exists, otherwise the first assignment throws.
        /// Columns that are not listed are ignored.
        /// </summary>
        protected override T MapDataRow<T>(T rowItem, string col, object value)
        {
            DataRequestForm form = rowItem as DataRequestForm;

            switch (col.ToLower())
            {
                // This matches a column whose name contains a space, not ac_id.
                case "ac id":
                    form.FormData.Id = Convert.ToInt64(value);
                    break;

                // A DBNull run time leaves RunDateTime at its current value.
                case "run_datetime":
                    if (value != DBNull.Value)
                        form.FormData.RunDateTime = Convert.ToDateTime(value);
                    break;

                // The template id drives two further loads. Item rows are added to
                // FormData.RequestItems, and the template is resolved by GetTemplate, which may
                // return null.
                case "security_request_form_template_id":
                    long templateId = Convert.ToInt64(value);
                    form.FormData.RequestItems.Load(_dataRequestFormRequestItemRepository.GetRequestItems(templateId));
                    form.Template = GetTemplate(templateId);
                    break;
            }
            return form as T;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Tries Bloomberg first, then Reuters, and returns a new template of the first kind whose
        /// Load finds the id. It returns null when neither finds it, and an id found by both
        /// resolves as Bloomberg.
        /// </summary>
        private DataRequestTemplate GetTemplate(long templateId)
        {
            var bloombergTemplate = new BloombergDataRequestTemplate(_ddlService, _dal);
            DataRequestTemplateData templateData = bloombergTemplate.Load(templateId);
            if (templateData != null)
                return new BloombergDataRequestTemplate(_ddlService, _dal) { TemplateData = templateData };

            var reutersTemplate = new ReutersDataRequestTemplate(_ddlService, _dal);
            templateData = reutersTemplate.Load(templateId);
            if (templateData != null)
                return new ReutersDataRequestTemplate(_ddlService, _dal) { TemplateData = templateData };

            return null;
        }
        #endregion
    }
}
