/*
 * Builds sample composition output for one composition rule by running a CompositionProcess
 * without threading over a PreviewCompositionDataProvider. The rule is either passed to the
 * constructor or loaded from the logic engine by id when the compostionRule property is read.
 * CreateSingleComposedRecord uses a preview record writer and exposes the single composed record
 * and the data it consumed through two properties. CreatePreview uses an in-memory writer, clears
 * those properties, and returns the composed rows as a DataTable.
 */
using System;
using System.Data;
using System.Configuration;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.LogicEngine;

namespace TALLENEX.GalveVo.Service.Composition
{
    /// <summary>
    /// Facilitates Composition Rule Preview.
    /// This is a convenience class to 
    /// encapsulate the algorithm for creating
    /// a single composed record in the context
    /// of the Composition Rule Creation and
    /// Maintenance window.
    /// </summary>
    public class CompositionPreviewer
    {
        private int _compositionRuleId;
        /// <summary>
        /// Set only by the rule constructor or the property setter; it stays null when the
        /// previewer is built from an id.
        /// </summary>
        private CompositionRule __compostionRule;

        public ComposedRecord ComposedRecord { get; private set; }

        public RelatedRecordSet ConsumedData { get; private set; }

        /// <summary>
        /// The getter does not store the rule it loads, so while the field is null, every read
        /// builds a new CompositionRule from the logic engine.
        /// </summary>
        public CompositionRule compostionRule
        {
            get { return __compostionRule ??
                         new CompositionRule(new LogicEngineAdmin(DDLService.GetDefaultConnectionString()).GetRuleByAlternateId(_compositionRuleId));
                }
            set { __compostionRule = value; }
        }

        public CompositionPreviewer(int compositionRuleId)
        {
            this._compositionRuleId = compositionRuleId;
        }

        public CompositionPreviewer(CompositionRule compRule)
        {
            __compostionRule = compRule;
        }

        /// <summary>
        /// Creates a single instance of a composed record in the context of the assigned composition rule
        /// </summary>
        public void CreateSingleComposedRecord()
        {

            var compRule = this.compostionRule;

            CompositionProcess compProcess = new CompositionProcess(compRule, false);
            // When the BestFitBucketForSampleRow setting is missing or empty, the value is false;
            // non-boolean text makes Convert.ToBoolean throw.
            bool useBestFitBucket = !string.IsNullOrEmpty(ConfigurationManager.AppSettings["BestFitBucketForSampleRow"]) && Convert.ToBoolean(ConfigurationManager.AppSettings["BestFitBucketForSampleRow"]);
            // The provider is asked for exactly one record.
            compProcess.SetCompositionDataProvider(new PreviewCompositionDataProvider(compRule.DataSources, 1, useBestFitBucket));
            compProcess.SetCompositionWriter(new CompositionPreviewRecordWriter());
            // Because the writer is a preview writer, ProcessComposition takes the preview path,
            // which skips the run logging and the cleanup of related data.
            compProcess.ProcessComposition(string.Empty, string.Empty);
            // Both results come from the writer after processing has finished.
            ComposedRecord = compProcess.GetCompositionWriter().GetComposedRecord();
            ConsumedData = compProcess.GetCompositionWriter().GetConsumedData();
        }

        public DataTable CreatePreview(int numberOfRecords, int noOfColumns, bool smartSelectionOfDataSources)
        {
            // Uses the assigned rule, or loads it by id when none was assigned.
            var compRule = this.compostionRule;
            CompositionProcess compProcess = new CompositionProcess(compRule, false);
            compProcess.SetCompositionDataProvider(new PreviewCompositionDataProvider(compRule.DataSources, numberOfRecords, smartSelectionOfDataSources));
            compProcess.SetCompositionWriter(new CompositionMemoryWriter());
            compProcess.ProcessComposition(string.Empty, "Preview");
            // Clears the results of an earlier single-record run so the properties never describe
            // a different run than the returned table.
            ComposedRecord = null;
            ConsumedData = null;
            // noOfColumns is passed to the writer, which builds the returned table.
            return compProcess.GetCompositionWriter().GetComposedRecords(noOfColumns);
        }


        /// <summary>
        /// Defaults smartSelectionOfDataSources to true.
        /// </summary>
        public DataTable CreatePreview(int numberOfRecords, int noOfColumns)
        {
            return CreatePreview(numberOfRecords, noOfColumns, true);
        }
    }
}
