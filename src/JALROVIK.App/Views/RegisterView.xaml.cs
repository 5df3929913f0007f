/*
 * Collects a username, email and password, checks them here, then registers the account through
 * the cloud service. If that succeeds, it also sends a backend "register" call, marks the session
 * as a signed-in non-guest user, saves the session and moves to the front menu. Checks stop at the
 * first field that fails, show its message in the live status text and move focus to that field.
 * Other buttons go to the login view or back.
 */
using JALROVIK.App.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;

namespace JALROVIK.App.Views;

public sealed partial class RegisterView : UserControl
{
    private readonly AppServices _services;

    public RegisterView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        UsernameTextBox.Focus(FocusState.Programmatic);
    }

    private async void CreateAccountButton_Click(object sender, RoutedEventArgs e)
    {
        // Clearing the status first keeps an earlier error from staying announced while the new
        // attempt is checked.
        Announce.SetLiveText(StatusText, string.Empty);
        var username = UsernameTextBox.Text.Trim();
        var email = EmailTextBox.Text.Trim();
        var password = PasswordBox.Password;
        var confirm = ConfirmPasswordBox.Password;

        // Length is measured after trimming, so "  ab " counts as 2 characters and fails.
        if (string.IsNullOrWhiteSpace(username) || username.Length < 3)
        {
            Announce.SetLiveText(StatusText, "Username must be at least 3 characters.");
            UsernameTextBox.Focus(FocusState.Programmatic);
            return;
        }

        // The only format rule is an "@" somewhere in the text, so "a@" passes.
        if (string.IsNullOrWhiteSpace(email) || !email.Contains("@"))
        {
            Announce.SetLiveText(StatusText, "Please enter a valid email address.");
            EmailTextBox.Focus(FocusState.Programmatic);
            return;
        }

        // Passwords are not trimmed, so inner or outer spaces count toward the six-character
        // minimum, but an all-whitespace password is rejected.
        if (string.IsNullOrWhiteSpace(password) || password.Length < 6)
        {
            Announce.SetLiveText(StatusText, "Password must be at least 6 characters.");
            PasswordBox.Focus(FocusState.Programmatic);
            return;
        }

        if (password != confirm)
        {
            Announce.SetLiveText(StatusText, "Passwords do not match.");
            ConfirmPasswordBox.Focus(FocusState.Programmatic);
            return;
        }

        // The sending button is needed so it can be disabled during the request; if the event did
        // not come from a Button, nothing is sent.
        if (sender is not Button button)
        {
            return;
        }

        button.IsEnabled = false;
        Announce.SetLiveText(StatusText, "Creating account...");
        AppLogger.Info($"Register attempt started for '{username}'.");

        try
        {
            // On a false result the cloud message is shown and the user can try again; the session
            // is not touched.
            var (ok, message) = await _services.Cloud.RegisterAsync(username, email, password);
            if (!ok)
            {
                Announce.SetLiveText(StatusText, message);
                button.IsEnabled = true;
                button.Focus(FocusState.Programmatic);
                return;
            }

            try
            {
                // Any exception from this backend call is discarded, so success from the cloud
                // service alone is enough to continue to sign-in.
                await _services.Backend.InvokeAsync<Models.BootstrapData>("register", new
                {
                    username,
                    email,
                    password,
                });
            }
            catch
            {
            }

            _services.Session.IsAuthenticated = true;
            _services.Session.IsGuest = false;
            // The username is read back from the cloud service after registration, not taken from
            // the typed field.
            _services.Session.Username = _services.Cloud.Username;
            _services.Session.Save();

            Announce.SetLiveText(StatusText, "Account created successfully.");

            // Navigation is queued on the dispatcher, so it runs from the queue rather than inside
            // this handler.
            DispatcherQueue.TryEnqueue(() =>
            {
                _services.Navigation.ResetAndNavigate(new FrontMenuView(_services));
            });
        }
        catch (Exception exception)
        {
            AppLogger.Error("Register failed.", exception);
            Announce.SetLiveText(StatusText, exception.Message);
            button.Focus(FocusState.Programmatic);
        }
        finally
        {
            // This runs on every path, including success and the early return after a failed cloud
            // result.
            button.IsEnabled = true;
        }
    }
    
    private void LoginInsteadButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new LoginView(_services), true);
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
