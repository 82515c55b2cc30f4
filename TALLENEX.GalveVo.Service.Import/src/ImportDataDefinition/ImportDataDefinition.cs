/*
 * Loads one file import definition by id and exposes its settings for an import run. The
 * constructor calls Load, which queries the definition row joined to its location and schema.
 * GenericRetrieve then fills the fields through the DataField-tagged properties, public and
 * private. Load next resolves the source schema from the DDL service's Schemas. When a match rule
 * id is set, it builds MatchRuleSql and MatchingKeys from the logic engine rule. It then loads the
 * file format and, if an FTP location id is set, the FTP details. Name and Location are copied
 * from loaded fields only after Load returns.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Import.LogicRules;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Repository;
using System.Collections;
using TALLENEX.TM.Framework.Metadata.Manager;
using System.Data.OleDb;
using TALLENEX.TM.Utilities;

namespace TALLENEX.GalveVo.Service.Import.ImportDataDefinition
{
    /// <summary>
    /// Import definition read from adm.File_Import_Definition, with its file format, optional FTP
    /// source and matching rule.
    /// </summary>
    public class ImportDataDefinition : DataDefinition, IDataDirectorDefinition
    {
        #region private variables
        /// <summary>
        /// Supplies the Schemas collection that Load indexes by _schemaName to build SourceSchema.
        /// </summary>
        DDLService _ddlService;
        private Schema _schema;
        /// <summary>
        /// Join-condition text comparing st and sr columns; it stays empty unless Load finds a
        /// match rule id above zero.
        /// </summary>
        string _matchRuleSql = string.Empty;
        /// <summary>
        /// Filled by Load in rule order, one entry per attribute clause. An attribute named in two
        /// rules is added twice, since nothing removes duplicates.
        /// </summary>
        private List<string> _matching_keys = new List<string>();
        /// <summary>
        /// Stays zero after Load when no enabled row matches, which is what Load tests to return
        /// false.
        /// </summary>
        long _fileImportDefinitionId;
        long _schemaId;
        string _schemaName;
        string _fileImportDefinition;
        string _fileNameFilter;
        string _fileExclusionFilter;
        string _importType;
        string _stagingTableName;
        string _sourceTableName;
        /// <summary>
        /// Null or any value of zero or below means no matching rule is applied.
        /// </summary>
        long? _matchRuleId;
        long? _postProcessingRuleId;
        long? _scopeRuleId;
        string _postProcessingRule;
        string _scopeRule;
        /// <summary>
        /// True only after Load runs its FTP branch; FtpInfo is set in the same step.
        /// </summary>
        bool _isFtp = false;
        long _fileFormatId;
        FileFormat _fileFormat;
        long? _ftpLocationId;
        FtpLocation _ftpLocation;
        string _locationName;
        string _externalReference;
        string _scopeRuleSql;
        bool _importFileOverwrite;
        string _databaseConnection;
        #endregion

        #region constructors
        /// <summary>
        /// Load runs before Name and Location are set, because they copy fields that Load fills.
        /// </summary>
        public ImportDataDefinition(long id, DDLService ddlService)
        {
            // Set before Load so that only Load's FTP branch can turn it on.
            _isFtp = false;
            _ddlService = ddlService;
            // The bool from Load is not checked here. For a missing definition,
            // FileImportDefinitionId stays zero and Name and Location are copied as null.
            Load(id);
            this.Name = _fileImportDefinition;
            this.Location = _locationName;

        }
        #endregion

        #region properties
        /// <summary>
        /// Holds the file_import_definition column value, copied in the constructor.
        /// </summary>
        public override string Name { get; set; }
        public override string Location { get; set; }

        /// <summary>
        /// Built by Load from the matching rule, e.g. "st.[A] &lt;collation&gt;= sr.[A]". The
        /// setter lets callers replace it after loading.
        /// </summary>
        public string MatchRuleSql
        {
            get { return _matchRuleSql; }
            set { _matchRuleSql = value; }
        }

        /// <summary>
        /// The source schema of the definition.
        /// </summary>
        public Schema SourceSchema
        {
            get { return _schema; }
            set { _schema = value; }
        }
        #endregion

        #region rule settings
        #region Matching Rule

        [DataField("file_import_definition_id", true)]
        public long FileImportDefinitionId
        {
            get
            {
                return _fileImportDefinitionId;
            }
            set
            {
                _fileImportDefinitionId = value;
            }
        }

        [DataField("file_name_filter", true)]
        public string FileNameFilter
        {
            get
            {
                return _fileNameFilter;
            }
            set
            {
                _fileNameFilter = value;
            }
        }

        [DataField("file_exclusion_filter", true)]
        public string FileExclusionFilter
        {
            get
            {
                return _fileExclusionFilter;
            }
            set
            {
                _fileExclusionFilter = value;
            }
        }

        /// <summary>
        /// The setter trims the value, so a null import_type makes it throw.
        /// </summary>
        [DataField("import_type", true)]
        public string ImportMode
        {
            get
            {
                return _importType;
            }
            set
            {
                _importType = value.Trim();
            }
        }

        [DataField("post_processing_rule", true)]
        public string PostProcessingRule
        {
            get
            {
                return _postProcessingRule;
            }
            set
            {
                _postProcessingRule = value;
            }
        }

        [DataField("scope_rule", true)]
        public string ScopeRule
        {
            get
            {
                return _scopeRule;
            }
            set
            {
                _scopeRule = value;
            }
        }

        [DataField("staging_table_name", true)]
        public string StagingTableName
        {
            get
            {
                return _stagingTableName;
            }
            set
            {
                _stagingTableName = value;
            }
        }

        [DataField("source_table_name", true)]
        public string SourceTableName
        {
            get
            {
                return _sourceTableName;
            }
            set
            {
                _sourceTableName = value;
            }
        }

        [DataField("schema_name", true)]
        public string SchemaName
        {
            get
            {
                return _schemaName;
            }
            set
            {
                _schemaName = value;
            }
        }

        [DataField("external_reference", true)]
        public string ExternalReference
        {
            get
            {
                return _externalReference;
            }
            set
            {
                _externalReference = value;
            }
        }

        [DataField("import_file_overwrite", true)]
        public bool ImportFileOverwrite
        {
            get
            {
                return _importFileOverwrite;
            }
            set
            {
                _importFileOverwrite = value;
            }
        }

        [DataField("database_connection", true)]
        public string DatabaseConnection
        {
            get
            {
                return _databaseConnection;
            }
            set
            {
                _databaseConnection = value;
            }
        }
        #endregion
        #endregion

        #region private properties
        /// <summary>
        /// Private and reached only through its DataField binding; the constructor copies it into
        /// Location.
        /// </summary>
        [DataField("location_name", true)]
        string location_name { get { return _locationName; } set { _locationName = value; } }
        
        /// <summary>
        /// Private binding target whose value the constructor copies into Name.
        /// </summary>
        [DataField("file_import_definition", true)]
        string file_import_definition { get { return _fileImportDefinition; } set { _fileImportDefinition = value; } }

        /// <summary>
        /// Loaded but not used by Load, which finds the schema by _schemaName instead.
        /// </summary>
        [DataField("schema_id", true)]
        long schema_id { get { return _schemaId; } set { _schemaId = value; } }

        [DataField("match_rule_id", true)]
        long? match_rule_id { get { return _matchRuleId; } set { _matchRuleId = value; } }

        [DataField("post_processing_rule_id", true)]
        long? post_processing_rule_id { get { return _postProcessingRuleId; } set { _postProcessingRuleId = value; } }

        /// <summary>
        /// Bound to the scope_rule_id column; the camel-case property name does not affect binding.
        /// </summary>
        [DataField("scope_rule_id", true)]
        long? ScopeRuleId { get { return _scopeRuleId; } set { _scopeRuleId = value; } }

        /// <summary>
        /// Used by Load as the key of the adm.File_format query.
        /// </summary>
        [DataField("file_format_id", true)]
        long file_format_id { get { return _fileFormatId; } set { _fileFormatId = value; } }

        /// <summary>
        /// A value above zero makes Load fetch the FTP row and set IsFtp.
        /// </summary>
        [DataField("ftp_location_id", true)]
        long? ftp_location_id { get { return _ftpLocationId; } set { _ftpLocationId = value; } }

        #endregion

        #region public properties
        public FileFormat FileFormatInfo
        {
            get { return _fileFormat; }
            set { _fileFormat = value; }
        }

        public FtpLocation FtpInfo
        {
            get { return _ftpLocation; }
            set { _ftpLocation = value; }
        }

        public bool IsFtp
        {
            get { return _isFtp; }
            set { _isFtp = value; }
        }

        /// <summary>
        /// Returns the live list, so changes made by callers affect this definition.
        /// </summary>
        public List<string> MatchingKeys
        {
            get
            {
                return _matching_keys;
            }
        }

        /// <summary>
        /// Load never assigns this, so it keeps whatever a caller sets and is null until then.
        /// </summary>
        public string ScopeRuleSQL
        {
            get
            {
                return _scopeRuleSql;
            }
            set
            {
                _scopeRuleSql = value;
            }
        }
        #endregion

        #region overrides
        /// <summary>
        /// Returns false when no enabled row matches the id; then the file format, FTP and schema
        /// stay unset.
        /// </summary>
        protected override bool Load(long id)
        {
            // One connection serves the definition, file format and FTP queries, and it is
            // disposed when Load returns.
            using (SimpleDataAccess dataAccess = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            {
                ArrayList attributesList = new ArrayList();
                // Collects the clauses locally and is copied to _matchRuleSql only inside the
                // match rule branch.
                string _matchingRuleSql = string.Empty;
                // Starts empty so the first clause has no joining word in front of it.
                string delimeter = string.Empty;
                

                #region ImportDataDefinition SQL
                // fd.* and fl.* both come back in one row, and the LEFT JOINs keep the definition
                // even when no location or schema row exists. s.schema_name fills SchemaName for
                // the schema lookup below.
                string hardCodeSql = "SELECT fd.*, fl.*, s.schema_name ";
                hardCodeSql += "FROM adm.File_Import_Definition fd ";
                hardCodeSql += "LEFT JOIN adm.File_location fl ON fl.location_id = fd.file_location_id ";
	            hardCodeSql += "LEFT JOIN mdm._schema s ON s.[schema_id] = fd.[schema_id] ";
                // The id is a long, so formatting it into the SQL gives only digits.
                hardCodeSql += string.Format("WHERE  fd.enabled = 1 AND fd.file_import_definition_id = {0}", id);

                #endregion

                //Populates the required variables
                DataAccessGenericHelper.GenericRetrieve(this, typeof(ImportDataDefinition), hardCodeSql, dataAccess.Connection);

                #region LogicEngine implementation

                // Created before the id check but used only in the matching rule branch.
                LogicEngineAdmin logicEngineAdmin = new  LogicEngineAdmin( DDLService.GetDefaultConnectionString());

                // Checked after GenericRetrieve, since a missing or disabled definition leaves the
                // id at zero.
                if (_fileImportDefinitionId == 0)
                    return false;
                // Throws if _schemaName is null or not in _ddlService.Schemas.
                SourceDataModelManager _source = new SourceDataModelManager(_ddlService.Schemas[_schemaName]);
                // The schema reference comes from the manager built on the looked-up DDL schema.
                this.SourceSchema = _source.Schema;

                #region Logic Engine: Matching Rule Implementation

                /*
                 * Logic Engine is accessed only when a matching rule id is set in the file definition.
                 * */
                if (_matchRuleId != null && _matchRuleId > 0)
                {
                    // The rule id is cast to int, so values above int.MaxValue overflow.
                    LogicRule matchingRule = logicEngineAdmin.GetRuleByAlternateId((int)_matchRuleId.Value);

                    // With no rule found, no clauses are added and MatchingKeys stays empty.
                    if (matchingRule != null)
                    {
                        // Wraps the logic rule so its ImportMatchRules can be walked one by one.
                        ImportMatchingRule _import_match_rule = new ImportMatchingRule(matchingRule);

                        // With an empty rule list, the copy below still leaves MatchRuleSql empty.
                        if (_import_match_rule.ImportMatchRules.Count > 0)
                        {
                            foreach (ImportMatchRule matchRule in _import_match_rule.ImportMatchRules)
                            {
                                // The delimiter is not reset per rule, so clauses from different
                                // rules are joined by " and " too.
                                attributesList.Clear();
                                // Attributes are semicolon-separated. For "A;B" it builds "st.[A]
                                // <collation>= sr.[B]"-style clauses joined by " and ".
                                if (matchRule.AttributesAsText.Contains(";"))
                                    attributesList = new ArrayList(matchRule.AttributesAsText.Split(';'));
                                else
                                {
                                    // An attribute text without ';' becomes a one-item list, so a
                                    // single column still gets a clause.
                                    string[] temp = { matchRule.AttributesAsText };
                                    attributesList = new ArrayList(temp);
                                }


                                // Trace: rules "A" and "B" give "st.[A] C= sr.[A]" and then " and
                                // st.[B] C= sr.[B]", C being the collation. One rule with one
                                // attribute leaves the delimiter empty, since neither count is
                                // above 1.
                                foreach (string _att in attributesList)
                                {
                                    // Placeholder {3} is used twice, before '=' and at the end of
                                    // the line. Both st and sr columns get the case-sensitive
                                    // collation.
                                    _matchingRuleSql += string.Format("{0} st.[{1}] {3}= sr.[{1}] {2} {3}", delimeter, _att, Environment.NewLine, DBUtils.CaseSensitiveCollationName);
                                    
                                    // " and " is only set after the first clause, so no clause
                                    // starts with a leading separator.
                                    if (_import_match_rule.ImportMatchRules.Count > 1 || attributesList.Count > 1)
                                        delimeter = " and ";
                                    // Each clause column is recorded so callers get the key names
                                    // without parsing the SQL.
                                    _matching_keys.Add(_att);
                                }
                                
                            }
                        }
                    }

                    // Assigned even when no rule is found, which leaves MatchRuleSql empty.
                    _matchRuleSql = _matchingRuleSql;
                } 
                #endregion
                #endregion

                #region file Format
                // Runs for every definition that passed the id check. The file format id comes
                // from the file_format_id binding.
                string fileFormatSql = "SELECT * FROM adm.File_format ff ";
                fileFormatSql += " LEFT JOIN adm.File_Format_Type ft on ft.file_type_id = ff.file_type_id ";
	            fileFormatSql += string.Format("WHERE file_format_id = {0}", this._fileFormatId);

                // A new object is created before the query, so FileFormatInfo is not null after
                // Load returns true, even if no format row matches.
                _fileFormat = new FileFormat();
                //Populates the file format variables from query above
                DataAccessGenericHelper.GenericRetrieve(_fileFormat, typeof(FileFormat), fileFormatSql, dataAccess.Connection);
                #endregion

                #region ftp Location file
                // IsFtp is true only when this branch runs; otherwise FtpInfo stays null.
                if (_ftpLocationId != null && _ftpLocationId > 0)
                {
                    // The nullable id is formatted as digits, so the WHERE clause holds its
                    // numeric value.
                    string ftpLoactionSql = string.Format("SELECT * FROM adm.Ftp_location WHERE location_id = {0}", _ftpLocationId);

                    // Created only in this branch, so FtpInfo stays null for non-FTP definitions.
                    _ftpLocation = new FtpLocation();
                    //Populates the FTP variables from query above
                    DataAccessGenericHelper.GenericRetrieve(_ftpLocation, typeof(FtpLocation), ftpLoactionSql, dataAccess.Connection);

                    _isFtp = true;
                }
                #endregion


                // True means the definition row was found and the schema, format and optional FTP
                // steps all ran without throwing.
                return true;
            }
        }
        #endregion
    }
}
