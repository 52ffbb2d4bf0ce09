using System.Windows.Controls;

namespace CaldeRia
{
    /// <summary>
    /// Interaction logic for Online.xaml
    /// </summary>
    public partial class Online : UserControl
    {
        private FSM _fsm;

        public Online(FSM fsm)
        {
            InitializeComponent();
            // Bindings resolve against MainView.Current, which must exist before this page is
            // built.
            DataContext = MainView.Current;

            // Keep reference to FSM
            _fsm = fsm;
        }
    }
}
