/*
 * Returns a nullable OverrideId together with a list of OverrideDefinition entries.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
    public class GetColumnOverrideResponse
    {
        public long? OverrideId { get; set; }

        public List<OverrideDefinition> Overrides { get; set; }
    }
}
