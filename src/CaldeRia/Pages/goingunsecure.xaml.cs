/*
 * Hosts the going-unsecure screen, binding it to the current main view and holding the state
 * machine passed in by its creator.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldeRia
{
    /// <summary>
    /// Interaction logic for GoingUnsecure.xaml
    /// </summary>
    public partial class GoingUnsecure : UserControl
    {
        private FSM _fsm;

        public GoingUnsecure(FSM fsm)
        {
            InitializeComponent();

            this.DataContext = MainView.Current;

            _fsm = fsm;
        }
    }
}
