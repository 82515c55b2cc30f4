/*
 * Describes one exception release interval by its id, name and label.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager
{
    public class GalveVoExceptionReleaseInterval
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Label { get; set; }
    }
}
