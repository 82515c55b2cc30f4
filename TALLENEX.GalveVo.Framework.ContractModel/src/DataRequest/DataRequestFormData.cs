/*
 * Holds a data request form: its id, an optional run time, its template and a table of request
 * items.
 */
using System;
using System.Data;

namespace TALLENEX.GalveVo.Framework.ContractModel.DataRequest
{
	public class DataRequestFormData : DataRequestBase
	{
		// Entity 
		public long Id { get; set; }

		public DateTime? RunDateTime { get; set; }

		public DataTable RequestItems { get; set; }

		public DataRequestTemplateData TemplateData { get; set; }

		// Construtor
		public DataRequestFormData()
		{
			// Starts with an empty DataTable so RequestItems is non-null. TemplateData stays null
			// until it is set.
			RequestItems = new DataTable();
		}
	}
}
