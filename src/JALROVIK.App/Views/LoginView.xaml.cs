/*
 * Signs a user in by checking that both fields are filled, asking the cloud service to log in, and
 * then trying a backend "login" call whose failure is ignored. Only after the cloud login succeeds
 * is the session marked authenticated, given the cloud's username and saved. After that,
 * navigation is reset to the front menu. Failures are written to the status text through
 * Announce.SetLiveText, and keyboard focus is moved to the control the user should act on next.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using JALROVIK.App.Services;
using JALROVIK.App.Models;

namespace JALROVIK.App.Views;

public sealed partial class LoginView : UserControl
{
    private readonly AppServices _services;

    public LoginView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        UsernameTextBox.Focus(FocusState.Keyboard);
    }

    private async void LoginButton_Click(object sender, RoutedEventArgs e)
    {
        // Clears any earlier status first, so an old error is not left showing next to a new one.
        Announce.SetLiveText(StatusText, string.Empty);
        // The username is trimmed but the password is kept exactly as typed; a password made only
        // of spaces still fails the check below.
        var username = UsernameTextBox.Text.Trim();
        var password = PasswordBox.Password;

        if (string.IsNullOrWhiteSpace(username))
        {
            Announce.SetLiveText(StatusText, "Please enter your username.");
            UsernameTextBox.Focus(FocusState.Keyboard);
            return;
        }
        if (string.IsNullOrWhiteSpace(password))
        {
            Announce.SetLiveText(StatusText, "Please enter your password.");
            PasswordBox.Focus(FocusState.Keyboard);
            return;
        }

        // The button stays disabled while the login call is awaited, so a second click cannot
        // start another attempt.
        if (sender is not Button btn) return;
        btn.IsEnabled = false;
        Announce.SetLiveText(StatusText, "Signing in...");
        AppLogger.Info($"Login attempt started for '{username}'.");

        try
        {
            var (ok, message) = await _services.Cloud.LoginAsync(username, password);
            if (!ok)
            {
                Announce.SetLiveText(StatusText, message);
                btn.IsEnabled = true;
                btn.Focus(FocusState.Keyboard);
                return;
            }

            // Any exception from the backend call is swallowed, so the cloud login alone decides
            // whether sign-in succeeds.
            try { await _services.Backend.InvokeAsync<BootstrapData>("login", new { username, password }); }
            catch { /* local data sync optional */ }

            _services.Session.IsAuthenticated = true;
            _services.Session.IsGuest = false;
            // Stores the username reported by the cloud service, not the typed text.
            _services.Session.Username = _services.Cloud.Username;
            _services.Session.Save();

            Announce.SetLiveText(StatusText, "Login successful.");
            // Enqueued instead of run inline, so the view switch happens only after this handler,
            // including its finally block, has finished.
            DispatcherQueue.TryEnqueue(() =>
                _services.Navigation.ResetAndNavigate(new FrontMenuView(_services)));
        }
        catch (Exception ex)
        {
            AppLogger.Error("Login failed.", ex);
            Announce.SetLiveText(StatusText, ex.Message);
            btn.Focus(FocusState.Keyboard);
        }
        finally
        {
            btn.IsEnabled = true;
        }
    }

    private void CreateAccountButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new RegisterView(_services), true);
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
