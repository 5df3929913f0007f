/*
 * Offers the entry choices: create an account, log in, continue as a guest, or quit. On load it
 * focuses the create-account button and fetches "bootstrap" data from the backend. It copies the
 * login state, username and save counts into the session and saves it. Any failure during that
 * fetch is swallowed and leaves the session untouched. Choosing guest marks the session as an
 * unauthenticated guest, saves it, and resets navigation to the front menu.
 */
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;

namespace JALROVIK.App.Views;

public sealed partial class WelcomeView : UserControl
{
    private readonly AppServices _services;

    public WelcomeView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        CreateAccountButton.Focus(FocusState.Programmatic);
        try
        {
            var boot = await _services.Backend.InvokeAsync<BootstrapData>("bootstrap");
            _services.Session.IsAuthenticated = boot.Auth.LoggedIn;
            // A user counts as a guest only when not logged in and no username is known. A
            // logged-out user who still has a username stays a non-guest.
            _services.Session.IsGuest = !boot.Auth.LoggedIn && string.IsNullOrWhiteSpace(boot.Auth.Username);
            _services.Session.Username = boot.Auth.Username;
            _services.Session.HasLocalSave = boot.Menu.HasLocalSave;
            _services.Session.CloudSaveCount = boot.Menu.CloudSaveCount;
            _services.Session.Save();
        }
        catch
        {
        }
    }

    private void CreateAccountButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new RegisterView(_services), true);
    }

    private void LoginButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new LoginView(_services), true);
    }

    private void GuestButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Session.IsAuthenticated = false;
        _services.Session.IsGuest = true;
        _services.Session.Username = "Guest";
        _services.Session.Save();
        _services.Navigation.ResetAndNavigate(new FrontMenuView(_services));
    }

    private void QuitButton_Click(object sender, RoutedEventArgs e)
    {
        Application.Current.Exit();
    }
}
