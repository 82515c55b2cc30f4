/*
 * Describes how a file distribution treats exception records: whether records are held or
 * released, the release interval, the actioned status, and which severities apply. Every part
 * except the severity list and the Delete flag is mapped to a column by DataField.
 * DistributionFileDefinitionHelper reads Delete to decide whether to remove the linked row, and
 * reads the severity count to decide whether to save it.
 */
using System;
using System.Collections.Generic;

using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Distribution.Helpers
{
    [Serializable]
    public class ExceptionDistributionDefinition
    {
        private long exceptionDistributionId;
        private bool holdAllRecords;
        private long? exceptionActionedStatusId = null;
        private bool releaseAllValidRecords;
        private long? releaseInterval = null;
        private long? releaseIntervalPeriod = null;
        private List<ExceptionSeverityDefinition> exceptionSeverities;
        private bool delete = false;

        #region Properties
       
        [DataField("exception_distribution_id", true)]
        public long ExceptionDistributionId
        {
            get { return exceptionDistributionId; }
            set { exceptionDistributionId = value; }
        }

        [DataField("hold_all_records", true)]
        public bool HoldAllRecords
        {
            get { return holdAllRecords; }
            set { holdAllRecords = value; }
        }

        [DataField("exception_actioned_status_id", true)]
        public long? ExceptionActionedStatusId
        {
            get 
            {
                // A stored 0 reads back as null, meaning no status. ReleaseIntervalPeriod does the
                // same, while ReleaseInterval keeps 0.
                if (exceptionActionedStatusId == 0)
                    return null;
                return exceptionActionedStatusId; 
            }
            set { exceptionActionedStatusId = value; }
        }

        [DataField("release_all_valid_records", true)]
        public bool ReleaseAllValidRecords
        {
            get { return releaseAllValidRecords; }
            set { releaseAllValidRecords = value; }
        }

        [DataField("release_interval", true)]
        public long? ReleaseInterval
        {
            get { return releaseInterval; }
            set { releaseInterval = value; }
        }

        [DataField("release_interval_period", true)]
        public long? ReleaseIntervalPeriod
        {
            get 
            {
                if (releaseIntervalPeriod == 0)
                    return null;
                return releaseIntervalPeriod; 
            }
            set { releaseIntervalPeriod = value; }
        }

        /// <summary>
        /// Left null unless set. A null or empty list means DistributionFileDefinitionHelper.Add
        /// stores no exception distribution for a new definition.
        /// </summary>
        public List<ExceptionSeverityDefinition> ExceptionSeverities
        {
            get { return exceptionSeverities; }
            set { exceptionSeverities = value; }
        }
        

        /// <summary>
        /// Not a column. Callers set it, and DistributionFileDefinitionHelper.Update acts on it
        /// only when the definition already links to an exception distribution.
        /// </summary>
        public bool Delete
        {
            get { return delete; }
            set { delete = value; }
        }

        #endregion
    }
}
