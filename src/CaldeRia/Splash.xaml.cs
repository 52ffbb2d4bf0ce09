/*
 * Shows a splash window that, once loaded, runs the application's initialization delegate on a
 * worker thread and closes itself when that finishes.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace CaldeRia
{
    public partial class Splash : Window
    {
        public Splash()
        {
            InitializeComponent();
            Loaded += Splash_Loaded;
        }

        private void Splash_Loaded(object sender, RoutedEventArgs e)
        {
            // the callback gets its own result: it can run before BeginInvoke returns
            AsyncCallback cb = ar =>
                               {
                                   App.Current.ApplicationInitialize.EndInvoke(ar);
                                   // The callback runs on the worker thread, so Close is posted
                                   // back to the window's dispatcher.
                                   Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Invoker) (Close));
                               };
            App.Current.ApplicationInitialize.BeginInvoke(this, cb, null);
        }
    }
}
