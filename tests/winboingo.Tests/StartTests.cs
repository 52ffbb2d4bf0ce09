/*
 * Checks what the program shows and keeps right after Program.Main started it through the shared
 * fixture. The tray test rewrites the world file step by step, waiting on the tray status item's
 * text, then reads the connect item's caption for that state. The import test reads values the
 * fixture captured at start, before other tests in the collection change the account.
 */
using System.IO;
using System.Windows.Forms;
using winboingo.Properties;
using Xunit;

namespace winboingo.Tests
{
    [Collection("Program")]
    public class StartTests
    {
        readonly ProgramFixture Fixture;

        public StartTests(ProgramFixture fixture)
        {
            Fixture = fixture;
        }

        string TrayItem(string name)
        {
            var item = ProgramFixture.Field<ToolStripMenuItem>(Program.MainForm, name);
            return Fixture.OnUi(() => item.Text);
        }

        [Fact]
        public void TrayStatusFollowsTheEngine()
        {
            Fixture.World("radio=off\n", () => TrayItem("statusToolStripMenuItem") == Resources.MVS_WIFI_OFF_STATUS);
            Fixture.World("radio=on\nnetwork=none\n", () => TrayItem("statusToolStripMenuItem") == Resources.MVS_NO_DRAVINIA_STATUS);
            Fixture.World(ProgramFixture.DraviniaWorld, () => TrayItem("statusToolStripMenuItem") == Resources.MVS_DRAVINIA_AVAILABLE_STATUS);
            // Read right after the status wait passed, so the connect item's caption belongs to
            // the same state.
            Assert.Equal(Resources.MVS_DRAVINIA_AVAILABLE_BUTTON, TrayItem("logoutToolStripMenuItem"));
            Fixture.World("radio=on\nnetwork=free\nssid=Cafe\n", () => TrayItem("statusToolStripMenuItem") == Resources.MVS_OPEN_AVAILABLE_STATUS);
            Assert.Equal(Resources.MVS_OPEN_AVAILABLE_BUTTON, TrayItem("logoutToolStripMenuItem"));
        }

        [Fact]
        public void StaleTokensAreImportedEncrypted()
        {
            Assert.True(Fixture.StartActivated);
            Assert.Equal("user@example.com", Fixture.StartUsername);
            Assert.Equal("secret", Fixture.StartPassword);
            // The registry value must differ from the plain password, and tokens.bldata must be
            // gone once imported.
            Assert.NotEqual("secret", Fixture.StoredPassword);
            Assert.False(File.Exists(Fixture.DataFolder + "tokens.bldata"));
        }
    }
}
