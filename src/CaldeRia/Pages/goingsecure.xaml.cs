/*
 * Hosts the going-secure screen, binding it to the current main view and keeping the state machine
 * it was handed.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldeRia
{
    /// <summary>
    /// Interaction logic for GoingSecure.xaml
    /// </summary>
    public partial class GoingSecure : UserControl
    {
        private FSM _fsm;

        public GoingSecure(FSM fsm)
        {
            InitializeComponent();

            this.DataContext = MainView.Current;

            _fsm = fsm;
        }
    }
}
