using System;
using System.Linq;
using System.Text;
using TALLENEX.GalveVo.Framework.ContractModel.Import;
using TALLENEX.GalveVo.Service.Common;


namespace TALLENEX.GalveVo.Service.Import.ImportHelpers
{       
    /// <summary>
    /// Helper that holds database connection details, and can parse the raw hex encrypted connection
    /// </summary>
    [Serializable]
    public class ImportDatabaseConnection
    {
        #region constants

        /// <summary>
        /// Describes a key=value token where the key is letters only and the value is a run of word
        /// characters and the listed punctuation. Nothing in this class reads it; parsing uses the
        /// two separators below.
        /// </summary>
        public const string RawStringPattern = @"(([a-zA-Z]+)=([\w\.\!\;\,\@\#\+\=\-_\[\]\{\}\'\(\)\*\&\^\$\£\~\%\\/"":]+))";
        /// <summary>
        /// Separates the key=value pairs inside the decrypted connection text. A value that itself
        /// contains this character is split into two items, so both halves are lost.
        /// </summary>
        public const string PairSeparator = "|";
        /// <summary>
        /// Separates a key from its value. Only the first occurrence is used, so a value may
        /// itself contain this character.
        /// </summary>
        public const string ValueSeparator = "=";
        #endregion

        #region private members

        private DatabaseTypeEnum _serverType;
        private string _serverName;
        private string _databaseName;
        private string _tableName;
        private string _userName;
        private string _password;
        /// <summary>
        /// Written and read as an integer under the "append" key. This class gives its values no
        /// meaning.
        /// </summary>
        private int _appendMode;
        private bool _integratedSecurity;

        #endregion

        #region public members

        /// <summary>
        /// Gets or sets the name of the database server.
        /// </summary>
        /// <value>The name of the server.</value>
        public string ServerName
        {
            get { return _serverName; }
            set { _serverName = value; }
        }
        /// <summary>
        /// Gets or sets the name of the database.
        /// </summary>
        /// <value>The name of the database.</value>
        public string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value; }
        }
        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        /// <value>The name of the table.</value>
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }
		

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        
        /// <summary>
        /// Gets or sets the type of the server.
        /// </summary>
        /// <value>The type of the server.</value>
        public DatabaseTypeEnum ServerType
        {
            get { return _serverType; }
            set { _serverType = value; }
        }

        /// <summary>
        /// Gets or sets the append mode.
        /// </summary>
        /// <value>The append mode.</value>
        public int AppendMode
        {
            get { return _appendMode; }
            set { _appendMode = value; }
        }

        /// <summary>
        /// Gets or sets if Integrated Security is enabled (no username/pass required)
        /// </summary>
        /// <value><c>true</c> if integrated security is used; otherwise, <c>false</c>.</value>
        public bool IntegratedSecurity
        {
            get { return _integratedSecurity; }
            set { _integratedSecurity = value; }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportDatabaseConnection"/> class.
        /// </summary>
        public ImportDatabaseConnection()
        { }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportDatabaseConnection"/> class.
        /// </summary>
        /// <param name="rawConnection">The raw connection </param>
        public ImportDatabaseConnection(string rawConnection)
        {
            ExtractConnectionDetails(rawConnection);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Extracts the connection details.
        /// </summary>
        /// <param name="rawConnection">The raw connection.</param>
        public void ExtractConnectionDetails(string rawConnection)
        {
            // A null or empty input leaves every field at its default rather than throwing.
            if (string.IsNullOrEmpty(rawConnection)) return;

            // The input is decrypted before splitting. A decryption failure is not caught here, so
            // it reaches the caller.
            string[] items = Encryption.DecryptText(rawConnection).Split(new string[] { PairSeparator }, StringSplitOptions.RemoveEmptyEntries);
            // An input that decrypts to nothing but separators leaves the object unchanged.
            if (!(items.Length > 0)) return;

            // All is used only to visit each item. The lambda always returns true, so every pair
            // is processed and the result is discarded.
            items.All(a =>
            {
                string[] kvp = a.Split(new string[] { ValueSeparator }, 2, StringSplitOptions.RemoveEmptyEntries);
                // A pair with an empty value (e.g. "password=") gives one part and is skipped, so
                // the field keeps its previous value. Any further "=" stays inside the value.
                if (kvp.Length == 2)
                {
                    // Keys match exactly and are case sensitive, and unknown keys are ignored. A
                    // repeated key overwrites, so the last one wins.
                    switch (kvp[0])
                    {
                        // Accepts either a member name or its number. CreateRawConnection writes
                        // the number, e.g. Oracle as "2". An unknown value throws
                        // ArgumentException.
                        case "servertype": _serverType = (DatabaseTypeEnum)Enum.Parse(typeof(DatabaseTypeEnum), kvp[1].Trim());
                            break;
                        case "servername": _serverName = kvp[1].Trim();
                            break;
                        case "databasename": _databaseName = kvp[1].Trim();
                            break;
                        case "tablename": _tableName = kvp[1].Trim();
                            break;
                        case "user": _userName = kvp[1].Trim();
                            break;
                        case "password": _password = kvp[1].Trim();
                            break;
                        // A non-numeric value throws FormatException, and the fields parsed before
                        // this one stay set.
                        case "append": _appendMode = Convert.ToInt32(kvp[1].Trim());
                            break;
                        // Expects "True" or "False" in any case, which is what bool formatting
                        // writes in CreateRawConnection.
                        case "integratedsecurity": _integratedSecurity = Convert.ToBoolean(kvp[1].Trim());
                            break;
                    }
                }

                return true;
            }
);
        }

        /// <summary>
        /// Creates the raw connection.
        /// </summary>
        /// <param name="connectionDetails">The connection details.</param>
        /// <returns></returns>
        public static string CreateRawConnection(ImportDatabaseConnection connectionDetails)
        {
            // Returns null instead of throwing when a required field is missing. Username and
            // password are required only when integrated security is off.
            if (connectionDetails == null
                || string.IsNullOrEmpty(connectionDetails._serverName)
                || string.IsNullOrEmpty(connectionDetails._databaseName)
                || string.IsNullOrEmpty(connectionDetails._tableName)
                || (!connectionDetails.IntegratedSecurity && string.IsNullOrEmpty(connectionDetails._userName))
                || (!connectionDetails.IntegratedSecurity && string.IsNullOrEmpty(connectionDetails._password))
                ) return null;

            // The key names and separators must match the cases in ExtractConnectionDetails, or a
            // round trip silently drops values. The server type is written as its number, so
            // reordering DatabaseTypeEnum changes what stored strings mean.
            return Encryption.EncryptText(new StringBuilder().AppendFormat("servertype={0}|servername={1}|databasename={2}|tablename={3}|user={4}|password={5}|append={6}|integratedsecurity={7}",
                                              (int)connectionDetails._serverType,
                                              connectionDetails._serverName,
                                              connectionDetails._databaseName,
                                              connectionDetails._tableName,
                                              connectionDetails._userName,
                                              connectionDetails._password,
                                              connectionDetails._appendMode,
                                              connectionDetails._integratedSecurity).ToString());
        }

        /// <summary>
        /// Creates the OLE DB connection string.
        /// </summary>
        /// <param name="connectionDetails">The connection details.</param>
        /// <returns></returns>
        public static string CreateOleDbConnectionString(ImportDatabaseConnection connectionDetails)
        {
            // The same checks as CreateRawConnection, so any object that can be stored can also
            // produce a connection string. TableName is required even though it never appears in
            // the result.
            if (connectionDetails == null
                || string.IsNullOrEmpty(connectionDetails._serverName)
                || string.IsNullOrEmpty(connectionDetails._databaseName)
                || string.IsNullOrEmpty(connectionDetails._tableName)
                || (!connectionDetails.IntegratedSecurity && string.IsNullOrEmpty(connectionDetails._userName))
                || (!connectionDetails.IntegratedSecurity && string.IsNullOrEmpty(connectionDetails._password))
                ) return null;

            // Stays null for a server type not listed in the switch.
            string connection = null;
            switch (connectionDetails._serverType)
            {

                case DatabaseTypeEnum.SqlServer2005:
                    // "Connect timeout=0" is passed straight through to the provider in both SQL
                    // Server branches.
                    if(connectionDetails.IntegratedSecurity)
                        connection = new StringBuilder().AppendFormat("Provider=SQLOLEDB;Server={0};Initial Catalog={1};Integrated Security=SSPI;Connect timeout=0;",
                                     connectionDetails._serverName, connectionDetails._databaseName).ToString();
                    else
                        connection = new StringBuilder().AppendFormat("Provider=SQLOLEDB;Server={0};Database={1};Uid={2}; Pwd={3};Connect timeout=0;",
                                     connectionDetails._serverName, connectionDetails._databaseName, connectionDetails._userName, connectionDetails._password).ToString();
                    break;
                // Builds exactly the same strings as the SqlServer2005 case.
                case DatabaseTypeEnum.SqlServer2008:
                    if (connectionDetails.IntegratedSecurity)
                        connection = new StringBuilder().AppendFormat("Provider=SQLOLEDB;Server={0};Initial Catalog={1};Integrated Security=SSPI;Connect timeout=0;",
                                     connectionDetails._serverName, connectionDetails._databaseName).ToString();
                                else
                        connection = new StringBuilder().AppendFormat("Provider=SQLOLEDB;Server={0};Database={1};Uid={2}; Pwd={3};Connect timeout=0;",
                                     connectionDetails._serverName, connectionDetails._databaseName, connectionDetails._userName, connectionDetails._password).ToString();
                    break;
                case DatabaseTypeEnum.Oracle:
                    // Oracle uses the server name as the Data Source. The database name is passed
                    // as an extra format argument but has no placeholder, so it is not used.
                    if (connectionDetails.IntegratedSecurity)
                        connection = new StringBuilder().AppendFormat("Provider=OraOLEDB.Oracle;Data Source={0};OLEDB.NET=True;Integrated Security=SSPI;", connectionDetails._serverName, connectionDetails._databaseName).ToString();
                    else
                        connection = new StringBuilder().AppendFormat("Provider=OraOLEDB.Oracle;Data Source={0};User Id={1};Password={2};OLEDB.NET=True;", connectionDetails._serverName, connectionDetails._userName, connectionDetails._password).ToString();
                    break;
            }
            return connection;
        }

        #endregion


        #region types

        /// <summary>
        /// The numeric values are persisted by CreateRawConnection, so new members must be added at
        /// the end.
        /// </summary>
        public enum DatabaseTypeEnum
        {
            SqlServer2005,
            SqlServer2008,
            Oracle
        }
        #endregion
    }
}
