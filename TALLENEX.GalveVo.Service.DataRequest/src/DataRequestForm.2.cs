/*
 * Holds a data-request form's data and template and guards its writes. Save and Update throw
 * ArgumentException when FormData has no request items, then hand the whole object to the
 * repository. The repository must already be assigned to the internal field.
 */
using System;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;
using TALLENEX.GalveVo.Service.DataRequest.Repositories;

namespace TALLENEX.GalveVo.Service.DataRequest
{
    public class DataRequestForm
    {
        internal DataRequestFormRepository _dataRequestFormRepository;

        public DataRequestForm()
        { }

        public DataRequestFormData FormData { get; set; }

        public DataRequestTemplate Template { get; set; }

        public long Save(string userId)
        {
            if (FormData.RequestItems.Count <= 0)
                throw new ArgumentException("No items to submit in form");

            return _dataRequestFormRepository.Save(this, userId);
        }

        public void Update(string userId)
        {
            if (FormData.RequestItems.Count <= 0)
                throw new ArgumentException("No items to submit in form");

            _dataRequestFormRepository.Update(this, userId);
        }
    }
}
