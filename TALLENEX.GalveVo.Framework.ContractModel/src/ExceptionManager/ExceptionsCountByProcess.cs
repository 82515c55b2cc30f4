/*
 * Holds an exception count for one process and category, with an overwrite count and an activity
 * order value.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager
{
    public class ExceptionsCountByProcess
    {
        public string ProcessName { get; set; }

        public string CategoryName { get; set; }

        public long Counts { get; set; }

        public long OverwriteCounts { get; set; }
        public int ActivityOrder { get; set; }
    }
}
