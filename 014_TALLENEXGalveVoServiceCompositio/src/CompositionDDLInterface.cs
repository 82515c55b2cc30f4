using System.Collections.Generic;
using TALLENEX.TM.Framework.DDL;
namespace TALLENEX.GalveVo.Service.Composition
{
    public class CompositionDDLInterface
    {
        public DDLService DDLService { get; private set; }
        public DDLObjectManager DDLObjectManager { get; private set; }
        public SimpleDataAccess Dal { get; private set; }
        public string[] ExpandQualities(int q) { throw new System.NotImplementedException(); }
        public long GetEntityIdFromFocus(int focus) { throw new System.NotImplementedException(); }
        public string GetSchemaName(int focus) { throw new System.NotImplementedException(); }
        public long InsertCompositionView(long compositionId, int ruleVersionId, long historyLogId, string runNote) { throw new System.NotImplementedException(); }
        public SortedList<long, RelatedRecordSet> GetRelatedRecordsets(long focusEntityId, RequiredAttributesSets requiredAttributes, List<long> scopes, long maxBucketsToProcess, List<string> dataSources, bool beSmart, bool isPreview, string[] defaultSourceMatchingQuality, string[] otherSourcesMatchingQuality, long storeSchemaId, bool is2DBased, long? startBucketId, long? batchSize, bool getTotalCount, out long? totalCount, out long? nextMinimumId) { throw new System.NotImplementedException(); }
    }
}
