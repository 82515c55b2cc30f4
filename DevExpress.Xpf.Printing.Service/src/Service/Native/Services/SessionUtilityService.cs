/*
 * Builds the database and printing objects used by the service. Lazily cached properties resolve a
 * connection string, choose a data store creator from it, and build an XPO dictionary from the
 * schema assemblies. CreateDataLayer joins the dictionary and a store for every session handed
 * out. Initialize creates or updates the schema and sets the tri-state isDbSchemaUpdated: null
 * before it runs, true after success, false after failure. Every session factory calls
 * CheckIsInitialized, which throws only on false. CreatePrintingSystem returns a printing system
 * whose XPS export goes through XpsExportService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data.Common;
using System.ServiceModel;
using System.ServiceModel.Web;
using DevExpress.Xpf.Printing.Exports;
using DevExpress.Xpf.Printing.Service.Common;
using DevExpress.Xpf.Printing.Service.Common.Mediators;
using DevExpress.Xpf.Printing.Service.Common.WebResponse;
using DevExpress.Xpf.Printing.Service.ConfigSections.Native;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.Xpf.Printing.Service.Native.DAL;
using DevExpress.Xpf.Printing.Service.Native.DAL.DataStoreCreators;
using DevExpress.Xpf.Printing.Service.Native.Services;
using DevExpress.XtraPrinting;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using DevExpress.XtraPrinting.Export;
namespace DevExpress.Xpf.Printing.Service.Native.Services {
    public class SessionUtilityService : ISessionUtilityService {
        XPDictionary xpDictionary;
        List<Assembly> dataStoreSchemaAssemblies;
        IDataStoreCreator dataStoreCreator;
        string connectionString;
        /// <summary>
        /// Null until Initialize finishes, then true or false; IsInitialized and CheckIsInitialized
        /// treat the null case differently.
        /// </summary>
        bool? isDbSchemaUpdated;
        protected virtual List<Assembly> DataStoreSchemaAssemblies {
            get {
                if(dataStoreSchemaAssemblies == null) {
                    // Starts with only the executing assembly; an override can return more
                    // assemblies to include in the schema.
                    dataStoreSchemaAssemblies = new List<Assembly>(2) { Assembly.GetExecutingAssembly() };
                }
                return dataStoreSchemaAssemblies;
            }
        }
        protected virtual XPDictionary XPDictionary {
            get {
                if(xpDictionary == null) {
                    xpDictionary = new ReflectionDictionary();
                    // Built once from the schema assemblies, so assemblies added to the list
                    // afterwards are not picked up by this dictionary.
                    xpDictionary.GetDataStoreSchema(DataStoreSchemaAssemblies.ToArray());
                }
                return xpDictionary;
            }
        }
        protected virtual string ConnectionString {
            get {
                if(connectionString == null) {
                    connectionString = ServiceContainer.ConfigurationContainer.ConnectionString;
                    // A missing or empty configured connection string falls back to an Access
                    // database file named by DefaultAccessDataBaseName. The result is cached, so
                    // later configuration changes are not seen.
                    if(string.IsNullOrEmpty(connectionString)) {
                        connectionString = AccessConnectionProvider.GetConnectionString(DefaultAccessDataBaseName);
                    }
                }
                return connectionString;
            }
        }
        static readonly string[] simpleXpoProviders = new string[] { "MSAccess", "MSAccessSafe", "MSSqlServerCE", "SQLite" };
        IDataStoreCreator DataStoreCreator {
            get {
                if(dataStoreCreator == null) {
                    dataStoreCreator = CreateDataStoreCreator();
                }
                return dataStoreCreator;
            }
        }
        protected virtual IDataStoreCreator CreateDataStoreCreator() {
            var builder = new DbConnectionStringBuilder() { ConnectionString = ConnectionString };
            object value = null;
            // The XpoProvider key is read from the connection string. "XpoProvider=SQLite;Data
            // Source=a.db" selects the simple creator, while "XpoProvider=MSSqlServer;..." or a
            // string without the key selects the pooled one.
            bool isSimpleXpoProvider = builder.TryGetValue("XpoProvider", out value) && value is string && simpleXpoProviders.Contains((string)value);
            if(!isSimpleXpoProvider)
                return new DataStorePoolCreator(ConnectionString, AutoCreateOption.SchemaAlreadyExists);
            return new SimpleDataStoreCreator(ConnectionString);
        }
        protected virtual IDataStore CreateDataStore(AutoCreateOption option) {
            return DataStoreCreator.GetDataStore(option);
        }
        protected virtual string DefaultAccessDataBaseName {
            get { return ConfigurationDefaultConstants.ExportServiceMdbFileName; }
        }
        protected virtual IDataLayer CreateDataLayer(AutoCreateOption option) {
            return new SimpleDataLayer(XPDictionary, CreateDataStore(option));
        }
        protected virtual PrintingSystemBase CreatePrintingSystemCore() {
            return new PrintingSystemBase();
        }
        protected virtual void ConfigurePrintingSystem(PrintingSystemBase ps) {
            var serviceType = typeof(XpsExportServiceBase);
            ps.RemoveService(serviceType);
            // The paginator wraps the same printing system it is registered in, and the existing
            // XPS service is removed first so the new one takes its place.
            ps.AddService(serviceType, new XpsExportService(new WebDynamicDocumentPaginator(ps)));
        }
        UnitOfWork CreateTransactionDALSession(AutoCreateOption option) {
            // Initialize calls this with DatabaseAndSchema while the flag is still null, which
            // passes the check; later sessions use SchemaAlreadyExists.
            CheckIsInitialized();
            return new SmartUnitOfWork(CreateDataLayer(option));
        }
        public bool IsInitialized {
            get { return isDbSchemaUpdated == true; }
        }
        public virtual void Initialize() {
            var assemblies = DataStoreSchemaAssemblies.ToArray();
            try {
                // The unit of work updates tables and object type records for the schema
                // assemblies; failure of any step is logged and recorded as false.
                using(var dalSession = CreateTransactionDALSession(AutoCreateOption.DatabaseAndSchema)) {
                    dalSession.UpdateSchema(assemblies);
                    dalSession.CreateObjectTypeRecords(assemblies);
                    isDbSchemaUpdated = true;
                }
            } catch(Exception ex) {
                // Once the flag is false, a later Initialize also fails, because
                // CreateTransactionDALSession throws from CheckIsInitialized inside the try.
                isDbSchemaUpdated = false;
                ServiceContainer.Logger.Write("Unable to update schema: {0}", ex.ToString());
            }
        }
        public void CheckIsInitialized() {
            // Only an explicit false throws, so a service that was never initialized (null) still
            // hands out sessions.
            if(isDbSchemaUpdated == false) {
                throw new FaultException("Database schema could not be updated");
            }
        }
        public virtual UnitOfWork CreateTransactionDALSession() {
            return CreateTransactionDALSession(AutoCreateOption.SchemaAlreadyExists);
        }
        public virtual Session CreateDALSession() {
            CheckIsInitialized();
            return new SmartSession(CreateDataLayer(AutoCreateOption.SchemaAlreadyExists));
        }
        public virtual IDocumentMediator CreateDocumentMediator(DocumentId documentId, Session session, bool shouldCreateStoredDocument) {
            return new DocumentMediator(documentId, session, shouldCreateStoredDocument);
        }
        public virtual IExportMediator CreateExportMediator(ExportId exportId, Session session, bool shouldCreateExportDocument) {
            return new ExportMediator(exportId, session, shouldCreateExportDocument);
        }
        public virtual IWebResponseContext CreateWebResponseContext() {
            // Outside a WCF web operation there is no response to wrap, so callers get null.
            if(WebOperationContext.Current == null) return null;
            return new WebResponseContext(WebOperationContext.Current.OutgoingResponse);
        }
        public PrintingSystemBase CreatePrintingSystem() {
            // The core factory and the configuration step are both virtual, so a subclass can
            // change either while this method keeps its fallback.
            var printingSystem = CreatePrintingSystemCore();
            try {
                ConfigurePrintingSystem(printingSystem);
            } catch(System.IO.FileNotFoundException fail) {
                // Without WPF (Mono has no PresentationCore) XPS output keeps the printing system's own exporter.
                ServiceContainer.Logger.Write("XPS export service not configured: {0}", fail.Message);
            }
            return printingSystem;
        }
    }
}
