/*
 * Holds one header option as a pair of option name and value.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.DataRequest
{
	public class DataRequestHeaderOptionData: DataRequestBase
	{
		// Entity
		public string Option { get; set; }
		public string Value { get; set; }
	}
}
