/*
 * Checks that a trace event passed to BalTraceListener is written to the engine log in the data
 * folder named by the DataPath registry value, with its standard "source type: id : message"
 * header.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace CaldeRia.Tests
{
    // The engine log in the data folder, which the program's trace goes to while logging is on.
    public class LogTests
    {
        [Fact]
        public void TraceEventsKeepTheirHeader()
        {
            // Ends with a separator because the log path is built by appending the file name
            // directly to DataPath.
            string data = Path.Combine(Path.GetTempPath(), "calderia-tests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(data);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Dravinia\Wi-Finder"))
            {
                key.SetValue("DataPath", data);
            }
            Bal.Logging = true;
            // Called on the listener directly, so the check does not depend on which listeners are
            // registered with Trace.
            new BalTraceListener().TraceEvent(new TraceEventCache(), "CaldeRia", TraceEventType.Information, 0, "TRACE_TEST");
            Assert.Contains("CaldeRia Information: 0 : TRACE_TEST", File.ReadAllText(data + "boingolog.txt"));
        }
    }
}
