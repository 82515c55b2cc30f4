using System;
using System.Collections.Generic;
using System.Data;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Utilities.Logging.Manager;


namespace TALLENEX.GalveVo.Service.Composition
{
    /// <summary>
    /// Holds only the most recent row and its source data, so a preview shows the last record
    /// added.
    /// </summary>
    public class CompositionPreviewRecordWriter : ICompositionWriter
    {
        RelatedRecordSet _lastConsumedData;
        ComposedRecord _lastComposedRecord;

        public void AddCompositionRow(ComposedRecord record, long sourceRowId, RelatedRecordSet consumedData)
        {
            _lastComposedRecord = record;
            _lastConsumedData = consumedData;
        }

        public void SetLogicEngineEnvironmentForCompsitionExecution(ExecutionEngine logicEngine)
        {
            // Preview runs raise no exceptions, so nothing is queued for the workflow.
            logicEngine.SetExceptionsOff();
        }

        public long GetCompositionViewId()
        {
            // Zero stands for no composition view, since previews create none.
            return 0;
        }

        public ComposedRecord GetComposedRecord()
        {
            return _lastComposedRecord;
        }

        public RelatedRecordSet GetConsumedData()
        {
            return _lastConsumedData;
        }

        public DataTable GetComposedRecords(int noOfColumns)
        {
            throw new NotSupportedException();
        }


        public void CommitFinal()
        {
        }

        public List<GalveVoExceptionCore> QueuedExceptions { get; set; }


        public void AddAppliedOverride(CompositionAppliedOverride overrideDetails)
           {
               //do nothing
           }
           public void CommitBatch()
           {
               //do nothing
           }
    }



    /// <summary>
    /// Keeps every composed row in memory and persists nothing; commits and overrides do nothing.
    /// </summary>
    public class CompositionMemoryWriter : ICompositionWriter
    {
        private List<ComposedRecord> _composedRecords;

        public void AddCompositionRow(ComposedRecord record, long sourceRowId, RelatedRecordSet consumedData)
        {
            if (_composedRecords == null)
            {
                _composedRecords = new List<ComposedRecord>();
            }
            _composedRecords.Add(record);
        }

        public void SetLogicEngineEnvironmentForCompsitionExecution(ExecutionEngine logicEngine)
        {
            logicEngine.SetExceptionsOff();
        }

        public long GetCompositionViewId()
        {
            return 0;
        }

        public ComposedRecord GetComposedRecord()
        {
            // Throws if no row has been added yet, because the list is created lazily.
            return _composedRecords[0];
        }

        public RelatedRecordSet GetConsumedData()
        {
            return null;
        }

        public DataTable GetComposedRecords(int noOfColumns)
        {
            using (LoggingManager.LogGalveVoPerformance())
            {
                //if noOfColumns is greater than 0, use the given value
                //if not, use the raw data count
                if (_composedRecords == null  || _composedRecords.Count == 0)
                {
                    return null;
                }

                // Zero means take the column count from the first record; otherwise the given
                // count is used.
                int columnCount = noOfColumns == 0 ? _composedRecords[0].Count : noOfColumns;

                DataTable dataTable = GetDataTableStructure(columnCount);

                for (int rowIndex = 0; rowIndex < _composedRecords.Count; rowIndex++)
                {
                    AddDataTableRow(rowIndex, ref dataTable);
                }

                return dataTable;
            }
        }

        public void CommitFinal()
        {
        }

        #region private methods

        private void AddDataTableRow(int rowIndex, ref DataTable dataTable)
        {
            DataRow dataRow = dataTable.NewRow();

            foreach(DataColumn dataColumn in dataTable.Columns)
            {
                // Each column is read by name, so every record must hold every column of the first
                // record.
                String dataValue = _composedRecords[rowIndex][dataColumn.ColumnName].Value;
                dataRow[dataColumn] = dataValue;
            }

            dataTable.Rows.Add(dataRow);
        }

        private DataTable GetDataTableStructure(int noOfColumns)
        {
            DataTable dataTable = new DataTable();
            int columnCnt = 0;
            foreach (ComposedColumn col in _composedRecords[0])
            {
                // The post-increment test allows noOfColumns columns; for example, with a
                // limit of 2, columns 0 and 1 are added.
                if (columnCnt++ >= noOfColumns)
                {
                    break;
                }
                dataTable.Columns.Add(new DataColumn(col.Name));

            }
            return dataTable;
        }

        #endregion

        public List<GalveVoExceptionCore> QueuedExceptions { get; set; }


        public void AddAppliedOverride(CompositionAppliedOverride overrideDetails)
           {
               //do nothing
           }
           public void CommitBatch()
           {
               //do nothing
           }
    }
}
