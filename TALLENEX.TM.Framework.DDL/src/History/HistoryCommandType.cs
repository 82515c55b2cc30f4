namespace TALLENEX.TM.Framework.DDL.History
{
    /// <summary>
    /// Command timeouts, in seconds, of the history commands; 0 lets the command run without limit.
    /// </summary>
    public static class HistoryCommandType
    {
        /// <summary>
        /// The save-history procedure copies whole tables, so it runs without a time limit.
        /// </summary>
        public const int SaveProcedure = 0;
    }
}
