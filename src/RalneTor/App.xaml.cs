/*
 * Keeps a single running instance: startup takes a named system mutex, and a process that finds
 * the mutex already created asks the application to shut down.
 */
using System.Threading;
using System.Windows;

namespace RalneTor
{
    public partial class App : Application
    {
        private static Mutex _mutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            _mutex = new Mutex(true, "PriraTec", out createdNew);
            if (!createdNew)
            {
                Application.Current.Shutdown();
            }
            base.OnStartup(e);
        }
    }
}
