using System.Collections.Generic;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
namespace TALLENEX.GalveVo.Service.Composition {
    /// <summary>
    /// Handles retrieving data for composition in a full execution scenario (ie to write to the composition table)
    /// </summary>
    public class FullCompositionDataProvider : ICompositionDataProvider {
        CompositionDDLInterface _ddlInterface;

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



            // Both quality lists are expanded before the DDL call, which takes them as arrays.
            string[] defaultSourceMatchingQuality = _ddlInterface.ExpandQualities(compositionRule.DefaultSourceMatchingQuality);
            string[] otherSourcesMatchingQuality = _ddlInterface.ExpandQualities(compositionRule.OtherSourcesMatchingQuality);

            CompositionRuleManager ruleManager = new CompositionRuleManager();
            // The required attribute sets decide which source attributes are fetched for each
            // bucket.
            RequiredAttributesSets requiredAttributes = ruleManager.DetermineRequiredAttributes(compositionRule, _ddlInterface.DDLService);

            // The full run passes the rule's own data sources and the caller's bucket limit and
            // paging arguments, with both preview flags set to false.
            return _ddlInterface.GetRelatedRecordsets(
                focusEntityId,
                requiredAttributes,
                compositionRule.Scopes,
                maxBucketsToProcess,
                compositionRule.DataSources,
                false,
                false,
                defaultSourceMatchingQuality,
                otherSourcesMatchingQuality,
                _ddlInterface.DDLService.Schemas[compositionRule.Store].SchemaID,
                is2DBased,
                startBucketId,
                batchSize,
                getTotalCount,
                out totalCount,
                out nextMinimumtId);
        }


        /// <summary>
        /// Must be called before GetRelatedRecordsets, which dereferences the interface without
        /// checking it.
        /// </summary>
        public void SetDdlInterface(CompositionDDLInterface ddlInterface) {
            this._ddlInterface = ddlInterface;
        }
    }
}
