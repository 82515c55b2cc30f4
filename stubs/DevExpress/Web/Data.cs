// Stands in for DevExpress.Web.Data: the event arguments of the data operations (insert, update, delete,
// validate, start editing, parse) raised by ASPxGridView and ASPxTreeList.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DevExpress.Web.Data
{
    public class ASPxDataBaseUpdatingEventArgs : CancelEventArgs
    {
        readonly OrderedDictionary newValues;

        protected ASPxDataBaseUpdatingEventArgs(OrderedDictionary newValues)
        {
            this.newValues = newValues ?? new OrderedDictionary();
        }

        public OrderedDictionary NewValues { get { return newValues; } }
    }

    public class ASPxDataInsertingEventArgs : ASPxDataBaseUpdatingEventArgs
    {
        public ASPxDataInsertingEventArgs(OrderedDictionary newValues) : base(newValues) { }
    }

    public class ASPxDataUpdatingEventArgs : ASPxDataBaseUpdatingEventArgs
    {
        public ASPxDataUpdatingEventArgs(OrderedDictionary keys, OrderedDictionary oldValues, OrderedDictionary newValues) : base(newValues)
        {
            Keys = keys ?? new OrderedDictionary();
            OldValues = oldValues ?? new OrderedDictionary();
        }

        public OrderedDictionary Keys { get; private set; }
        public OrderedDictionary OldValues { get; private set; }
    }

    public class ASPxDataDeletingEventArgs : CancelEventArgs
    {
        public ASPxDataDeletingEventArgs(OrderedDictionary keys, OrderedDictionary values)
        {
            Keys = keys ?? new OrderedDictionary();
            Values = values ?? new OrderedDictionary();
        }

        public OrderedDictionary Keys { get; private set; }
        public OrderedDictionary Values { get; private set; }
    }

    /// <summary>After a data operation: the affected count, the exception if it failed, and whether the handler dealt with it.</summary>
    public class ASPxDataBaseUpdatedEventArgs : EventArgs
    {
        protected ASPxDataBaseUpdatedEventArgs(int affectedRecords, Exception exception)
        {
            AffectedRecords = affectedRecords;
            Exception = exception;
        }

        public int AffectedRecords { get; private set; }
        public Exception Exception { get; private set; }
        public bool ExceptionHandled { get; set; }
    }

    public class ASPxDataInsertedEventArgs : ASPxDataBaseUpdatedEventArgs
    {
        public ASPxDataInsertedEventArgs(int affectedRecords, Exception exception, OrderedDictionary newValues) : base(affectedRecords, exception)
        {
            NewValues = newValues;
        }

        public OrderedDictionary NewValues { get; private set; }
    }

    public class ASPxDataUpdatedEventArgs : ASPxDataBaseUpdatedEventArgs
    {
        public ASPxDataUpdatedEventArgs(int affectedRecords, Exception exception, OrderedDictionary keys, OrderedDictionary oldValues, OrderedDictionary newValues) : base(affectedRecords, exception)
        {
            Keys = keys;
            OldValues = oldValues;
            NewValues = newValues;
        }

        public OrderedDictionary Keys { get; private set; }
        public OrderedDictionary OldValues { get; private set; }
        public OrderedDictionary NewValues { get; private set; }
    }

    public class ASPxDataDeletedEventArgs : ASPxDataBaseUpdatedEventArgs
    {
        public ASPxDataDeletedEventArgs(int affectedRecords, Exception exception, OrderedDictionary keys, OrderedDictionary values) : base(affectedRecords, exception)
        {
            Keys = keys;
            Values = values;
        }

        public OrderedDictionary Keys { get; private set; }
        public OrderedDictionary Values { get; private set; }
    }

    public class ASPxDataInitNewRowEventArgs : EventArgs
    {
        public ASPxDataInitNewRowEventArgs(OrderedDictionary newValues)
        {
            NewValues = newValues ?? new OrderedDictionary();
        }

        public OrderedDictionary NewValues { get; private set; }
    }

    public class ASPxStartRowEditingEventArgs : CancelEventArgs
    {
        public ASPxStartRowEditingEventArgs(object editingKeyValue)
        {
            EditingKeyValue = editingKeyValue;
        }

        public object EditingKeyValue { get; private set; }
    }

    public class ASPxParseValueEventArgs : EventArgs
    {
        public ASPxParseValueEventArgs(string fieldName, object value, object keyValue)
        {
            FieldName = fieldName;
            Value = value;
            KeyValue = keyValue;
        }

        public string FieldName { get; private set; }
        public object Value { get; set; }
        public object KeyValue { get; private set; }
    }

    /// <summary>Row validation: errors by column and a row error; any of them keeps the row in edit mode.</summary>
    public class ASPxDataValidationEventArgs : EventArgs
    {
        readonly Dictionary<DevExpress.Web.ASPxGridView.GridViewColumn, string> errors = new Dictionary<DevExpress.Web.ASPxGridView.GridViewColumn, string>();

        public ASPxDataValidationEventArgs(bool isNewRow, OrderedDictionary keys, OrderedDictionary oldValues, OrderedDictionary newValues)
        {
            IsNewRow = isNewRow;
            Keys = keys ?? new OrderedDictionary();
            OldValues = oldValues ?? new OrderedDictionary();
            NewValues = newValues ?? new OrderedDictionary();
            RowError = string.Empty;
        }

        public bool IsNewRow { get; private set; }
        public OrderedDictionary Keys { get; private set; }
        public OrderedDictionary OldValues { get; private set; }
        public OrderedDictionary NewValues { get; private set; }
        public Dictionary<DevExpress.Web.ASPxGridView.GridViewColumn, string> Errors { get { return errors; } }
        public string RowError { get; set; }
        public bool HasErrors { get { return errors.Count > 0 || !string.IsNullOrEmpty(RowError); } }
    }

    public delegate void ASPxDataInsertingEventHandler(object sender, ASPxDataInsertingEventArgs e);
    public delegate void ASPxDataUpdatingEventHandler(object sender, ASPxDataUpdatingEventArgs e);
    public delegate void ASPxDataDeletingEventHandler(object sender, ASPxDataDeletingEventArgs e);
    public delegate void ASPxDataInsertedEventHandler(object sender, ASPxDataInsertedEventArgs e);
    public delegate void ASPxDataUpdatedEventHandler(object sender, ASPxDataUpdatedEventArgs e);
    public delegate void ASPxDataDeletedEventHandler(object sender, ASPxDataDeletedEventArgs e);
    public delegate void ASPxDataInitNewRowEventHandler(object sender, ASPxDataInitNewRowEventArgs e);
    public delegate void ASPxStartRowEditingEventHandler(object sender, ASPxStartRowEditingEventArgs e);
    public delegate void ASPxParseValueEventHandler(object sender, ASPxParseValueEventArgs e);
    public delegate void ASPxDataValidationEventHandler(object sender, ASPxDataValidationEventArgs e);
}
