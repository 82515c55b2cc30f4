/*
 * Returns choice rows as a DataTable, with FreezedColumnsCount giving how many of its columns are
 * fixed.
 */
using System.Runtime.Serialization;
using System.Data;
using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    [DataContract()]
    public class GetChoiceRowsForSoruceEntityResponse : BaseResponse
    {
        [DataMember()]
        public DataTable Data { get; set; }
        [DataMember()]
        public Int32 FreezedColumnsCount { get; set; }
    }
}
