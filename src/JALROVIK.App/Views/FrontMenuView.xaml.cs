/*
 * Drives the front menu. On load it asks the backend whether a local save exists, stores that on
 * the session and labels the Continue button to match. Continue loads the current game into the
 * session's dashboard before opening the main game menu. The other buttons open new views that
 * share the same services object, and Quit exits the application.
 */
using JALROVIK.App.Services;
using Microsoft.UI.Xaml.Controls;

namespace JALROVIK.App.Views;

public partial class FrontMenuView : UserControl
{
    private readonly AppServices _services;

    public FrontMenuView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        try
        {
            var bootstrap = await _services.Backend.InvokeAsync<Models.BootstrapData>("bootstrap");
            // If bootstrap throws, HasLocalSave keeps whatever value the session already had, and
            // the code below still runs to label the buttons from it.
            _services.Session.HasLocalSave = bootstrap.Menu.HasLocalSave;
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }

        ContinueButton.Content = _services.Session.HasLocalSave ? "Continue" : "Continue (No Local Save)";
        // Initial focus goes to New Game, which works whether or not a save exists.
        NewGameButton.Focus(Microsoft.UI.Xaml.FocusState.Programmatic);
    }

    private void NewGameButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new NewGameView(_services), true);
    }

    private async void ContinueButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // Without a local save the backend is not called, and the user is pointed to New Game
        // instead.
        if (!_services.Session.HasLocalSave)
        {
            Announce.SetLiveText(StatusText, "There is no saved career on this computer yet. Choose New Game to start one.");
            return;
        }
        try
        {
            var dashboardResponse = await _services.Backend.InvokeAsync<Models.DashboardResponse>("loadCurrentGame");
            // The loaded dashboard is stored on the session before navigating. If loading throws,
            // the user stays on this menu and sees the error message.
            _services.Session.ActiveDashboard = dashboardResponse.Dashboard;
            _services.Navigation.Navigate(new MainGameMenuView(_services), true);
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private void LoadGameButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new LoadGameView(_services), true);
    }

    private void SaveGameButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new SaveGameView(_services), true);
    }

    private void MultiplayerButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new MultiplayerView(_services), true);
    }

    private void SettingsButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new SettingsView(_services), true);
    }

    private void QuitButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        Microsoft.UI.Xaml.Application.Current.Exit();
    }
}
