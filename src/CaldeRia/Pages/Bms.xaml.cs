/*
 * Shows a message dialog built from a BmsSpec and turns the user's choice into a transition of the
 * FSM passed to the constructor. On load, the title, message, button labels and first link label
 * are HTML-decoded. One or two buttons are placed, and a Cancel option goes on the left. Each
 * button's Tag holds the option it shows, and the link's Tag holds its URL, so the click handlers
 * read their data from the control itself. Spec must be set before the control loads, because
 * Loaded reads it directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Web;


namespace CaldeRia
{
    public class BmsSpec
    {
        /// <summary>
        /// Copied into the BmsResponse sent for the Login and Url actions, so the FSM gets it back.
        /// </summary>
        public int _cookie;
        public string _title;
        public string _message;
        /// <summary>
        /// Only one or two entries show buttons; any other length hides both.
        /// </summary>
        public Bal.BalBmsButtonOption[] _buttons;
        /// <summary>
        /// May be null; only the first entry is ever shown.
        /// </summary>
        public Bal.BalBmsLinkOption[] _links;
    }

    /// <summary>
    /// Interaction logic for Bms.xaml
    /// </summary>
    public partial class Bms : UserControl
    {
        private FSM _fsm;

        public BmsSpec Spec { get; set; }

        public Bms(FSM fsm)
        {
            InitializeComponent();
            DataContext = MainView.Current;
            _fsm = fsm;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            title.Content = HttpUtility.HtmlDecode(Spec._title);
            message.Text = HttpUtility.HtmlDecode(Spec._message);

            switch (Spec._buttons.Length)
            {
                case 1:
                    // Hidden rather than Collapsed, so the left button's layout space stays and
                    // the single button keeps its right-hand position.
                    leftButton.Visibility = Visibility.Hidden;
                    rightButton.Visibility = Visibility.Visible;
                    rightButton.Content = HttpUtility.HtmlDecode(Spec._buttons[0].Label);
                    rightButton.Tag = Spec._buttons[0];
                    break;
                case 2:
                    leftButton.Visibility = Visibility.Visible;
                    rightButton.Visibility = Visibility.Visible;
                    // A Cancel option goes on the left whatever its index. For example, [Login,
                    // Cancel] puts Cancel on the left and Login on the right. With no Cancel
                    // option, array order is kept.
                    if (Spec._buttons[0].Action == Bal.BalBmsAction.Cancel)
                    {
                        leftButton.Content = HttpUtility.HtmlDecode(Spec._buttons[0].Label);
                        leftButton.Tag = Spec._buttons[0];
                        rightButton.Content = HttpUtility.HtmlDecode(Spec._buttons[1].Label);
                        rightButton.Tag = Spec._buttons[1];
                    }
                    else if (Spec._buttons[1].Action == Bal.BalBmsAction.Cancel)
                    {
                        leftButton.Content = HttpUtility.HtmlDecode(Spec._buttons[1].Label);
                        leftButton.Tag = Spec._buttons[1];
                        rightButton.Content = HttpUtility.HtmlDecode(Spec._buttons[0].Label);
                        rightButton.Tag = Spec._buttons[0];
                    }
                    else
                    {
                        leftButton.Content = HttpUtility.HtmlDecode(Spec._buttons[0].Label);
                        leftButton.Tag = Spec._buttons[0];
                        rightButton.Content = HttpUtility.HtmlDecode(Spec._buttons[1].Label);
                        rightButton.Tag = Spec._buttons[1];
                    }
                    break;
                default:
                    leftButton.Visibility = Visibility.Hidden;
                    rightButton.Visibility = Visibility.Hidden;
                    break;
            }
            // Collapsed first, so a spec with no links leaves no empty space in the layout.
            linkContainer.Visibility = Visibility.Collapsed;
            if (Spec._links != null && Spec._links.Length >= 1)
            {
                linkContainer.Visibility = Visibility.Visible;
                linkText.Text = HttpUtility.HtmlDecode(Spec._links[0].Label);
                link.Tag = Spec._links[0].Url;
            }
        }

        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // The Tag was set on load to the option this button shows, so after a swap the click
            // still runs the option that was displayed.
            Bal.BalBmsButtonOption o = (Bal.BalBmsButtonOption)(button.Tag);
            ExecuteAction(o);
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            Bal.BalBmsButtonOption o = (Bal.BalBmsButtonOption)(button.Tag);
            ExecuteAction(o);
        }

        private void hyperlink_Click(object sender, RoutedEventArgs e)
        {
            var hyperlink = sender as Hyperlink;
            // The URL stored from the first link on load.
            string url = hyperlink.Tag as string;
            Utils.SpawnBrowser(url);
        }

        /// <summary>
        /// Cancel sends the FSM to Discover. Login and Url go online with a BmsResponse holding the
        /// spec's cookie, and Url also passes the option's URL and post data. Popup first sends the
        /// FSM to Discover and then opens the option's URL. An action not listed does nothing.
        /// </summary>
        private void ExecuteAction(Bal.BalBmsButtonOption opt)
        {
            switch (opt.Action)
            {
                case Bal.BalBmsAction.Cancel:
                    _fsm.GoToNext(FSMEvent.Discover);
                    break;
                case Bal.BalBmsAction.Login:
                    BmsResponse r = new BmsResponse() { _cookie = Spec._cookie, _url = null, _postData = null };
                    _fsm.GoToNext(FSMEvent.GoOnline, r);
                    break;
                case Bal.BalBmsAction.Popup:
                    _fsm.GoToNext(FSMEvent.Discover);
                    // Post data is passed only when it has at least one element; null and empty
                    // both use the overload without it.
                    if (opt.UrlPostData == null || opt.UrlPostData.Length <= 0)
                    {
                        Utils.ShowWebPage(MainView.Current, _fsm, opt.Url, null, true, true);
                    }
                    else
                    {
                        Utils.ShowWebPage(MainView.Current, _fsm, opt.Url, null, true, true, opt.UrlPostData);
                    }
                    break;
                case Bal.BalBmsAction.Url:
                    BmsResponse r2 = new BmsResponse() { _cookie = Spec._cookie, _url = opt.Url, _postData = opt.UrlPostData };
                    _fsm.GoToNext(FSMEvent.GoOnline, r2);
                    break;
            }
        }
    }
}
