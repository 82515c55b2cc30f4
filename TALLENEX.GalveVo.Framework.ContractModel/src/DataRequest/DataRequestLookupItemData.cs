/*
 * Pairs an untyped lookup value with its display description.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.DataRequest
{
	public class DataRequestLookupItemData: DataRequestBase
	{
		public object Value { get; set; }

		public string Description { get; set; }
	}

}
