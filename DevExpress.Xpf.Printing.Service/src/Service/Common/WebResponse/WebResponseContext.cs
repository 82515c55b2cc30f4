/*
 * Lets reply-building code set the HTTP status, content type, length and download header through
 * IWebResponseContext; each property reads and writes the wrapped response directly and keeps no
 * copy.
 */
using System.Net;
using System.ServiceModel.Web;
namespace DevExpress.Xpf.Printing.Service.Common.WebResponse {
    /// <summary>
    /// Writes the reply status and headers straight into the WCF outgoing web response.
    /// </summary>
    public class WebResponseContext : IWebResponseContext {
        readonly OutgoingWebResponseContext response;
        public WebResponseContext(OutgoingWebResponseContext response) {
            this.response = response;
        }
        public HttpStatusCode StatusCode {
            get { return response.StatusCode; }
            set { response.StatusCode = value; }
        }
        public string ContentType {
            get { return response.ContentType; }
            set { response.ContentType = value; }
        }
        public string ContentDisposition {
            // Content-Disposition has no typed property on the response, so it goes through the
            // header collection, which returns null while the header is unset.
            get { return response.Headers["Content-Disposition"]; }
            set { response.Headers["Content-Disposition"] = value; }
        }
        public long ContentLength {
            get { return response.ContentLength; }
            set { response.ContentLength = value; }
        }
    }
}
