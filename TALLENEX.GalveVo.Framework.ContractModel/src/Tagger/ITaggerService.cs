/*
 * Service contract that runs tag rules by entity, by rule type or one rule at a time. It also
 * checks a where clause against an entity and returns the resulting rows as a DataSet;
 * implementations must provide Dispose.
 */
using System;
using System.ServiceModel;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
	[ServiceContract]
	public interface ITaggerService : IDisposable
	{
		[OperationContract]
		ExecuteRulesByEntityResponse ExecuteRulesByEntity(ExecuteRulesByEntityRequest request);

		[OperationContract]
		ExecuteRulesByRuleTypeResponse ExecuteRulesByRuleType(ExecuteRulesByRuleTypeRequest request);

		[OperationContract]
		ValidateWhereClauseResponse ValidateWhereClause(ValidateWhereClauseRequest request);

		[OperationContract]
		ExecuteRuleResponse ExecuteRule(ExecuteRuleRequest request);
	}
}
