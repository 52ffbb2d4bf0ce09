using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using winboingo.Properties;
using Xunit;

namespace winboingo.Tests
{
    // Starts winboingo once through Program.Main, as a user does, with a fresh data folder and
    // registry key, a stale tokens.bldata to import, and a world file for the engine stand-in.
    public class ProgramFixture
    {
        /// <summary>
        /// Unique per run so no earlier data leaks in; the trailing separator lets file names be
        /// appended directly.
        /// </summary>
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "winboingo-tests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        public readonly string WorldFile;
        public readonly bool StartActivated;
        public readonly string StartUsername, StartPassword, StoredPassword;
        int stamp;

        public const string DraviniaWorld = "radio=on\nnetwork=dravinia\nssid=Dravinia\nbssid=00:11:22:33:44:55\naccount=user@example.com\npassword=secret\n";

        public ProgramFixture()
        {
            Directory.CreateDirectory(DataFolder);
            WorldFile = DataFolder + "world.txt";
            File.WriteAllText(WorldFile, "radio=off\n");
            // Set before Main runs, so the world file is in place from the start.
            Environment.SetEnvironmentVariable("DRAVINIA_WORLD", WorldFile);
            string key = @"Software\" + Resources.REG_NAME + @"\" + Resources.UI_BRAND;
            // false: no error when the key does not exist yet.
            Registry.CurrentUser.DeleteSubKeyTree(key, false);
            Registry.LocalMachine.CreateSubKey(key).SetValue("DataPath", DataFolder);
            // Written as UTF-16, "username password" on one line; the start should import it and
            // then delete it.
            File.WriteAllText(DataFolder + "tokens.bldata", "user@example.com secret", Encoding.Unicode);

            // Main is static, non-public and takes no arguments, hence reflection with a null
            // argument list.
            var main = new Thread(() => typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null));
            main.SetApartmentState(ApartmentState.STA);
            // Background, so the test process can exit while the message loop still runs.
            main.IsBackground = true;
            main.Start();
            // Invoking onto the UI thread needs the form's handle, so wait for it.
            Assert.True(WaitFor(() => Program.MainView != null && Program.MainForm != null && Program.MainForm.IsHandleCreated), "Program.Main did not start");
            // what the start imported, before the tests change the account
            StartActivated = Program.Activated;
            StartUsername = Program.Username;
            StartPassword = Program.Password;
            StoredPassword = (string)Program.CUKey.GetValue("password");
        }

        // Replaces the world the engine sees, then waits until the program shows the expected state.
        public void World(string text, Func<bool> until)
        {
            File.WriteAllText(WorldFile, text);
            // Each write gets a later time than the last (now+1 s, now+2 s, ...), so a change is
            // seen even when two writes fall within the file-time resolution.
            File.SetLastWriteTimeUtc(WorldFile, DateTime.UtcNow.AddSeconds(++stamp));
            Assert.True(WaitFor(until), "the program did not follow the world: " + text.Replace("\n", " "));
        }

        public T OnUi<T>(Func<T> func)
        {
            T result = default(T);
            Program.Invoke(() => { result = func(); });
            return result;
        }

        /// <summary>
        /// A wrong name throws NullReferenceException, a wrong type InvalidCastException.
        /// </summary>
        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        // Clicks as a user does, without waiting (a click may open a modal dialog).
        public static void Click(Control control)
        {
            // OnClick is protected; invoking it raises Click on any control type, not only
            // buttons.
            Program.AsyncInvoke(() => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty }));
        }

        // Opens the tray menu and clicks one of its items, as a user does.
        public static void Tray(string item)
        {
            var menu = Field<ContextMenuStrip>(Program.MainForm, "notifyContextMenu");
            var menuItem = Field<ToolStripMenuItem>(Program.MainForm, item);
            Program.AsyncInvoke(() => {
                menu.Show(0, 0);
                menuItem.PerformClick();
            });
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 8000)
        {
            // Polls every 50 ms; with 8000 that is 160 tries plus the final one, which still
            // counts a condition met during the last sleep.
            for (int waited = 0; waited < milliseconds; waited += 50) {
                if (condition())
                    return true;
                Thread.Sleep(50);
            }
            return condition();
        }
    }

    /// <summary>
    /// One program start is shared by every class in this collection, and xUnit runs them one at a
    /// time, since they share the world file.
    /// </summary>
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
