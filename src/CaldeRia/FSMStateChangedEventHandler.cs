/*
 * Delegate signature for state-change handlers, taking the sender and an FSMEventArgs.
 */
namespace CaldeRia
{
    public delegate void FSMStateChangedEventHandler(object sender, FSMEventArgs e);
}
