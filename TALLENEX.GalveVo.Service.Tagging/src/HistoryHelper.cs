/*
 * Records history for one of three tagging tables, chosen by a TaggingHistoryType value.
 * SaveHistory resolves the type to an entity of the adm schema through GetEntity. When that entity
 * has a history entity, it creates a history log record stamped with the local time and "System".
 * It then passes the returned batch id to a HistoryManager built for the entity.
 */
namespace TALLENEX.GalveVo.Service.Tagging
{
    using System;

    using TALLENEX.TM.Framework.DDL;
    using TALLENEX.TM.Framework.DDL.History;

    public static class HistoryHelper
    {
        public static void SaveHistory(TaggingHistoryType taggingHistoryType, DDLService ddlService)
        {
            var entity = GetEntity(taggingHistoryType, ddlService);

            if (entity == null)
            {
                return;
            }

            // Stays 0 only when there is no history entity, and in that case the save below is
            // skipped as well.
            var batchId = 0L;

            if (entity.HistoryEntity != null)
            {
                batchId = HistoryManager.CreateHistoryLogRecord(
                    entity.HistoryEntity.Schema, DateTime.Now, "System");
            }

            if (entity.HistoryEntity != null)
            {
                var historyManager = new HistoryManager(entity);
                historyManager.SaveHistory(batchId, true);
            }
        }

        private static Entity GetEntity(TaggingHistoryType taggingHistoryType, DDLService ddlService)
        {
            switch (taggingHistoryType)
            {
                case TaggingHistoryType.TagRule:
                    return ddlService.Schemas["adm"].Entities["tag_rule"];
                case TaggingHistoryType.TagType:
                    return ddlService.Schemas["adm"].Entities["tag_type"];
                case TaggingHistoryType.TagValue:
                    return ddlService.Schemas["adm"].Entities["tag_lookup"];
                default:
                    // Any other type yields null, which makes SaveHistory return without writing
                    // anything.
                    return null;
            }
        }
    }
}
