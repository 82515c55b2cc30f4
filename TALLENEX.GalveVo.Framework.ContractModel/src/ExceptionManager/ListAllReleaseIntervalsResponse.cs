/*
 * Returns the exception release intervals as a list of id, name and label entries.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager
{
    public class ListAllReleaseIntervalsResponse
    {
        public List<GalveVoExceptionReleaseInterval> GalveVoReleaseIntervals { get; set; }
    }
}
