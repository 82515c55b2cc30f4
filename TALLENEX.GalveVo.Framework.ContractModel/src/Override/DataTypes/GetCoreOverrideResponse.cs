/*
 * Returns an override's core data: its process, target attribute, activity id and overridden row
 * ids, plus a MatchActionId that is nullable.
 */
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes
{
    public class GetCoreOverrideResponse
    {
        public long ProcessId { get; set; }
        public List<long> OverrideRowIds { get; set; }
        public string TargetAttributeName { get; set; }
        public int ActivityId { get; set; }
        public int? MatchActionId { get; set; }
    }
}
