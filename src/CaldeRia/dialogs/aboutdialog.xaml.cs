/*
 * Shows the about window. It fills two labels by inserting the program's version number and a
 * support code into format strings taken from the resources.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldeRia
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
            version.Content = string.Format(Properties.Resources.AboutVersionFormat, Version.VersionNumber);
            scc.Content = string.Format(Properties.Resources.AboutSCCFormat, Bal.Support.SCCCode); ;
        }
    }
}
