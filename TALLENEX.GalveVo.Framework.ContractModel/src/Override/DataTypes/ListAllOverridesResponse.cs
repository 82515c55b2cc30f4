/*
 * Returns the listed overrides as OverrideDefinitionDetail items, each with its detail fields.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
    public class ListAllOverridesResponse
    {
        public List<OverrideDefinitionDetail> OverrideDefinitions { get; set; }
    }
}
