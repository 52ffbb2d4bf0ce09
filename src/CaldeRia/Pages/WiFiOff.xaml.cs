/*
 * Page with no handlers of its own; it only keeps the given FSM.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldeRia
{
    public partial class WiFiOff : UserControl
    {
        private FSM _fsm;

        public WiFiOff(FSM fsm)
        {
            InitializeComponent();
            _fsm = fsm;
        }
    }
}
