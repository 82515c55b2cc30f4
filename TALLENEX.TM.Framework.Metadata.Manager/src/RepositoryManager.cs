/*
 * Binds a DDL repository to an SMO Server and Database so subclasses can work on that repository's
 * database. Each constructor sets the DDL object manager and repository, calls Connect to build
 * the server, then looks up the database under the repository's name. Begin, Commit and Rollback
 * pass through to the DDL object manager.
 */
using TALLENEX.TM.Framework.DDL;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System.Data.SqlClient;

namespace TALLENEX.TM.Framework.Metadata.Manager {
    using Repository = TALLENEX.TM.Framework.DDL.Repository;

    public abstract class RepositoryManager {

        protected Database _database;

        /// <summary>
        /// Created on first read if no manager is set yet.
        /// </summary>
        public DDLObjectManager DDLObjectManager {
            get {
                if (_ddlObjectManager == null) {
                    _ddlObjectManager = new DDLObjectManager();
                }
                return (_ddlObjectManager);
            }
        }

        protected DDLObjectManager _ddlObjectManager;

        protected Server _server;

        public Server Server {
            get {
                return _server;
            }
        }

        protected Repository _repository;

        public Database Database {
            get {
                return _database;
            }
        }

        public Repository Repository {
            get {
                return _repository;
            }
        }

        public RepositoryManager(Repository repository)
            : base() {

            #region Prepare parameter
            // Reuses the repository's own manager, so both constructors end up with a manager
            // before the repository is used.
            if (_ddlObjectManager == null) {
                _ddlObjectManager = repository.DDLObjectManager;
            }
            _repository = repository;
            // Must run before the database lookup, since Connect is what sets _server.
            Connect();
            _database = _server.Databases[_repository.RepositoryName];
            #endregion

        }

        public RepositoryManager(string repositoryName)
            : base() {

            #region Prepare parameter
            if (_ddlObjectManager == null) {
                _ddlObjectManager = new DDLObjectManager();
            }
            // Finds the repository by name in the new manager's Repositories collection.
            _repository = _ddlObjectManager.Repositories[repositoryName];
            Connect();
            _database = _server.Databases[_repository.RepositoryName];
            #endregion

        }

        /// 
        /// Repository :: Connect
        protected void Connect() {

            // Depends on _repository already being set, so it can only run after the constructor
            // has assigned it.
            ServerConnection serverconnection = new ServerConnection(_repository.Connection);
            _server = new Server(serverconnection);

        }

        /// <summary>
        /// Virtual, so subclasses can replace this step; here it calls the manager's Rollback.
        /// </summary>
        public virtual void Begin() {

            _ddlObjectManager.Rollback();

        }

        public void Commit() {

            _ddlObjectManager.Commit();

        }

        public void Rollback() {

            _ddlObjectManager.Rollback();

        }
    }
}
