/*
 * Lets the user fix the score of the next match ahead of play. On load it fetches the match day to
 * label both teams, and disables setting when there is no fixture or the load fails. The set
 * button checks both goal boxes and sends them as "setForcedScore"; the clear button sends
 * "clearForcedScore".
 */
using System;
using System.Text.Json;
using JALROVIK.App.Services;
using Newtonsoft.Json.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace JALROVIK.App.Views;

public partial class SelectScoreView : UserControl
{
    private readonly AppServices _services;

    public SelectScoreView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            var match = await _services.Backend.InvokeAsync<JALROVIK.App.Models.MatchDayResponse>("getMatchDay");
            // A null response throws here and is handled by the catch below, which disables the
            // set button.
            if (match.HasFixture)
            {
                HomeTeamLabel.Text = match.HomeTeam;
                AwayTeamLabel.Text = match.AwayTeam;
                FixtureText.Text = $"{match.HomeTeam} vs {match.AwayTeam}  |  {match.Competition}  |  {match.Stage}  |  {match.Venue} at {match.Stadium}";
            }
            else
            {
                FixtureText.Text = "No upcoming fixture.";
                SetScoreButton.IsEnabled = false;
            }
        }
        catch (Exception ex)
        {
            FixtureText.Text = "Could not load fixture information.";
            Announce.SetLiveText(StatusText, ex.Message);
            SetScoreButton.IsEnabled = false;
        }

        HomeGoalsBox.Focus(FocusState.Programmatic);
    }

    private async void SetScoreButton_Click(object sender, RoutedEventArgs e)
    {
        // Trimmed input must parse as an int and be zero or more: " 2 " gives 2, while "-1",
        // "two", blank text or values beyond int range are rejected. Home is checked first, so
        // focus goes to the first bad box.
        if (!int.TryParse(HomeGoalsBox.Text?.Trim(), out var home) || home < 0)
        {
            Announce.SetLiveText(StatusText, "Enter a valid non-negative number for home goals.");
            HomeGoalsBox.Focus(FocusState.Programmatic);
            return;
        }

        if (!int.TryParse(AwayGoalsBox.Text?.Trim(), out var away) || away < 0)
        {
            Announce.SetLiveText(StatusText, "Enter a valid non-negative number for away goals.");
            AwayGoalsBox.Focus(FocusState.Programmatic);
            return;
        }

        try
        {
            SetScoreButton.IsEnabled = false;
            // The result is dynamic, so its message is read at run time and cast to string; a null
            // message falls back to the built-in confirmation text.
            var result = await _services.Backend.InvokeAsync<dynamic>("setForcedScore", new { homeGoals = home, awayGoals = away });
            Announce.SetLiveText(StatusText, (string)result?.message ?? $"Score set to {home} - {away}. Go to Start Match to kick off.");
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }
        finally
        {
            // Re-enabled after every attempt, whether the call succeeded or failed.
            SetScoreButton.IsEnabled = true;
        }
    }

    private async void ClearScoreButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Clearing has no fixture check and does not disable its button while the call runs.
            var result = await _services.Backend.InvokeAsync<dynamic>("clearForcedScore");
            Announce.SetLiveText(StatusText, (string)result?.message ?? "Forced score cleared.");
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
