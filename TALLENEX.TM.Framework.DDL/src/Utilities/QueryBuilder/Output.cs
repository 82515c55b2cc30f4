using System.Text;

namespace TALLENEX.TM.Utilities.QueryBuilder.IO
{
    /// <summary>
    /// Anything that can write its SQL text to an Output.
    /// </summary>
    public interface IOutputable
    {
        void Write(Output output);
    }

    /// <summary>
    /// Text buffer the query builder writes SQL into. Lines end with CRLF, the layout callers
    /// splice into (for example "\r\nWHERE\r\n").
    /// </summary>
    public class Output
    {
        public const string NewLine = "\r\n";

        private readonly StringBuilder _buffer = new StringBuilder();
        private readonly string _indentText;
        private int _indent;
        private bool _atLineStart = true;

        public Output() : this("    ") { }

        public Output(string indentText)
        {
            _indentText = indentText;
        }

        public Output Print(string text)
        {
            if (_atLineStart)
            {
                for (int i = 0; i < _indent; i++)
                {
                    _buffer.Append(_indentText);
                }
                _atLineStart = false;
            }
            _buffer.Append(text);
            return this;
        }

        public Output Print(object value)
        {
            return Print(value == null ? string.Empty : value.ToString());
        }

        public Output Print(IOutputable outputable)
        {
            outputable.Write(this);
            return this;
        }

        public Output Println(string text)
        {
            Print(text);
            return Println();
        }

        public Output Println()
        {
            _buffer.Append(NewLine);
            _atLineStart = true;
            return this;
        }

        public void Indent()
        {
            _indent++;
        }

        public void Unindent()
        {
            if (_indent > 0)
            {
                _indent--;
            }
        }

        public override string ToString()
        {
            return _buffer.ToString();
        }
    }

    public static class ToStringer
    {
        /// <summary>
        /// The SQL text of one outputable, as written to a fresh Output.
        /// </summary>
        public static string ToString(IOutputable outputable)
        {
            Output output = new Output();
            outputable.Write(output);
            return output.ToString();
        }
    }
}
