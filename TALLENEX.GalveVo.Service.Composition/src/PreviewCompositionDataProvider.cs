using System.Collections.Generic;
using TALLENEX.GalveVo.Service.Composition.LogicRules;

namespace TALLENEX.GalveVo.Service.Composition {
    /// <summary>
    /// Handles retreiving data for composition in preview mode.  This means that we want a small number of buckets/records decided
    /// by the consumer.  Some buckets might return more records than specified, but we adhere specifically to the number of columns.
    /// </summary>
    public class PreviewCompositionDataProvider : ICompositionDataProvider {
        private CompositionDDLInterface _ddlInterface;
        private List<string> _datasources;
        private int _numberOfPreviewRows;
        private bool _beSmart;

        /// <summary>
        /// The data sources here replace the rule's own sources in every fetch this provider makes.
        /// </summary>
        public PreviewCompositionDataProvider(List<string> dataSources, int numberOfPreviewRows, bool beSmart) {
            this._datasources = dataSources;
            this._numberOfPreviewRows = numberOfPreviewRows;
            this._beSmart = beSmart;
        }

        public SortedList<long, RelatedRecordSet> GetRelatedRecordsets(
            long focusEntityId, 
            CompositionRule compositionRule,
            long maxBucketsToProcess,
            bool is2DBased,
            long? startBucketId,
            long? batchSize,
            bool getTotalCount,
            out long? totalCount,
            out long? nextMinimumtId) {



            string[] defaultSourceMatchingQuality = _ddlInterface.ExpandQualities(compositionRule.DefaultSourceMatchingQuality);
            string[] otherSourcesMatchingQuality = _ddlInterface.ExpandQualities(compositionRule.OtherSourcesMatchingQuality);

            CompositionRuleManager ruleManager = new CompositionRuleManager();
            RequiredAttributesSets requiredAttributes = ruleManager.DetermineRequiredAttributes(compositionRule, _ddlInterface.DDLService);

            // The preview row count takes the place of maxBucketsToProcess, so the caller's bucket
            // limit is ignored.
            return _ddlInterface.GetRelatedRecordsets(
                focusEntityId,
                requiredAttributes,
                compositionRule.Scopes,
                _numberOfPreviewRows,
                _datasources,
                _beSmart,
                true,
                defaultSourceMatchingQuality,
                otherSourcesMatchingQuality,
                _ddlInterface.DDLService.Schemas[compositionRule.Store].SchemaID,
                is2DBased,
                null, // startBucketId
                null, // batchSize
                getTotalCount,
                out totalCount,
                out nextMinimumtId);

        }

        /// <summary>
        /// Must be set before GetRelatedRecordsets is called.
        /// </summary>
        public void SetDdlInterface(CompositionDDLInterface ddlInterface) {
            this._ddlInterface = ddlInterface;
        }

    }
}
