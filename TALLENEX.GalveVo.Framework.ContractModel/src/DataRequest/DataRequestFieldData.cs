/*
 * Holds one reply field name for a data request as a DataRequestBase entity.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.DataRequest
{
	public class DataRequestFieldData: DataRequestBase
	{
		// Entity
		public string ReplyField { get; set; }
	}
}
