/*
 * Declares a WCF contract for saving, listing, inspecting, calculating and expiring overrides,
 * either one at a time or by process. The interface keeps no state, and each operation is a
 * separate request-response call, so the contract sets no order between calls.
 */
using System.ServiceModel;
using TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes;

namespace TALLENEX.GalveVo.Framework.ContractModel.Override
{
  /// <summary>
  /// ExpireOverride and ExpireOverridesByProcessId return nothing, so
  /// failures surface only as exceptions.
  /// </summary>
  [ServiceContract]
  public interface IOverrideService
  {
    [OperationContract]
    SaveOverrideResponse SaveOverride(SaveOverrideRequest request);
    [OperationContract]
    ListAllOverridesResponse ListAllOverrides(ListAllOverridesRequest request);
    [OperationContract]
    void ExpireOverride(ExpireOverrideRequest request);
    [OperationContract]
    ListColumnOverridesResponse ListColumnOverrides(ListColumnOverridesRequest request);
    [OperationContract]
    GetOverrideIdForCellResponse GetOverrideIdForCell(GetOverrideIdForCellRequest request);
    [OperationContract]
    GetOverrideDetailResponse GetOverrideDetail(GetOverrideDetailRequest request);
		[OperationContract]
		GetCoreOverrideResponse GetCoreOverride(GetCoreOverrideRequest request);
		[OperationContract]
		CalculateOverrideValueResponse CalculateOverrideValue(CalculateOverrideValueRequest request);
		/// <summary>
		/// This operation is not marked one-way, so even though it returns void the caller blocks
		/// until the service has finished.
		/// </summary>
		[OperationContract]
		void ExpireOverridesByProcessId(ExpireOverridesByProcessIdRequest request);
  }
}
