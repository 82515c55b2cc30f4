/*
 * Identifies a data request program by its id and name.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.DataRequest
{
	public class DataRequestProgramData : DataRequestBase
	{
		// Entity
		public int Id { get; set; }

		public string Name { get; set; }
	}
}
