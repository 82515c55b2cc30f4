/*
 * Service contract for metadata lookups. It validates attribute labels, lists source and
 * destination attributes, and builds entity treeviews and branches. Source and destination label
 * validation share one request type and one response type, so only the operation called tells the
 * two checks apart.
 */
using System.ServiceModel;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
	[ServiceContract]
	public interface IMetadata
	{
		[OperationContract]
		ValidateAttributeLabelResponse ValidateSourceAttributeLabel(ValidateAttributeLabelRequest request);

		[OperationContract]
		ValidateAttributeLabelResponse ValidateDestinationAttributeLabel(ValidateAttributeLabelRequest request);

		[OperationContract]
		GetLDMEntityTreeviewResponse GetLDMEntityTreeview(GetLDMEntityTreeviewRequest request);

		[OperationContract]
		GetSourceEntityTreeviewResponse GetSourceEntityTreeview(GetSourceEntityTreeviewRequest request);

		[OperationContract]
		GetSourceAttributeListResponse GetSourceAttributeList(GetSourceAttributeListRequest request);

		[OperationContract]
		GetDestinationAttributeListResponse GetDestinationAttributeList(GetDestinationAttributeListRequest request);

		/// <summary>
		/// Lists entities for a tag rule type given in the request.
		/// </summary>
		[OperationContract]
		GetEntitiesByTagRuleTypeResponse GetEntitiesByTagRuleType(GetEntitiesByTagRuleTypeRequest request);

		[OperationContract]
		GetBranchResponse GetBranch(GetBranchRequest request);
	}
}
