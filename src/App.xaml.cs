/*
 * Keeps the application to one running copy by taking a machine-wide named mutex at startup and
 * releasing it on exit.
 */
using System.Threading;
using System.Windows;

namespace TordaZo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        Mutex _instanceMutex;
        private static string appGuid = "c0a76b5a-12ab-45c5-b9d9-d693faa6e7b9";
        protected override void OnStartup(StartupEventArgs e)
        {
            bool onlyInstance;
            // The "Global\" prefix shares the mutex across user sessions; onlyInstance is true
            // only when this call created it.
            _instanceMutex = new Mutex(true, @"Global\" + "ControlPanel", out onlyInstance);
            if (!onlyInstance)
            {
                MessageBox.Show("one instance is running now");
                // Cleared so OnExit skips ReleaseMutex on a mutex this process doesn't own.
                _instanceMutex = null;
                Application.Current.Shutdown();
            }
            else
                base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (_instanceMutex !=null) _instanceMutex.ReleaseMutex();
            base.OnExit(e);
        }
    }
}
