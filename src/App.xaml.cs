/*
 * Routes startup, shutdown and every unhandled-exception source into one shared logger instance.
 * OnStartup writes a start entry and subscribes three handlers. UI-thread exceptions are logged,
 * marked handled so the app keeps running, and reported to the user with a warning box. App-domain
 * exceptions are only logged. Unobserved task exceptions are logged and then marked observed.
 */
using System.Windows;
using TorveVia.Toolkit.Services;

namespace TorveVia.Toolkit;

public partial class App : Application
{
    private readonly ToolkitLogger _logger = new();

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        _logger.Info("TorveVia Toolkit starting.");

        DispatcherUnhandledException += App_DispatcherUnhandledException;

        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _logger.Info("TorveVia Toolkit exiting.");

        base.OnExit(e);
    }

    private void App_DispatcherUnhandledException(
        object sender,
        System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        _logger.Error("Unhandled UI exception.", e.Exception);

        // Setting Handled stops WPF from shutting the application down after this exception.
        e.Handled = true;

        MessageBox.Show(
            "TorveVia Toolkit ran into an unexpected issue. The error was saved to the support log.",
            "TorveVia Toolkit",
            MessageBoxButton.OK,
            MessageBoxImage.Warning);
    }

    private void CurrentDomain_UnhandledException(
        object sender,
        UnhandledExceptionEventArgs e)
    {
        // ExceptionObject is typed as object and need not be an Exception, so the fallback logs
        // the message without one.
        if (e.ExceptionObject is Exception ex)
        {
            _logger.Error("Unhandled application exception.", ex);
            return;
        }

        _logger.Error("Unhandled application exception.");
    }

    private void TaskScheduler_UnobservedTaskException(
        object? sender,
        System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
    {
        _logger.Error("Unhandled background task exception.", e.Exception);
        e.SetObserved();
    }
}
