using JALROVIK.App.Services;
using JALROVIK.App.Views;
using Microsoft.UI.Xaml;

namespace JALROVIK.App;

public sealed partial class MainWindow : Window
{
    private readonly AppServices _services = new();

    public MainWindow()
    {
        InitializeComponent();
        // The session has to be loaded before the first view is chosen, because IsAuthenticated
        // picks between the front menu and the welcome view.
        _services.Session.Load();
        _services.Navigation.Attach(Host);
        _services.Navigation.ResetAndNavigate(_services.Session.IsAuthenticated
            ? new FrontMenuView(_services)
            : new WelcomeView(_services));
        // Closing the window disposes the backend client, which kills the child process so it does
        // not outlive the app.
        Closed += (_, _) => _services.Backend.Dispose();
    }

    // The XamlRoot dialogs attach to.
    public XamlRoot Root => Host.XamlRoot;
}
