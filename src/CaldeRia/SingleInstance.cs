using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Shell
{
    /// <summary>
    /// Keeps one instance of the application per user session: the first start owns a named event;
    /// a later start sets it and exits, and the first instance then gets SignalExternalCommandLineArgs
    /// on its UI thread. The later start's arguments are not carried over.
    /// </summary>
    public static class SingleInstance<TApp> where TApp : Application, ISingleInstanceApp
    {
        private static EventWaitHandle _signal;
        private static RegisteredWaitHandle _wait;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            bool createdNew;
            _signal = new EventWaitHandle(false, EventResetMode.AutoReset, uniqueName + ":SingleInstance", out createdNew);
            if (!createdNew)
            {
                _signal.Set();
                _signal.Close();
                _signal = null;
                return false;
            }

            _wait = ThreadPool.RegisterWaitForSingleObject(_signal, OnSignalled, null, Timeout.Infinite, false);
            return true;
        }

        public static void Cleanup()
        {
            if (_wait != null)
            {
                _wait.Unregister(null);
                _wait = null;
            }
            if (_signal != null)
            {
                _signal.Close();
                _signal = null;
            }
        }

        private static void OnSignalled(object state, bool timedOut)
        {
            Application app = Application.Current;
            if (app == null)
                return;

            app.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (DispatcherOperationCallback)delegate
            {
                ((TApp)app).SignalExternalCommandLineArgs(new string[0]);
                return null;
            }, null);
        }
    }
}
