using System;
using System.Data.Common;
using System.Configuration;
using TALLENEX.TM.Utilities;
using TALLENEX.TM.Framework.Metadata.Repository;

using System.Data.SqlClient;
using System.Data.Linq;

namespace TALLENEX.TM.Framework.DDL
{
    /// <summary>
    /// Logical interface for all DDL objects.
    /// </summary>
    public class DDLService
    {
        private DDLObjectManager _ddlObjectManager;
        private string _applicationSchemaName;
        private string _lDMSchemaName;
        private string _lDMRepositoryName;
        private string _sourceRepositoryName;
        private string _applicationRepositoryName;

        /// <summary>
        /// The member names are used as keys into the connectionStrings configuration section, so
        /// renaming a member changes which entry is read.
        /// </summary>
        public enum Connections
        {
            DefaultConnectionString = 1,
            Master = 12,
            LogicEngine = 13,
            ACEnergy = 14
        }
        public static string GetConnectionString(Connections connection)
        {
            // Throws NullReferenceException when no connection string with that name is
            // configured.
            return ConfigurationManager.ConnectionStrings[Enum.GetName(typeof(Connections), connection)].ConnectionString;
        }
        public static string GetDefaultConnectionString()
        {
            return GetConnectionString(Connections.DefaultConnectionString);
        }
        public static string ApplicationRepositoryName()
        {
            return ConfigurationManager.AppSettings["ApplicationRepositoryName"];
        }

        /// <summary>
        /// Repositories used by the underlying DDLObjectManager
        /// </summary>
        public RepositoryCollection Repositories
        {
            get
            {
                return _ddlObjectManager.Repositories;
            }
        }

        /// <summary>
        /// Underlying DDLObjectManager
        /// </summary>
        public DDLObjectManager Objects
        {
            get
            {
                return _ddlObjectManager;
            }
        }

        /// <summary>
        /// Creates a new instance of the underlying DDLObjectManager for the current repository and a custom connection string.
        /// </summary>
        public DDLService(string connectionString)
        {
            // Each constructor reads the five app settings once. A value that is missing is stored
            // as null.
            this._ddlObjectManager = new DDLObjectManager(connectionString);
            this._applicationSchemaName = ConfigurationManager.AppSettings["ApplicationSchemaName"];
            this._lDMSchemaName = ConfigurationManager.AppSettings["LDMSchemaName"];
            this._lDMRepositoryName = ConfigurationManager.AppSettings["LDMRepositoryName"];
            this._sourceRepositoryName = ConfigurationManager.AppSettings["SourceRepositoryName"];
            this._applicationRepositoryName = ConfigurationManager.AppSettings["ApplicationRepositoryName"];
        }

        /// <summary>
        /// Gets the default connection string.
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                return DDLObjectManager.GetDefaultConnectionString;
            }
        }

        /// <summary>
        /// Creates a new instance of the underlying DDLObjectManager for the current repository with an already-open database connection.
        /// </summary>
        public DDLService(DbConnection connection)
        {
            this._ddlObjectManager = new DDLObjectManager(connection);
            this._applicationSchemaName = ConfigurationManager.AppSettings["ApplicationSchemaName"];
            this._lDMSchemaName = ConfigurationManager.AppSettings["LDMSchemaName"];
            this._lDMRepositoryName = ConfigurationManager.AppSettings["LDMRepositoryName"];
            this._sourceRepositoryName = ConfigurationManager.AppSettings["SourceRepositoryName"];
            this._applicationRepositoryName = ConfigurationManager.AppSettings["ApplicationRepositoryName"];
        }

        /// <summary>
        /// Creates a new instance of the underlying DDLObjectManager for the current repository with an existing data context.
        /// </summary>
        public DDLService(MetadataRepositoryDataContext context)
        {
            this._ddlObjectManager = new DDLObjectManager(context);
            this._applicationSchemaName = ConfigurationManager.AppSettings["ApplicationSchemaName"];
            this._lDMSchemaName = ConfigurationManager.AppSettings["LDMSchemaName"];
            this._lDMRepositoryName = ConfigurationManager.AppSettings["LDMRepositoryName"];
            this._sourceRepositoryName = ConfigurationManager.AppSettings["SourceRepositoryName"];
            this._applicationRepositoryName = ConfigurationManager.AppSettings["ApplicationRepositoryName"];
        }

        /// <summary>
        /// Creates a new instance of the underlying DDLObjectManager with the default connection string and repository.
        /// </summary>
        public DDLService()
            : this(DDLService.GetDefaultConnectionString())
        {
            this._applicationSchemaName = ConfigurationManager.AppSettings["ApplicationSchemaName"];
            this._lDMSchemaName = ConfigurationManager.AppSettings["LDMSchemaName"];
            this._lDMRepositoryName = ConfigurationManager.AppSettings["LDMRepositoryName"];
            this._sourceRepositoryName = ConfigurationManager.AppSettings["SourceRepositoryName"];
            this._applicationRepositoryName = ConfigurationManager.AppSettings["ApplicationRepositoryName"];
        }

        /// <summary>
        /// Created lazily without locking, in the same way as DDLObjectManager.Instance.
        /// </summary>
        private static DDLService s_ddlService;

        /// <summary>
        /// Singleton
        /// </summary>
        public static DDLService Instance
        {
            get
            {
                return s_ddlService ?? (s_ddlService = new DDLService());
            }
            set
            {
                s_ddlService = value;
            }
        }

        /// <summary>
        /// After performing a Submit, the underlying DDLObjectManager will lose all of the changes made to it by DDLServices methods.
        /// This either needs to be done before all calls to DDLService or after a Submit call on the DataContext, as a work around.
        /// </summary>
        public void RefreshObjectManager()
        {
            this._ddlObjectManager.Refresh();
        }

        /// <summary>
        /// Data context for metadata repository database.
        /// </summary>
        public DataContext DataContext
        {
            get { return _ddlObjectManager.DataContext; }
        }

        /// <summary>
        /// Schemas that reside in the underlying repository.
        /// </summary>
        public SchemaCollection Schemas
        {
            get { return _ddlObjectManager.Schemas; }
        }
        
        /// <summary>
        /// Application repository.
        /// </summary>
        public Repository ApplicationRepository
        {
            get
            {
                // Throws if no schema with the configured application schema name exists.
                return _ddlObjectManager.Schemas[_applicationSchemaName].Repository;
            }
        }

        /// <summary>
        /// Logical domain model schema object.
        /// </summary>
        public Schema LDM
        {
            get
            {
                return _ddlObjectManager.LDM;
            }
        }

        /// <summary>
        /// All source schemas.
        /// </summary>
        public SchemaCollection SourceSchemas
        {
            get
            {
                return _ddlObjectManager.SourceSchemas;
            }
        }

        public string ApplicationSchemaName
        {
            get { return this._applicationSchemaName; }
        }

        public string LDMSchemaName
        {
            get { return _lDMSchemaName; }
        }

        /// <summary>
        /// Logical Domain Model Repository Name.
        /// </summary>
        public string LDMRepositoryName
        {
            get { return _lDMRepositoryName; }
        }

        /// <summary>
        /// Name of the repository for the sources schemas.
        /// </summary>
        public string SourceRepositoryName
        {
            get { return _sourceRepositoryName; }
        }

        /// <summary>
        /// Gets a next universal identifier.
        /// </summary>
        public long GetNextIdentifier()
        {
            return this.GetNextIdentifier(1);
        }

        public long GetNextIdentifier(long increment)
        {
            return _ddlObjectManager.GetNextIdentifier(increment);
        }

        /// <summary>
        /// Returns the object from the object cache in the underlying DDLObjectManager.
        /// This retrieves only the objects from DDL.Create calls.
        /// </summary>
        public T Get<T>(long id) where T : IDDLObject, new ()
        {
            return _ddlObjectManager.Get<T>(id, false);
        }
    }
}
