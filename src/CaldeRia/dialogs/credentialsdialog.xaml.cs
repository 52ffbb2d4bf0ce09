/*
 * Lets the user edit the stored username and password. The fields start from Config, and OK writes
 * both back.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldeRia
{
    /// <summary>
    /// Interaction logic for CredentialsDialog.xaml
    /// </summary>
    public partial class CredentialsDialog : Window
    {
        public CredentialsDialog()
        {
            InitializeComponent();
            username.Text = Config.Username;
            username.Focus();
            username.SelectAll();
            password.Password = Config.Password;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string username = this.username.Text;
            string password = this.password.Password;

            Config.Username = username;
            Config.Password = password;
            // The account counts as activated only when both values are non-empty, so clearing
            // either one deactivates it.
            Config.Activated = (username != "" && password != "");
            this.Close();
        }
    }
}
