/*
 * Loads the current saved game through the backend when the local load button is pressed. It then
 * stores the returned dashboard in the shared session and marks a local save as present.
 */
using System;
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace JALROVIK.App.Views;

public sealed partial class LoadGameView : UserControl
{
    private readonly AppServices _services;

    public LoadGameView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
        => ListHelpers.FocusWhenReady(LoadLocalButton);

    private async void LoadLocalButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var result = await _services.Backend.InvokeAsync<DashboardResponse>("loadCurrentGame");
            _services.Session.ActiveDashboard = result.Dashboard;
            _services.Session.HasLocalSave = true;
            // The reset form of navigation runs only after the session is filled. On failure the
            // view stays and only the status text changes.
            _services.Navigation.ResetAndNavigate(new MainGameMenuView(_services));
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
        => _services.Navigation.GoBack();
}
