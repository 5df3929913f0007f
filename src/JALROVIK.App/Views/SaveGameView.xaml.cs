/*
 * Shows which career is loaded, if any, and saves it on request through the backend "saveGame"
 * call. Progress and the outcome are reported in a live status text.
 */
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JALROVIK.App.Views;

public sealed partial class SaveGameView : UserControl
{
    private readonly AppServices _services;

    public SaveGameView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // A missing dashboard, club or name each gives null, which selects the no-career message.
        var club = _services.Session.ActiveDashboard?.Club?.Name;
        AccountText.Text = string.IsNullOrWhiteSpace(club)
            ? "No career is loaded, so there is nothing to save yet. Start one with New Game, or load the one on this computer."
            : $"{club}. Your career is saved on this computer, and the game also saves itself as you play.";
        ListHelpers.FocusWhenReady(SaveLocalButton);
    }

    private async void SaveLocalButton_Click(object sender, RoutedEventArgs e)
    {
        Announce.SetLiveText(StatusText, "Saving...");
        try
        {
            // The returned object is not read; only whether the call throws decides between the
            // success and failure messages.
            await _services.Backend.InvokeAsync<JObject>("saveGame", null);
            Announce.SetLiveText(StatusText, "Career saved.");
        }
        catch (Exception exception)
        {
            Announce.SetLiveText(StatusText, $"Save failed: {exception.Message}");
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
