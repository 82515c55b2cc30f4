/*
 * Saves one OverrideDefinition against a source entity and a list of source row ids.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
    public class SaveOverrideRequest
    {
        public OverrideDefinition OverrideDefinition { get; set; }
        public long SourceEntityId { get; set; }
        public List<long> SourceRowIds { get; set; }
    }
}
