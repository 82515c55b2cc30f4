/*
 * Holds one request item on a form: the AcId value, security id and name, market sector,
 * description, user-defined id and request id.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.DataRequest
{
	public class DataRequestFormRequestItemData: DataRequestBase
	{
		public long AcId { get; set; }

		public string SecurityId { get; set; }

		public string Security { get; set; }
		
		public string MarketSector { get; set; }

		public string Description { get; set; }

		public string UserDefId { get; set; }

		public int RequestId { get; set; }
	}
}
