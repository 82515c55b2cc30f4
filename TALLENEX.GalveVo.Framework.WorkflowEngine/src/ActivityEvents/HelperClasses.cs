/*
 * Internal enums giving fixed numeric ids to event types, data types, task types and parameter
 * types; every member has an explicit value, numbered from 1.
 */
using System;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    internal enum EventTypeFixedId
    {
        OnBegin = 1,
        OnComplete = 2,
        OnError = 3,
    }

    internal enum DataTypeFixedId
    {
        Date = 1,
        Text = 2,
        Number = 3,
        Decimal = 4,
        Boolean = 5
    }

    internal enum TaskTypeFixedId
    {
        SqlScript = 1,
        SqlStoredProcedure = 2
    }

    internal enum ParameterTypeFixedId
    {
        Literal = 1,
        Variable = 2
    }
}
