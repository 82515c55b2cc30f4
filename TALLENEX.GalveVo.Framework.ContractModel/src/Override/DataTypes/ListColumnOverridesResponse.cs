/*
 * Returns the column overrides as a list of OverrideDefinitionDetail items.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
	public class ListColumnOverridesResponse
	{
		public List<OverrideDefinitionDetail> OverrideDefinitions { get; set; }
	}
}
