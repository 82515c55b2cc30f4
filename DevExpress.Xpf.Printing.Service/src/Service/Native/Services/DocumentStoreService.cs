/*
 * Creates, fills and clears stored documents through document mediators, and adds logging
 * shortcuts. New documents get a random id and are saved with a starting status. AddDocument
 * stores the uploaded content as a complete document. ClearDocument waits for pending page
 * requests to finish before it deletes.
 */
using System;
using System.IO;
using System.ServiceModel.Web;
using DevExpress.Xpf.Printing.Service.Common;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.Xpo;

namespace DevExpress.Xpf.Printing.Service.Native.Services {
    public class DocumentStoreService : IDocumentStoreService {
        internal static DocumentId CreateDocumentId() {
            return new DocumentId(Helper.GenerateRandomId());
        }
        /// <summary>
        /// The optional callback configures the new mediator before the status is assigned and
        /// saved. Disposing the mediator at the end of the using block releases it after the
        /// creation is logged.
        /// </summary>
        static DocumentId CreateDocumentCore(TaskStatus defaultDocumentStatus, Session session, Action<IDocumentMediator> configureMediator) {
            var documentId = CreateDocumentId();
            using(var mediator = ServiceContainer.SessionUtility.CreateDocumentMediator(documentId, session, true)) {
                if(configureMediator != null)
                    configureMediator(mediator);
                mediator.DocumentStatus = defaultDocumentStatus;
                mediator.Save();
                ServiceContainer.Logger.Write("({0}) Document is created", documentId.Value);
            }
            return documentId;
        }

        #region IDocumentStoreService Members
        public virtual DocumentId CreateEmptyDocument(TaskStatus defaultDocumentStatus, Session session) {
            return CreateDocumentCore(defaultDocumentStatus, session, null);
        }
        public virtual DocumentId AddDocument(Stream documentStream, Session session) {
            return CreateDocumentCore(TaskStatus.Complete, session, mediator => mediator.SetDocument(documentStream));
        }
        public virtual void ClearDocument(DocumentId documentId, Session session) {
            using(var mediator = ServiceContainer.SessionUtility.CreateDocumentMediator(documentId, session)) {
                // Waits through the timeout worker until no page requests are pending, so the
                // document is not deleted while pages are being read.
                ServiceContainer.TimeoutWorker.Do(() => mediator.PageRequestCount == 0);
                mediator.DeleteDocument();
            }
        }
        #endregion
    }
    public static class LoggingServiceExtension {
        /// <summary>
        /// The single-string overload passes true as the logger's second argument. The format
        /// overload formats the text first and then delegates to it.
        /// </summary>
        public static void Write(this ILoggingService logger, String message) {
            logger.Write(message, true);
        }
        public static void Write(this ILoggingService logger, String format, params object[] args) {
            logger.Write(String.Format(format, args));
        }
    }
}
