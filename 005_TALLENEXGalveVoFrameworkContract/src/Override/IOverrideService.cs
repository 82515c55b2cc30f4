using TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes;

namespace TALLENEX.GalveVo.Framework.ContractModel.Override
{
  /// <summary>
  /// Not a ServiceContract. ExpireOverride and ExpireOverridesByProcessId return nothing, so
  /// failures surface only as exceptions.
  /// </summary>
  public interface IOverrideService
  {
    SaveOverrideResponse SaveOverride(SaveOverrideRequest request);
    ListAllOverridesResponse ListAllOverrides(ListAllOverridesRequest request);
    void ExpireOverride(ExpireOverrideRequest request);
    ListColumnOverridesResponse ListColumnOverrides(ListColumnOverridesRequest request);
    GetOverrideIdForCellResponse GetOverrideIdForCell(GetOverrideIdForCellRequest request);
    GetOverrideDetailResponse GetOverrideDetail(GetOverrideDetailRequest request);
		GetCoreOverrideResponse GetCoreOverride(GetCoreOverrideRequest request);
		CalculateOverrideValueResponse CalculateOverrideValue(CalculateOverrideValueRequest request);
		void ExpireOverridesByProcessId(ExpireOverridesByProcessIdRequest request);
  }
}
