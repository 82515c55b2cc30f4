/*
 * Declares what a data request template exposes: its template data and attributes, request item
 * data, saving and loading by id, the underlying schema id, and Prepare, which builds a string
 * from a form, a file path and a name prefix.
 */
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;


namespace TALLENEX.GalveVo.Service.DataRequest
{
    public interface IDataRequestTemplate
    {
        DataRequestTemplateData TemplateData { get; set; }
        void AddAttribute(DataRequestTemplateAttributeData item);
        IList<DataRequestTemplateAttributeData> GetDataRequestAttributes();
        IList<DataRequestFormRequestItemData> GetRequestItemData();
        int Save();
        DataRequestTemplateData Load(long id);
        string Prepare(DataRequestForm form, string filePath, string fileNamePrefix);
        long GetUnderlyingSchemaId();
    }
}
