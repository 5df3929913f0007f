/*
 * Shows the loaded career and build information and lets the user pick match speed and crowd
 * volume. Load fetches settings from the backend, then preselects each combo box by matching its
 * items' numeric Tag against the value stored in the session, falling back to a fixed index when
 * nothing matches. The selection-changed handlers parse the chosen Tag, store it in the session
 * and save it at once; the crowd handler also applies the volume and announces it.
 */
using JALROVIK.App.Services;
using JALROVIK.App.Models;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;

namespace JALROVIK.App.Views;

public sealed partial class SettingsView : UserControl
{
    private readonly AppServices _services;

    public SettingsView(AppServices services)
    {
        _services = services;
        InitializeComponent();
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            SettingsResponse response = await _services.Backend.InvokeAsync<SettingsResponse>("getSettings");
            if (response.Game.HasActiveGame)
            {
                GameText.Text = $"Club: {response.Game.ClubName}  |  Country: {response.Game.Country}  |  Season: {response.Game.Season}  |  League tier: {response.Game.LeagueTier}  |  Week: {response.Game.WeekNumber}";
            }
            else
            {
                GameText.Text = "No active career loaded.";
            }

            AboutText.Text = response.App.Build + "  |  Version " + AppVersion();
            SelectSpeedComboBySeconds(_services.Session.MatchSpeedSeconds);
            SelectCrowdComboByVolume(_services.Session.CrowdVolume);
            // Status is cleared last, after preselecting the combos, which can raise their
            // SelectionChanged handlers and leave a crowd announcement.
            Announce.SetLiveText(StatusText, string.Empty);
        }
        catch (Exception exception)
        {
            Announce.SetLiveText(StatusText, exception.Message);
        }
    }

    private static string AppVersion()
    {
        Version? version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        return version is null ? "unknown" : $"{version.Major}.{version.Minor}.{version.Build}";
    }

    private void SelectCrowdComboByVolume(int volume)
    {
        foreach (var item in CrowdCombo.Items)
        {
            if (item is ComboBoxItem comboItem &&
                int.TryParse(comboItem.Tag?.ToString(), out int itemVolume) &&
                itemVolume == volume)
            {
                CrowdCombo.SelectedItem = comboItem;
                return;
            }
        }

        // No item carries the stored volume, so the third item is chosen as the default.
        CrowdCombo.SelectedIndex = 2;
    }

    private void CrowdCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (CrowdCombo.SelectedItem is ComboBoxItem item &&
            int.TryParse(item.Tag?.ToString(), out int volume))
        {
            _services.Session.CrowdVolume = volume;
            _services.Session.Save();
            // The session keeps volume as a percentage; it is scaled to 0–1 here, e.g. 50 becomes
            // 0.5.
            Crowd.ApplyVolume(volume / 100.0);
            Announce.SetLiveText(StatusText, volume == 0 ? "Crowd sounds off." : $"Crowd set to {item.Content}.");
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }

    private void SpeedCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (SpeedCombo.SelectedItem is ComboBoxItem item &&
            int.TryParse(item.Tag?.ToString(), out int seconds))
        {
            _services.Session.MatchSpeedSeconds = seconds;
            _services.Session.Save();
        }
    }

    private void SelectSpeedComboBySeconds(int seconds)
    {
        for (int i = 0; i < SpeedCombo.Items.Count; i++)
        {
            if (SpeedCombo.Items[i] is ComboBoxItem item &&
                int.TryParse(item.Tag?.ToString(), out int itemSeconds) &&
                itemSeconds == seconds)
            {
                ListHelpers.SelectIndexSafe(SpeedCombo, i);
                return;
            }
        }

        // No item matches the stored seconds, so the second item is chosen as the default.
        ListHelpers.SelectIndexSafe(SpeedCombo, 1);
    }
}
