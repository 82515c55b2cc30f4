/*
 * Serializable pair of a severity id and its name, mapped to the exception_severity_id and
 * severity_name columns. Lists of these on ExceptionDistributionDefinition decide whether an
 * exception distribution gets saved.
 */
using System;

using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Distribution.Helpers
{
    [Serializable]
    public class ExceptionSeverityDefinition
    {
        private long exceptionSeverityId;
        private string severityName;

        [DataField("exception_severity_id", true)]
        public long ExceptionSeverityId
        {
            get { return exceptionSeverityId; }
            set { exceptionSeverityId = value; }
        }

        [DataField("severity_name", true)]
        public string SeverityName
        {
            get { return severityName; }
            set { severityName = value; }
        }


    }
}
