/*
 * Contract for queuing rows of column-name to string-value pairs against one Entity and one
 * insert, update or delete operation, then committing them with a success flag.
 */
using System.Collections.Generic;

namespace TALLENEX.TM.Framework.DDL.BulkOperation
{
    public interface IBulkOperationManager
    {
        Entity Entity
        {
            get;
        }

        BulkOperationType BulkOperationType
        {
            get;

        }

        void QueueRow(Dictionary<string, string> row);

        bool Commit();
    }
    public enum BulkOperationType
    {
        Insert =0,
        Update=1,
        Delete=2
    }
}
