/*
 * Identifies a template's reply file by its id and name.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.DataRequest
{
	public class DataRequestTemplateReplyFileData: DataRequestBase
	{
		// Entity
		public int Id { get; set; }

		public string Name { get; set; }
	}
}
