using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;
using TALLENEX.GalveVo.Service.DataRequest.Repositories;
using TALLENEX.TM.Framework.DDL;
using System.IO;

namespace TALLENEX.GalveVo.Service.DataRequest
{
    /// <summary>
    /// DataRequestTemplate
    /// </summary>
    public abstract class DataRequestTemplate : DataRequestBase, IDataRequestTemplate
    {
        /// <summary>
        /// Shared with derived templates so they can read the schema id and save the base template
        /// row through the same repository.
        /// </summary>
        internal DataRequestTemplateRepository DataRequestTemplateRepository;
        private DataRequestFormRequestItemRepository _dataRequestFormRequestItemRepository;
        private DataRequestFileRepository _dataRequestFileRepository;

        /// <summary>
        /// Load template data from database.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public abstract DataRequestTemplateData Load(long id);

        /// <summary>
        /// Prepare file for request.
        /// </summary>
        /// <param name="dataRequestForm"></param>
        /// <returns>File path</returns>
        public abstract string Prepare(DataRequestForm dataRequestForm, string filePath, string fileNamePrefix);

        /// <summary>
        /// Returns underlying schema id to create ACI columns.
        /// </summary>
        /// <returns></returns>
        public abstract long GetUnderlyingSchemaId();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ddlService"></param>
        /// <param name="dal"></param>
        public DataRequestTemplate(DDLService ddlService, SimpleDataAccess dal)
        {
            // All three repositories share the connection of the given data access object, so they
            // run against the same database session.
            DataRequestTemplateRepository = new DataRequestTemplateRepository(ddlService, dal);
            _dataRequestFormRequestItemRepository = new DataRequestFormRequestItemRepository(dal.Connection);
            _dataRequestFileRepository = new DataRequestFileRepository(dal.Connection);
        }

        /// <summary>
        /// Gets or sets the template.
        /// </summary>
        /// <value>
        /// TemplateData
        /// </value>
        public virtual DataRequestTemplateData TemplateData { get; set; }

        /// <summary>
        /// Adds the attribute.
        /// </summary>
        /// <param name="item"></param>
        public void AddAttribute(DataRequestTemplateAttributeData item)
        {
            // The attribute is stored under the current template id, so TemplateData must already
            // be saved and carry its id before this is called.
            DataRequestTemplateRepository.AddAttribute(TemplateData.Id, item); //the dataRequest templateRepository add attribute method
        }

        /// <summary>
        /// Gets the templates.
        /// </summary>
        /// <param name="schemaName"></param>
        /// <param name="returnInactive"></param>
        /// <param name="ddlService"></param>
        /// <param name="dal"></param>
        /// <returns></returns>
        public static IList<DataRequestTemplateData> GetBySchemaName(string schemaName, bool returnInactive, DDLService ddlService, SimpleDataAccess dal)
        {
            // Static helper that builds a throwaway repository, so it can be called without a
            // template instance.
            return (new DataRequestTemplateRepository(ddlService, dal)).GetBySchemaName(schemaName, returnInactive);
        }

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <param name="ddlService"></param>
        /// <param name="dal"></param>
        /// <returns></returns>
        public static IList<DataRequestTemplateData> GetAll(DDLService ddlService, SimpleDataAccess dal)
        {
            return (new DataRequestTemplateRepository(ddlService, dal)).GetAll();
        }

        /// <summary>
        /// Gets the data request attributes.
        /// </summary>
        /// <returns>DataRequestTemplateAttributeData List</returns>
        public IList<DataRequestTemplateAttributeData> GetDataRequestAttributes()
        {
            return DataRequestTemplateRepository.GetDataRequestAttributes(TemplateData);
        }

        /// <summary>
        /// Gets the request item data.
        /// </summary>
        /// <returns>DataRequestFormRequestItemData List</returns>
        public IList<DataRequestFormRequestItemData> GetRequestItemData()
        {
            // Items are looked up by template id, not by form id, so they cover every form that
            // uses this template.
            return _dataRequestFormRequestItemRepository.GetRequestItemData(TemplateData.Id); //add get request items method ,which has a template id as parameter
        }

        /// <summary>
        /// Save this instance.
        /// </summary>
        /// <returns>Template ID</returns>
        public virtual int Save()
        {
            // Returns the id the repository assigns; derived classes copy it back into
            // TemplateData before saving child rows.
            return DataRequestTemplateRepository.Save(TemplateData);//call dataRequest template repository save method which would return a template save result 
        }

        /// <summary>
        /// Updates the template.
        /// </summary>
        public virtual void Update()
        {
            DataRequestTemplateRepository.Update(TemplateData);//Template repository Update Method
        }

        /// <summary>
        /// Deactivates the specified template_id.
        /// </summary>
        /// <param name="template_id">The template_id.</param>
        /// <param name="ddlService">The DDL service.</param>
        /// <param name="dal">The dal.</param>
        public static void Deactivate(int template_id, DDLService ddlService, SimpleDataAccess dal)
        {
            (new DataRequestTemplateRepository(ddlService, dal)).Deactivate(template_id);
        }

        /// <summary>
        /// Gets the next request number.
        /// </summary>
        /// <returns></returns>
        protected int GetNextRequestNumber()
        {
            // The next number is the last logged file id plus one, for example last id 41 gives
            // request number 42. Two callers reading at the same time can get the same number,
            // because nothing reserves it.
            var lastId = _dataRequestFileRepository.GetLastId();

            return lastId + 1;
        }
    }
}
