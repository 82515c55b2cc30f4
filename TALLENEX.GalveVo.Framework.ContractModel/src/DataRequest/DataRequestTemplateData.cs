/*
 * Defines data request templates. A common base holds the id, schema and form names, connection
 * location, inactive flag and attribute list. Bloomberg and Reuters subclasses extend it, together
 * with the small id-and-description items they refer to. The constructors set strings and lists to
 * empty values so that they start non-null.
 */
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.Import;

namespace TALLENEX.GalveVo.Framework.ContractModel.DataRequest
{
	public class DataRequestTemplateData : DataRequestBase
	{
		// Entity
		public int Id { get; set; }

		public string SchemaName { get; set; }

		public string FormName { get; set; }

		public ImportDataFileFtpLocation Connection { get; set; }
		
		public bool Inactive { get; set; }

		// Attributes
		public IList<DataRequestTemplateAttributeData> Attributes { get; set; }

		// Constructor
		public DataRequestTemplateData()
		{
			// Attributes starts as an empty list, so callers can add to it without a null check.
			Attributes = new List<DataRequestTemplateAttributeData>();
		}
	}

	public class BloombergDataRequestTemplateData : DataRequestTemplateData
	{
		// Entity
		public DataRequestProgramData Program { get; set; }

		public DataRequestTemplateReplyFileData ReplyFile { get; set; }

		public long? SecIdPath { get; set; }
		public long? YellowKeyPath { get; set; }

		public string DefaultSecIds { get; set; }
		public string DefaultYellowKeys { get; set; }

		public string Fields { get; set; }

		private string headerOptions;
		/// <summary>
		/// The getter turns every comma into an equals sign, so a stored "a,b" reads as "a=b".
		/// Reading calls Replace on the stored value, so that value must be non-null; the
		/// constructor starts it as empty.
		/// </summary>
		public string HeaderOptions { get { return headerOptions.Replace(",", "="); } set { headerOptions = value; } }

		// Constructor
		public BloombergDataRequestTemplateData()
		{
			Fields = string.Empty;
			HeaderOptions = string.Empty;
		}
	}

	public class DataRequestScheduleItemData : DataRequestBase
	{
		// Entity
		public int Id { get; set; }
		public string Description { get; set; }
	}

	public class DataRequestReportTemplateItemData : DataRequestBase
	{
		// Entity
		public int Id { get; set; }

		public string Description { get; set; }
	}

	public class DataRequestInputListItemData : DataRequestBase
	{
		// Entity
		public int Id { get; set; }
		public string Description { get; set; }
	}

	public class ReutersDataRequestTemplateData : DataRequestTemplateData
	{
		// Entity
		public DataRequestInputListItemData InputListItem { get; set; }

		public InputListActions InputListAction { get; set; }

		public DataRequestReportTemplateItemData ReportTemplate { get; set; }

		public DataRequestScheduleItemData Schedule { get; set; }

		public long? IdentifierTypeId { get; set; }
		public string DefaultIdentifierTypes { get; set; }

		// Constructor
		public ReutersDataRequestTemplateData()
		{
			// DefaultIdentifierTypes starts empty rather than null. IdentifierTypeId stays null
			// until it is set.
			DefaultIdentifierTypes = string.Empty;
		}
	}
}
