/*
 * Holds one file distribution definition as a serializable record whose properties are mapped to
 * columns through DataField attributes, so the generic data-access helper can fill it from stored
 * procedures and pass it back to them. Most properties simply wrap a field. The exception part
 * differs: a numeric id and a lazily loaded ExceptionDistributionDefinition are kept in step.
 * Setting the object rewrites the id, and reading the object may fetch it by that id.
 * DistributionFileDefinitionHelper reads and changes both before saving.
 */
using System;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Service.Common;



namespace TALLENEX.GalveVo.Distribution.Helpers
{
    [Serializable]
    public class DistributionFileDefinition
    {
        private long file_distribution_id;
        private long composition_id;
        private string file_distribution_name;
        private long file_format_id;
        private long? file_location_id;
        private string short_description;
        private long? ftp_location_id;
        private long? post_processing_rule_id;
        private long? scope_rule_id;
        private long? definition_tag_id;
        private long? subscription_id;
        private long? tag_type_id;
        /// <summary>
        /// Starts at 0 rather than null, so a newly built definition reports an id of 0 until a row
        /// or the ExceptionDistribution setter replaces it.
        /// </summary>
        private long? exception_distribution_id = 0;
        /// <summary>
        /// Cache for the ExceptionDistribution getter; null means nothing has been built or loaded
        /// yet, or the setter cleared it.
        /// </summary>
        private ExceptionDistributionDefinition exception_distribution = null;
        private string _databaseConnection;
        private string file_location_name;
        private string ftp_location_name;
        #region Properties

        [DataField("tag_type_id", true)]
        public long? TagTypeId
        {
            get { return tag_type_id; }
            set { tag_type_id = value; }
        }

        [DataField("file_distribution_id", true)]
        public long FileDistributionId
        {
            get { return file_distribution_id; }
            set { file_distribution_id = value; }
        }

        [DataField("composition_id", true)]
        public long CompositionId
        {
            get { return composition_id; }
            set { composition_id = value; }
        }

        [DataField("file_distribution_name", true)]
        public string FileDistributionName
        {
            get { return file_distribution_name; }
            set { file_distribution_name = value; }
        }

        [DataField("file_format_id", true)]
        public long FileFormatId
        {
            get { return file_format_id; }
            set { file_format_id = value; }
        }

        [DataField("short_description", true)]
        public string ShortDescription
        {
            get { return short_description; }
            set { short_description = value; }
        }
        
        [DataField("file_location_id", true)]
        public long? FileLocationId
        {
            get { return file_location_id; }
            set { file_location_id = value; }
        }

        [DataField("ftp_location_id", true)]
        public long? FtpLocationId
        {
            get { return ftp_location_id; }
            set { ftp_location_id = value; }
        }

        [DataField("post_processing_rule_id", true)]
        public long? PostProcessingRuleId
        {
            get { return post_processing_rule_id; }
            set { post_processing_rule_id = value; }
        }

        [DataField("scope_rule_id", true)]
        public long? ScopeRuleId
        {
            get { return scope_rule_id; }
            set { scope_rule_id = value; }
        }
        
        [DataField("definition_tag_id", true)]
        public long? DefinitionTagId
        {
            get { return definition_tag_id; }
            set { definition_tag_id = value; }
        }

        [DataField("subscription_id", true)]
        public long? SubscriptionId
        {
            get { return subscription_id; }
            set { subscription_id = value; }
        }

        [DataField("exception_distribution_id", true)]
        public long? ExceptionDistributionId
        {
            get { return exception_distribution_id; }
            set { exception_distribution_id = value; }
        }

        [DataField("database_connection", true)]
        public string DatabaseConnection
        {
            get { return _databaseConnection; }
            set { _databaseConnection = value; }
        }

        /// <summary>
        /// Not tagged with DataField, so it is not read or written as a column; only its id
        /// travels, through ExceptionDistributionId.
        /// </summary>
        public ExceptionDistributionDefinition ExceptionDistribution
        {
            get
            {
                // Once a value is cached, later reads return that same object until the setter
                // replaces it.
                if (exception_distribution == null)
                {
                    // When the id is null or 0, the getter caches and returns this empty
                    // definition, whose ExceptionSeverities list is null and whose Delete flag is
                    // false.
                    exception_distribution = new ExceptionDistributionDefinition();

                    // A lifted comparison with null is false, so a null id skips the load just as
                    // 0 does. For an id of 5, the definition is fetched by id 5 through a helper
                    // built with its default constructor, and it replaces the empty object.
                    if(exception_distribution_id > 0 && exception_distribution_id.HasValue)
                        exception_distribution = new ExceptionDistributionDefinitionHelper().GetExceptionDistributionDefinitionById(Int64.Parse(exception_distribution_id.ToString()));

                    return exception_distribution;
                }
                else
                {
                    return exception_distribution;
                }
            }
            set
            {
                // Setting null clears both the cache and the id, so the next get builds a fresh
                // empty object without a lookup. Setting an object copies its
                // ExceptionDistributionId, e.g. 12, into the id.
                exception_distribution = value;

                if (exception_distribution == null)
                    exception_distribution_id = null;
                else
                    exception_distribution_id = exception_distribution.ExceptionDistributionId;
            }
        }
         
        [DataField("file_location_name", false)]
        public string FileLocationName
        {
            get { return file_location_name; }
            set { file_location_name = value;}
        }

        [DataField("ftp_location_name", false)]
        public string FtpLocationName
        {
            get { return ftp_location_name; }
            set { ftp_location_name = value; }
        }

        #endregion

    }
}
