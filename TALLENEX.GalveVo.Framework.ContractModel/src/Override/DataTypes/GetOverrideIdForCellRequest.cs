/*
 * Locates the override on a cell identified by process id, target attribute name and source row
 * ids, with an ActiveOnly flag.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
    public class GetOverrideIdForCellRequest
    {
        public long ProcessId { get; set; }
        public string TargetAttributeName { get; set; }
        public List<long> SourceRowIds { get; set; }
        public bool ActiveOnly { get; set; }
    }
}
