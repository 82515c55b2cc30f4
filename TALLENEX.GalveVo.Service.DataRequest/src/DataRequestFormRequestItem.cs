using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;
using TALLENEX.GalveVo.Service.DataRequest.Repositories;

namespace TALLENEX.GalveVo.Service.DataRequest
{
    /// <summary>
    /// DataRequestFormRequestItem class
    /// </summary>
    public class DataRequestFormRequestItem : DataRequestBase
    {
        /// <summary>
        /// Read-only wrapper that exposes request items by form id.
        /// </summary>
        private readonly DataRequestFormRequestItemRepository _dataRequestFormRequestItemRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataRequestFormRequestItem"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public DataRequestFormRequestItem(SqlConnection connection)
        {
            _dataRequestFormRequestItemRepository = new DataRequestFormRequestItemRepository(connection);
        }

        /// <summary>
        /// Gets the request items.
        /// </summary>
        /// <param name="formId">The form id.</param>
        /// <returns></returns>
        public IDataReader GetRequestItems(long formId)
        {
            // Returns an open reader; the caller must dispose it to free the shared connection.
            return _dataRequestFormRequestItemRepository.GetRequestItems(formId);
        }
    }
}
