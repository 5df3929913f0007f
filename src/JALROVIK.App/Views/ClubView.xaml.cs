/*
 * Fetches a club's profile and honours from the backend when the control loads and shows them as a
 * list of text lines, echoing the selected line into a detail text. A successful load selects the
 * first line and clears the status. A failed load empties the list and shows the error message as
 * status. The back button hands control to the navigation service.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using JALROVIK.App.Services;
using JALROVIK.App.Models;

namespace JALROVIK.App.Views;

/// <summary>
/// Club hub: club profile and honours.
/// </summary>
public sealed partial class ClubView : UserControl
{
    private readonly AppServices _services;

    public ClubView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // The result is bound dynamically, so the property paths below are not checked at
            // compile time, and any exception they raise falls to the catch block.
            var d = await _services.Backend.InvokeAsync<dynamic>("getClubHub", null);
            var infoLines = new List<string>();
            infoLines.Add($"Club name: {d.club.name}");
            infoLines.Add($"Country: {d.club.country}");
            infoLines.Add($"Stadium: {d.club.stadium}");
            infoLines.Add($"Major honours won: {d.summary.trophyCount}");
            infoLines.Add($"All-time top scorer: {d.summary.recordTopScorer} with {d.summary.recordTopScorerGoals} goals");
            infoLines.Add($"Most appearances: {d.summary.mostAppearancesPlayer} with {d.summary.mostAppearances} matches");
            infoLines.Add($"Highest league finish: {d.summary.highestLeagueFinish}");

            ClubInfoList.ItemsSource = infoLines;
            if (infoLines.Count > 0)
            {
                ListHelpers.SelectAndFocusIndex(ClubInfoList, 0);
                DetailText.Text = infoLines[0];
            }
            // Clearing the live status removes any error text left from an earlier failed load.
            Announce.SetLiveText(StatusText, string.Empty);
        }
        catch (Exception ex)
        {
            ClubInfoList.ItemsSource = null;
            DetailText.Text = "Club data could not be loaded.";
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private void ClubInfoList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The type check skips a null selection, so clearing the selection keeps the last detail
        // text.
        if (ClubInfoList.SelectedItem is string s)
        {
            DetailText.Text = s;
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
