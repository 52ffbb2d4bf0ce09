using System.Windows.Forms;

namespace winboingo
{
    public class AboutForm : DraviniaForm
    {
    }
}
