/*
 * Shows the end-of-season summary returned by the backend's "getSeasonSummary" call, filling text
 * blocks and lists from one JSON object, and lets the player start the next season or go back.
 * Each field read falls back to a default when its key is missing, so a partial summary still
 * renders. Starting a season calls "startNewSeason", clears the session's active dashboard, and
 * then resets navigation to the main game menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALROVIK.App.Services;
using Newtonsoft.Json.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace JALROVIK.App.Views;

public partial class SeasonEndView : UserControl
{
    private readonly AppServices _services;

    public SeasonEndView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            var summary = await _services.Backend.InvokeAsync<JObject>("getSeasonSummary");
            // Returning here also skips the focus move at the end of the method, so the start
            // button is not focused in this case.
            if (summary == null)
            {
                SeasonText.Text = "Season summary not available.";
                return;
            }

            var season = summary["season"]?.ToString() ?? "Unknown";
            var clubName = summary["clubName"]?.ToString() ?? "";
            var leagueName = summary["leagueName"]?.ToString() ?? "";
            // A missing key gives 0, so a summary without position data reads "finished 0 of 0".
            var position = summary["finalPosition"]?.Value<int>() ?? 0;
            var totalClubs = summary["totalClubs"]?.Value<int>() ?? 0;
            var points = summary["points"]?.Value<int>() ?? 0;
            var goalsFor = summary["goalsFor"]?.Value<int>() ?? 0;
            var goalsAgainst = summary["goalsAgainst"]?.Value<int>() ?? 0;
            var verdict = summary["verdict"]?.ToString() ?? "";
            var prizeMoney = summary["prizeMoney"]?.Value<int>() ?? 0;
            // The currency is put directly before the unformatted amount: prize money 50000 with
            // the default shows "£50000", with no thousands separator.
            var currency = summary["currency"]?.ToString() ?? "£";
            var playoffStatus = summary["playoffStatus"]?.ToString() ?? "";
            var inPlayoffSpot = summary["inPlayoffSpot"]?.Value<bool>() ?? false;

            SeasonText.Text = $"Season {season} complete.\n" +
                              $"{clubName} finished {position} of {totalClubs} in the {leagueName}.\n" +
                              $"Points: {points}. Goals: {goalsFor} scored, {goalsAgainst} conceded.\n" +
                              $"{verdict}";

            if (prizeMoney > 0)
                FinanceText.Text = $"League prize money: {currency}{prizeMoney} has been added to your club balance.";
            else
                FinanceText.Text = "No prize money awarded.";

            // The panel is shown only when the flag is true and the status text is not blank; a
            // status sent with the flag false stays hidden.
            if (inPlayoffSpot && !string.IsNullOrWhiteSpace(playoffStatus))
            {
                PlayoffPanel.Visibility = Visibility.Visible;
                PlayoffText.Text = playoffStatus;
            }
            else
            {
                PlayoffPanel.Visibility = Visibility.Collapsed;
            }

            // League table
            var tableJson = summary["leagueTable"] as JArray;
            if (tableJson != null)
            {
                // Each row becomes one string, such as "3. Club - P46 W20 D10 L16 GD12 Pts 70
                // (Your club)". A missing field prints as empty text, and the list keeps its
                // previous items when there is no table array.
                TableList.ItemsSource = tableJson.Select(r =>
                    $"{r["position"]}. {r["clubName"]} - P{r["played"]} W{r["wins"]} D{r["draws"]} L{r["losses"]} GD{r["goalDifference"]} Pts {r["points"]}" +
                    ((r["isPlayerClub"]?.Value<bool>() ?? false) ? " (Your club)" : string.Empty)).ToList();
            }

            // Awards
            var awardsArr = summary["awards"] as JArray;
            if (awardsArr != null && awardsArr.Count > 0)
            {
                AwardsList.ItemsSource = awardsArr.Select(a => a.ToString()).ToList();
            }
            else
            {
                AwardsList.ItemsSource = new List<string> { "No awards." };
            }

            // Board
            BoardText.Text = summary["boardAssessment"]?.ToString() ?? "The board has no comment.";

            // Contract expiries
            var expiries = summary["contractExpiries"] as JArray;
            if (expiries != null && expiries.Count > 0)
            {
                ExpiryList.ItemsSource = expiries.Select(p => p.ToString()).ToList();
            }
            else
            {
                ExpiryList.ItemsSource = new List<string> { "No contracts expired." };
            }
        }
        catch (Exception ex)
        {
            // Any fields or lists filled before the exception keep their values; only the headline
            // text is replaced.
            SeasonText.Text = "Could not load season summary.";
            Announce.SetLiveText(StatusText, ex.Message);
        }

        // Runs after both success and a caught exception, but not after the early return for a
        // null summary.
        StartNewSeasonButton.Focus(FocusState.Programmatic);
    }

    private async void StartNewSeasonButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The button stays disabled on success because the view is replaced; only the failure
            // path turns it back on.
            StartNewSeasonButton.IsEnabled = false;
            Announce.SetLiveText(StatusText, "Starting new season...");
            var result = await _services.Backend.InvokeAsync<JObject>("startNewSeason");
            var message = result?["message"]?.ToString() ?? "New season started.";
            Announce.SetLiveText(StatusText, message);
            // Cleared before the reset so the menu is not handed the previous season's dashboard
            // object.
            _services.Session.ActiveDashboard = null;
            _services.Navigation.ResetAndNavigate(new MainGameMenuView(_services));
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
            StartNewSeasonButton.IsEnabled = true;
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
