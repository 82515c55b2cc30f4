/*
 * Describes a data request file by its numeric id, file name and timestamp.
 */
using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.DataRequest
{
	public class DataRequestFileData: DataRequestBase
	{
		// Entity
		public int Id { get; set; }

		public string FileName { get; set; }

		public DateTime TimeStamp { get; set; }
	}
}
