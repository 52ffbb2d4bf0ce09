using System.Diagnostics;
using System.Text;

namespace CaldeRia
{
    class BalTraceListener : TraceListener
    {
        /// <summary>
        /// Holds text from Write calls until a newline or WriteLine flushes it, so each Bal.Trace
        /// call gets one whole line.
        /// </summary>
        readonly StringBuilder PartialLine = new StringBuilder();

        public override void Write(string message)
        {
            PartialLine.Append(message);
            // Only write something to the log if the message has a new line in
            // it; otherwise partial lines (Info, Warning, Error) will end up on
            // their own line.
            if (PartialLine.Length > 0 && PartialLine[PartialLine.Length - 1] == '\n')
            {
                WriteLine(string.Empty);
            }
        }

        public override void WriteLine(string message)
        {
            // a header written before the message (TraceEvent) goes on its line
            Bal.Trace(PartialLine + message);
            // Clearing the buffer here keeps text from being logged twice when the next line is
            // flushed.
            PartialLine.Length = 0;
        }
    }
}
