/*
 * At startup, hands off to a temp copy of the updater and exits if this copy runs inside the
 * --extractto folder; otherwise it opens MainWindow to run the update.
 */
using System.Windows;
using WebApplicationUpdater.Service;

namespace WebApplicationUpdater;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        if (UpdateLauncher.TryRelaunchIfRunningFromExtractTarget(e.Args))
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Shutdown();
            return;
        }

        base.OnStartup(e);
        var window = new MainWindow();
        window.Show();
    }
}
