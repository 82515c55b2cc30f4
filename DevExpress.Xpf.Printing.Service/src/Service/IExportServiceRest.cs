/*
 * REST contract that serves an exported document over HTTP GET, taking the export id from the id
 * query value.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
namespace DevExpress.Xpf.Printing.Service {
    [ServiceContract]
    public interface IExportServiceRest {
        [OperationContract]
        [WebGet(UriTemplate = "Get?id={exportIdValue}")]
        Stream GetExportingDocument(string exportIdValue);
    }
}
