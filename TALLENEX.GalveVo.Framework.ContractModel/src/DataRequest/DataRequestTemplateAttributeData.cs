/*
 * Describes one template attribute: its id, underlying column name, field name and label, and
 * whether it is shown.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.DataRequest
{
	public class DataRequestTemplateAttributeData: DataRequestBase
	{
		// Entity
		public int Id { get; set; }

		public string UnderlyingColumnName { get; set; }

		public string FieldName { get; set; }

		public string FieldLabel { get; set; }

		public bool Show { get; set; }
	}
}
