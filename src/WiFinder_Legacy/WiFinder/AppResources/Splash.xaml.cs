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
            IAsyncResult ia = null;
            AsyncCallback cb = ar =>
                               {
                                   App.Current.ApplicationInitialize.EndInvoke(ia);
                                   Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Invoker) (Close));
                               };
            ia = App.Current.ApplicationInitialize.BeginInvoke(this, cb, null);
        }
    }
}
