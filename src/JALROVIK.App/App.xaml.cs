using Microsoft.UI.Xaml;

namespace JALROVIK.App;

public partial class App : Application
{
    public static MainWindow? Window { get; private set; }

    public App()
    {
        InitializeComponent();
        // Any exception that reaches the XAML layer is logged here. Handled is left unset, so this
        // only records the exception.
        UnhandledException += (_, e) => Services.AppLogger.Error("Unhandled exception", e.Exception);
    }

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        Window = new MainWindow();
        Window.Activate();
    }
}
