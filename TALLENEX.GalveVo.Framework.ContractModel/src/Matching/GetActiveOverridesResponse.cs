using System.Runtime.Serialization;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    /// <summary>
    /// Not derived from BaseResponse; ActionRows holds the rows with overrides still in force.
    /// </summary>
    [DataContract()]
    public class GetActiveOverridesResponse
    {
        /// <summary>
        /// List of records with current active overrides
        /// </summary>
        [DataMember()]
        public List<ActionRow> ActionRows { get; set; }
    }
}
