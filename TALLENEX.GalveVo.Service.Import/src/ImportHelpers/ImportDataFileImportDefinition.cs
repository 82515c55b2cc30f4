using System;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.Import;
using System.Data.SqlClient;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Common;

namespace TALLENEX.GalveVo.Service.Import.ImportHelpers
{    
    #region ImportDataFileImportDefinition class
    /// <summary>
    /// Helper that holds the file import definition
    /// </summary>
    [Serializable]
    public class ImportDataFileImportDefinition
    {
        #region member variables

        long _fileImportDefinitionId;
        long _schemaId;
        string _fileImportDefinition;
        string _fileNameFilter;
        string _fileExclusionFilter;
        /// <summary>
        /// Nullable, so a definition can be saved without a format or a location. The other ids are
        /// plain longs and default to 0.
        /// </summary>
        long? _fileFormatId;
        long? _fileLocationId;
        /// <summary>
        /// The file location and FTP location are held separately, so a definition may have
        /// neither, one, or both set.
        /// </summary>
        long? _ftpLocationId;
        string _importType;
        string _stagingTableName;
        string _sourceTableName;
        long _matchRuleId;
        long _postProcessingRuleId;
        long _scopeRuleId;
        bool _enabled;
        string _postProcessingRule;
        string _scopeRule;
        string _locationName;
        string _ftpLocationName;
        string _schemaName;
        string _fileFormatDescription;
        string _fileFormatTypeName;
        string _externalReference;
        bool _ignoreHistory;
        bool _importFileOverwrite;
        /// <summary>
        /// Holds the encrypted text that ImportDatabaseConnection.CreateRawConnection produces and
        /// its constructor decrypts.
        /// </summary>
        string _databaseConnection;
        #endregion

        #region public members

        /// <summary>
        /// Gets or sets the file import definition id.
        /// </summary>
        /// <value>The file import definition id.</value>
        [DataField("file_import_definition_id", true)]
        public long FileImportDefinitionId
        {
            get { return _fileImportDefinitionId; }
            set { _fileImportDefinitionId = value; }
        }

        /// <summary>
        /// Gets or sets the schema id.
        /// </summary>
        /// <value>The schema id.</value>
        [DataField("schema_id", true)]
        public long SchemaId
        {
            get { return _schemaId; }
            set { _schemaId = value; }
        }

        /// <summary>
        /// Gets or sets the file import definition.
        /// </summary>
        /// <value>The file import definition.</value>
        [DataField("file_import_definition", true)]
        public string FileImportDefinition
        {
            get { return _fileImportDefinition; }
            set { _fileImportDefinition = value; }
        }   

        /// <summary>
        /// Gets or sets the file name filter.
        /// </summary>
        /// <value>The file name filter.</value>
        [DataField("file_name_filter", true)]
        public string FileNameFilter
        {
            get { return _fileNameFilter; }
            set { _fileNameFilter = value; }
        }  

        /// <summary>
        /// Gets or sets the file name exclusion filter.
        /// </summary>
        /// <value>The file name exclusion filter.</value>
        [DataField("file_exclusion_filter", true)]
        public string FileExclusionFilter
        {
            get { return _fileExclusionFilter; }
            set { _fileExclusionFilter = value; }
        }  
        
        /// <summary>
        /// Gets or sets the file format id.
        /// </summary>
        /// <value>The file format id.</value>
        [DataField("file_format_id", true)]
        public long? FileFormatId
        {
            get { return _fileFormatId; }
            set { _fileFormatId = value; }
        }

        /// <summary>
        /// Gets or sets the file location id. which gets used in the file system sinc the ftp location also passes through here
        /// </summary>
        /// <value>The file location id.</value>
        [DataField("file_location_id", true)]
        public long? FileLocationId
        {
            get { return _fileLocationId; }
            set { _fileLocationId = value; }
        }

        /// <summary>
        /// Gets or sets the ftp location id. which gets updated in the ui if 'ftp' is chosen as an option so as not to break file system
        /// </summary>
        /// <value>The ftp location id.</value>
        [DataField("ftp_location_id", true)]
        public long? FtpLocationId
        {
            get { return _ftpLocationId; }
            set { _ftpLocationId = value; }
        }

        /// <summary>
        /// Gets or sets the type of the import.
        /// </summary>
        /// <value>The type of the import.</value>
        [DataField("import_type", true)]
        public string ImportType
        {
            get { return _importType; }
            set { _importType = value; }
        }

        /// <summary>
        /// Gets or sets the name of the staging table.
        /// </summary>
        /// <value>The name of the staging table.</value>
        [DataField("staging_table_name", true)]
        public string StagingTableName
        {
            get { return _stagingTableName; }
            set { _stagingTableName = value; }
        }
        
        /// <summary>
        /// Gets or sets the name of the source table.
        /// </summary>
        /// <value>The name of the source table.</value>
        [DataField("source_table_name", true)]
        public string SourceTableName
        {
            get { return _sourceTableName; }
            set { _sourceTableName = value; }
        }
        
        /// <summary>
        /// Gets or sets the match rule id.
        /// </summary>
        /// <value>The match rule id.</value>
        [DataField("match_rule_id", true)]
        public long MatchRuleId
        {
            get { return _matchRuleId; }
            set { _matchRuleId = value; }
        }

        /// <summary>
        /// Gets or sets the post processing rule id.
        /// </summary>
        /// <value>The post processing rule id.</value>
        [DataField("post_processing_rule_id", true)]
        public long PostProcessingRuleId
        {
            get { return _postProcessingRuleId; }
            set { _postProcessingRuleId = value; }
        }

        /// <summary>
        /// Gets or sets the scope rule id.
        /// </summary>
        /// <value>The scope rule id.</value>
        [DataField("scope_rule_id", true)]
        public long ScopeRuleId
        {
            get { return _scopeRuleId; }
            set { _scopeRuleId = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ImportDataFileImportDefinition"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        [DataField("enabled", true)]
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// Gets or sets the post processing rule.
        /// </summary>
        /// <value>The post processing rule.</value>
        [DataField("post_processing_rule", true)]
        public string PostProcessingRule
        {
            get { return _postProcessingRule; }
            set { _postProcessingRule = value; }
        }

        /// <summary>
        /// Gets or sets the scope rule.
        /// </summary>
        /// <value>The scope rule.</value>
        [DataField("scope_rule", true)]
        public string ScopeRule
        {
            get { return _scopeRule; }
            set { _scopeRule = value; }
        }

        /// <summary>
        /// Gets or sets the external reference.
        /// </summary>
        /// <value>The external reference.</value>
        [DataField("external_reference", true)]
        public string ExternalReference
        {
            get { return _externalReference; }
            set { _externalReference = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [ignore history].
        /// </summary>
        /// <value><c>true</c> if [ignore history]; otherwise, <c>false</c>.</value>
        [DataField("ignore_history", true)]
        public bool IgnoreHistory
        {
            get { return _ignoreHistory; }
            set { _ignoreHistory = value; }
        }

        #endregion

        #region expanded names
        /// <summary>
        /// Gets or sets the name of the location.
        /// </summary>
        /// <value>The name of the location.</value>
        [DataField("location_name", false)]
        public string LocationName
        {
            get { return _locationName; }
            set { _locationName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the ftp location.
        /// </summary>
        /// <value>The name of the ftp location.</value>
        [DataField("ftp_location_name", false)]
        public string FtpLocationName
        {
            get { return _ftpLocationName; }
            set { _ftpLocationName = value; }
        }
        
        /// <summary>
        /// Gets or sets the name of the schema.
        /// </summary>
        /// <value>The name of the schema.</value>
        [DataField("schema_name", false)]
        public string SchemaName
        {
            get { return _schemaName; }
            set { _schemaName = value; }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [DataField("file_format_description", false)]
        public string FileFormatDescription
        {
            get { return _fileFormatDescription; }
            set { _fileFormatDescription = value; }
        }

        /// <summary>
        /// Gets or sets the file format type name.
        /// </summary>
        /// <value>The file format type name.</value>
        [DataField("file_format_type_name", false)]
        public string FileFormatTypeName
        {
            get { return _fileFormatTypeName; }
            set { _fileFormatTypeName = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether overwrite existing import files.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        [DataField("import_file_overwrite", true)]
        public bool ImportFileOverwrite
        {
            get { return _importFileOverwrite; }
            set { _importFileOverwrite = value; }
        }

        /// <summary>
        /// Gets or sets the database connection details.
        /// </summary>
        /// <value><c>database_connection</c>.</value>
        [DataField("database_connection", true)]
        public string DatabaseConnection
        {
            get { return _databaseConnection; }
            set { _databaseConnection = value; }
        }
        #endregion

    }
    #endregion
}
