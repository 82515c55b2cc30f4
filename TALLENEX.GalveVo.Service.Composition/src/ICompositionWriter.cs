/*
 * Contract for the sink of a composition run: it takes each composed record with its source row id
 * and consumed input, records applied overrides, exposes the composition view id and a table of
 * composed rows, and commits per batch and once at the end.
 */
using System.Collections.Generic;
using System.Data;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.LogicEngine;


namespace TALLENEX.GalveVo.Service.Composition
{
    public interface ICompositionWriter
    {
        void AddCompositionRow(ComposedRecord record, long sourceRowId, RelatedRecordSet consumedData);
        void SetLogicEngineEnvironmentForCompsitionExecution(ExecutionEngine logicEngine);
        long GetCompositionViewId();
        ComposedRecord GetComposedRecord();
        RelatedRecordSet GetConsumedData();
        DataTable GetComposedRecords(int noOfColumns);
        void AddAppliedOverride(CompositionAppliedOverride overrideDetails);
        void CommitBatch();
        void CommitFinal();
        List<GalveVoExceptionCore> QueuedExceptions { get; set; }
    }
}
