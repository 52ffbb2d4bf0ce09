using System.Diagnostics;
using System.Text;
using System.Windows.Forms;

namespace winboingo
{
    /// <summary>
    /// This class redirects TraceListener messages to Bal.Trace.
    /// </summary>
    class BalTraceListener : TraceListener
    {
        private readonly StringBuilder PartialLine = new StringBuilder();

        public override void Write(string message)
        {
            PartialLine.Append(message);
            // Pieces are buffered until one ends with a newline. The whole line then goes to
            // Bal.Trace in one call.
            if (PartialLine.Length > 0 && PartialLine[PartialLine.Length - 1] == '\n')
            {
                WriteLine(string.Empty);
            }
        }

        public override void WriteLine(string message)
        {
            // a header written before the message (TraceEvent) goes on its line
            Bal.Trace(PartialLine + message);
            // Clear the buffer so the next line starts empty.
            PartialLine.Length = 0;
        }
    }
}
