// Stands in for SQL Server: an error as SQL Server reports it (number, severity, state, message), sent to the client as an ERROR token.
using System;

namespace SqlServerStandIn
{
    public class SqlError : Exception
    {
        public int Number;
        public byte Class;
        public byte State;
        public string Procedure = string.Empty;
        public int LineNumber = 1;
        /// <summary>Set once the statement (line, procedure) that raised it has been recorded.</summary>
        public bool Located;

        public SqlError(int number, string message)
            : this(number, message, 16, 1)
        {
        }

        public SqlError(int number, string message, byte severity, byte state)
            : base(message)
        {
            this.Number = number;
            this.Class = severity;
            this.State = state;
        }
    }
}
