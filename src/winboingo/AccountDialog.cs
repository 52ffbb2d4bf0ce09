using System.Windows.Forms;

namespace winboingo
{
    public class AccountDialog : DraviniaForm
    {
        internal void ContactUs() { }
    }
}
