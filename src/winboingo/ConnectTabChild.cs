using System.Windows.Forms;

namespace winboingo
{
    public class ConnectTabChild : UserControl
    {
        public new ConnectTabControl Parent
        {
            get { return (ConnectTabControl)base.Parent; }
        }
    }
}
