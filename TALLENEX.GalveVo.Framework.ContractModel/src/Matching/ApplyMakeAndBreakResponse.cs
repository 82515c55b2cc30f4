/*
 * Returns the OverrideId for a make-and-break request, on top of the BaseResponse members.
 */
using System;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    [DataContract()]
    public class ApplyMakeAndBreakResponse : BaseResponse
    {
        [DataMember()]
        public Int64 OverrideId { get; set; }
    }
}
