/*
 * Plain data holder for one source row: its row id, an entity label, and a column's default,
 * previous and output values.
 */
namespace TALLENEX.GalveVo.Service.Composition
{
    public class CompositionInfoForManualException
    {
        public string DefaultColumnValue { get; set; }

        public string EntityLabel { get; set; }

        public long SourceRowId { get; set; }

        public string OutputValue { get; set; }

        public string PreviousValue { get; set; }
    }
}
