/*
 * Contract for a source of related record sets: for a focus entity and a composition rule it
 * returns sets in a list sorted by a long key, paged by a start bucket id and batch size, and can
 * also report a total count and a next minimum id.
 */
using System.Collections.Generic;
using TALLENEX.GalveVo.Service.Composition.LogicRules;

namespace TALLENEX.GalveVo.Service.Composition
{
    public interface ICompositionDataProvider
    {
        SortedList<long, RelatedRecordSet> GetRelatedRecordsets(long focusEntityId,
                                                            CompositionRule compositionRule,
                                                            long maxBucketsToProcess, bool is2DBased, 
                                                            long? startBucketId, long? batchSize, 
                                                            bool getTotalCount, out long? totalCount, 
                                                            out long? nextMinimumtId);
        void SetDdlInterface(CompositionDDLInterface ddlInterface);
    }
}
