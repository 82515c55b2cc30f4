using System;

namespace TALLENEX.GalveVo.Service.Tagging
{
    /// <summary>
    /// An exception type that carries no message or data beyond its class.
    /// </summary>
    public class WhereClauseInvalidException : Exception
    {
        public WhereClauseInvalidException()
        {
        }
    }
}
