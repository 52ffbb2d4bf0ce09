/*
 * Page with no handlers of its own; it only stores the FSM it is given.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldeRia
{
    public partial class NoWiFiAvailable : UserControl
    {
        private FSM _fsm;

        public NoWiFiAvailable(FSM fsm)
        {
            InitializeComponent();
            _fsm = fsm;
        }
    }
}
