/*
 * Returns the calculated override value as a string.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
	public class CalculateOverrideValueResponse
	{
		public string Value { get; set; }
	}
}
