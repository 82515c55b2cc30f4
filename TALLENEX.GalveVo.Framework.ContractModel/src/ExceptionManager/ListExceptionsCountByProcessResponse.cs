/*
 * Returns two lists of per-process exception counts, one labelled by severity and one by status.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager
{
    public class ListExceptionsCountByProcessResponse
    {
        public List<ExceptionsCountByProcess> ExceptionsCountBySeverity { get; set; }
        public List<ExceptionsCountByProcess> ExceptionsCountByStatus { get; set; }
    }
}
