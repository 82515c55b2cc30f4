/*
 * Records one audit event on a rule version: when it happened, what happened, and which user was
 * involved.
 */
using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.RulesManager
{
	public class RuleAuditSummaryInfo
	{
        public int RuleVersionId { get; set; }
		public DateTime EventDateTime { get; set; }
		public string Event { get; set; }
		public string UserName { get; set; }
	}
}
