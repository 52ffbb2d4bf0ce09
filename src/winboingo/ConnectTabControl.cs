using System.Windows.Forms;

namespace winboingo
{
    public class ConnectTabControl : UserControl
    {
        internal LoginStatusControl loginStatus;
        internal JustChecking justChecking;
        internal EmbeddedBrowser webBrowser;
        internal ConnectTabChild captcha;
        internal ConnectTabChild textCaptcha;
        internal AskTell askTell;
        internal Whoops whoops;
    }

    public class AskTell : ConnectTabChild { internal string Answer; }
    public class Whoops : ConnectTabChild { internal string BodyMessage; }
}
