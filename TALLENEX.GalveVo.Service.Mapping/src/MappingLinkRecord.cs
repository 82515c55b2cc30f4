/*
 * Holds one queued mapping link: the source entity, row and unique id, and the destination entity
 * and row.
 */
namespace TALLENEX.GalveVo.Service.Mapping
{
    internal class MappingLinkRecord
    {
        public long SourceEntityId { set; get; }
        public long SourceRowId { set; get; }
        public string SourceUniqueId { set; get; }
        public long DestinationEntityId { set; get; }
        public long DestinationRowId { set; get; }
    }
}
