/*
 * Holds a shared file-wait helper for import definitions and one concrete definition that loads a
 * file distribution from the adm tables. DistributionDataDefinition's constructor calls Load. Load
 * retrieves the definition row joined to its location name, then the file format named by the
 * retrieved file_format_id, then the FTP location when one is set, all on one connection. Only
 * after that are Name and Location copied from the loaded fields. WaitForFile polls a path until
 * it can be opened for reading or a configured number of seconds has passed.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Service.Import.ImportDataDefinition;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Utilities.Logging;


namespace TALLENEX.GalveVo.Service.Import
{
    public abstract class DataDefinition
    {
        public abstract string Name { get; set; }
        public abstract string Location { get; set; }

        abstract protected bool Load(long id);

        /// <summary>
        /// Tries to open the file for reading, returning true on the first success; otherwise it
        /// sleeps 500 ms between attempts until the configured wait has elapsed.
        /// </summary>
        public bool WaitForFile(string fileName)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();

            // The setting is in seconds, so 30 gives 30000 ms, roughly 60 attempts at 500 ms each.
            // A missing setting converts to 0, and because the loop is do-while the file is still
            // tried once; a non-numeric value throws here.
            int maxWait = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["ImportFileWaitTimeSeconds"]) * 1000;

            bool status = false;
            do
            {
                try
                {
                    // Requesting FileShare.ReadWrite means this open does not refuse to share with
                    // other readers or writers; a failed open surfaces as one of the exceptions
                    // caught below.
                    using (Stream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        if (stream != null)
                        {
                            LoggingManager.Debug(string.Format("Import file {0} ready.", fileName));
                            status = true;
                            break;
                        }
                    }
                }
                catch (FileNotFoundException)
                {
                    LoggingManager.Debug(string.Format("Import file {0} don't exists, waiting for file.", fileName));
                }
                catch (IOException)
                {
                    LoggingManager.Debug(string.Format("Import file {0} not yet ready.", fileName));
                }
                catch (UnauthorizedAccessException)
                {
                    LoggingManager.Debug(string.Format("Import file {0} not yet ready.", fileName));
                }
                // The sleep follows every failed attempt, while a successful attempt leaves via
                // break before reaching it.
                Thread.Sleep(500);

            } while (watch.ElapsedMilliseconds <= maxWait);

            // false means the file could not be opened within the wait.
            return status;
        }
        
    }

    namespace DistributionDataDefinition
    {
        /// <summary>
        /// Each DataField attribute names a column of the query results that Load retrieves. The
        /// private tagged properties hold ids used only inside Load.
        /// </summary>
        public class DistributionDataDefinition : DataDefinition, IDataDirectorDefinition
        {
            private long _file_distribution_id;
            private long _composition_id;
            private string _file_distribution_name;
            private long _file_format_id;
            private long _file_location_id;
            private string _short_description;
            private long _post_processing_rule_id;
            private long _scope_rule_id;
            private long _definition_tag_id;
            private long _subscription_id;
            private string _location_name;
            private bool _is_ftp;
            /// <summary>
            /// Nullable so that an absent FTP location can be told apart; Load fetches one only
            /// when this id is non-null and above 0.
            /// </summary>
            private long? _ftp_location_id;
            private FileFormat _file_format;
            private FtpLocation _ftp_location;
            private string _databaseConnection;

            public override string Name { get; set; }
            public override string Location { get; set; }

            [DataField("file_distribution_id", true)]
            public long FileDistributionId { get { return _file_distribution_id; } set { _file_distribution_id = value; } }

            [DataField("composition_id", true)]
            public long CompositionId { get { return _composition_id; } set { _composition_id = value; } }

            [DataField("file_distribution_name", true)]
            public string FileDistributionName { get { return _file_distribution_name; } set { _file_distribution_name = value; } }

            [DataField("short_description", true)]
            public string ShortDescription { get { return _short_description; } set { _short_description = value; } }

            [DataField("location_name", true)]
            private string location_name { get { return _location_name; } set { _location_name = value; } }

            public FileFormat FileFormatInfo { get { return _file_format; } set { _file_format = value; } }
            public FtpLocation FtpInfo { get { return _ftp_location; } set { _ftp_location = value; } }
            public bool IsFtp { get { return _is_ftp; } set { _is_ftp = value; } }

            [DataField("database_connection", true)]
            public string DatabaseConnection { get { return _databaseConnection; } set { _databaseConnection = value; } }
                    
            
            [DataField("post_processing_rule_id", true)]
            private long post_processing_rule_id { get { return _post_processing_rule_id; } set { _post_processing_rule_id = value; } }

            [DataField("file_format_id", true)]
            private long file_format_id { get { return _file_format_id; } set { _file_format_id = value; } }

            [DataField("definition_tag_id", true)]
            public long definition_tag_id { get { return _definition_tag_id; } set { _definition_tag_id = value; } }

            [DataField("subscription_id", true)]
            public long subscription_id { get { return _subscription_id; } set { _subscription_id = value; } }
            
            [DataField("file_location_id", true)]
            private long file_location_id { get { return _file_location_id; } set { _file_location_id = value; } }

            [DataField("ftp_location_id", true)]
            private long? ftp_location_id { get { return _ftp_location_id; } set { _ftp_location_id = value; } }

            [DataField("scope_rule_id", true)]
            private long scope_rule_id { get { return _scope_rule_id; } set { _scope_rule_id = value; } }


            /// <summary>
            /// Load must run first because Name and Location are copied from fields it fills, and
            /// any exception from Load leaves the constructor.
            /// </summary>
            public DistributionDataDefinition(long id)
            {
                Load(id);
                Name = _file_distribution_name;
                Location = _location_name;

            }

            /// <summary>
            /// Loads the definition, its file format and, if set, its ftp location.
            /// </summary>
            protected override bool Load(long id)
            {

                // Takes every definition column plus location_name through a left join, so a
                // definition without a matching location still returns a row, just without a
                // location_name value.
                string sql = "SELECT fd.*, fl.location_name ";
                sql += "FROM adm.File_distribution_definition fd ";
                sql += "LEFT JOIN adm.File_location fl ON fl.location_id = fd.file_location_id ";
                sql += string.Format(" WHERE fd.file_distribution_id = {0}", id);

                try
                {
                    using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
                    {
                        // This retrieve must come before the format query because it fills
                        // _file_format_id, which that query uses.
                        DataAccessGenericHelper.GenericRetrieve(this, typeof(DistributionDataDefinition), sql, conn);

                    // and the File Format

                    string fsql = "SELECT * FROM adm.File_format ff ";
                    fsql += " LEFT JOIN adm.File_Format_Type ft on ft.file_type_id = ff.file_type_id ";
                    fsql += string.Format("WHERE file_format_id = {0}", _file_format_id);

                    // A fresh FileFormat is filled by a second query on the same open connection.
                    _file_format = new FileFormat();
                    DataAccessGenericHelper.GenericRetrieve(_file_format, typeof(FileFormat), fsql, conn);

                    // With no FTP location id, _ftp_location stays null and _is_ftp keeps its
                    // default false.
                    if (_ftp_location_id != null && _ftp_location_id > 0)
                    {
                        string ftpLocationSql = string.Format("SELECT * FROM adm.Ftp_location WHERE location_id = {0}", _ftp_location_id);
                        _ftp_location = new FtpLocation();
                        DataAccessGenericHelper.GenericRetrieve(_ftp_location, typeof(FtpLocation), ftpLocationSql, conn);
                        _is_ftp = true;
                    }
                    }
                }
                catch (Exception exc)
                {
                    throw exc;
                }
                // true is returned whenever every query completed, because failures leave as
                // exceptions instead of a false result.
                return true;
            }
        }
    }
}
