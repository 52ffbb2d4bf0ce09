using System.Windows.Forms;

namespace winboingo
{
    /// <summary>
    /// One screen of the connect tab; the tab shows one child at a time.
    /// </summary>
    public class ConnectTabChild : UserControl
    {
        public new ConnectTabControl Parent
        {
            get { return (ConnectTabControl)base.Parent; }
        }

        /// <summary>
        /// Showing a child hides the other children of the connect tab.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (value && base.Parent != null)
            {
                foreach (Control sibling in base.Parent.Controls)
                {
                    if (sibling != this && sibling is ConnectTabChild)
                        sibling.Visible = false;
                }
            }
            base.SetVisibleCore(value);
        }
    }
}
