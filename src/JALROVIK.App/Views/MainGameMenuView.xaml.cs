/*
 * Shows the home screen of a career from the dashboard cached in the session. If that dashboard is
 * missing or has no club name, it fetches one with "getDashboard" and caches it. From the
 * dashboard it fills the labels, the button captions and the accessible names. Next Week either
 * advances the game with "advanceWeek", caches the returned dashboard and rebuilds this view, or,
 * once the league week has passed the total weeks, calls "triggerSeasonEnd" and resets navigation
 * to the season-end view. The other buttons push submenus, and Back resets navigation to the front
 * menu.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Automation;
using Newtonsoft.Json.Linq;
using JALROVIK.App.Services;
using JALROVIK.App.Models;

namespace JALROVIK.App.Views;

public sealed partial class MainGameMenuView : UserControl
{
    private readonly AppServices _services;

    public MainGameMenuView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // A cached dashboard without a club name is treated as not loaded and is fetched
            // again.
            var d = _services.Session.ActiveDashboard;
            if (d == null || string.IsNullOrWhiteSpace(d.Club?.Name))
            {
                d = await _services.Backend.InvokeAsync<DashboardData>("getDashboard");
                _services.Session.ActiveDashboard = d;
            }

            if (d != null && !string.IsNullOrWhiteSpace(d.Club?.Name))
            {
                // Falls back to "£" when the club has no currency symbol.
                string currency = string.IsNullOrWhiteSpace(d.Club.CurrencySymbol) ? "£" : d.Club.CurrencySymbol;
                ClubNameText.Text = d.Club.Name;
                if (!string.IsNullOrWhiteSpace(d.CurrentDate))
                {
                    CurrentDateText.Text = d.CurrentDate;
                    AutomationProperties.SetName(CurrentDateText, $"Current date: {d.CurrentDate}");
                }
                LeagueBannerText.Text = $"League: {d.League.Name}  |  {d.Club.Country}";
                AutomationProperties.SetName(LeagueBannerText, $"You are playing in the {d.League.Name} in {d.Club.Country}");
                SummaryText.Text =
                    $"Budget: {Numbers.SpokenMoney(d.Club.Budget, currency)}  |  " +
                    $"Transfer Budget: {Numbers.SpokenMoney(d.Club.TransferBudget, currency)}  |  " +
                    $"Weekly Wages: {Numbers.SpokenMoney(d.Club.WeeklyWages, currency)}";
                FixtureText.Text = d.Fixture.HasFixture
                    ? $"Next match: {d.Fixture.Opponent} ({d.Fixture.Competition}, {d.Fixture.Venue})"
                    : "No fixture scheduled.";
                LeagueText.Text =
                    $"Position: {d.League.Position} of {d.League.ClubCount}  |  " +
                    $"Week {d.League.Week} of {d.League.TotalWeeks}  |  Season {d.League.Season}";
                // The season counts as over once the week is past the last one, for example week
                // 39 of 38; the same button then starts the next season.
                bool seasonEnded = d.League.Week > d.League.TotalWeeks;
                NextWeekButton.Content = seasonEnded ? "Start Next Season" : "Next Week";
                NextWeekButton.Visibility = Visibility.Visible;
                // With 3 unread messages the caption becomes "Inbox (3 unread)"; with 0 it is just
                // "Inbox".
                InboxButton.Content = d.Inbox.Unread > 0 ? $"Inbox ({d.Inbox.Unread} unread)" : "Inbox";
                ListHelpers.FocusWhenReady(InboxButton);
                Announce.Say(ClubNameText,
                    $"{d.Club.Name}. {d.CurrentDate}. {d.League.Name}, position {d.League.Position} of {d.League.ClubCount}, week {d.League.Week}.");
            }
            else
            {
                // Reached when even the fetched dashboard has no club name, so the screen shows a
                // placeholder.
                ClubNameText.Text = "Home";
                SummaryText.Text = "No active career data loaded.";
                InboxButton.Focus(FocusState.Keyboard);
            }
        }
        catch (Exception ex)
        {
            // Errors from the fetch or from filling the labels end up here; the exception message
            // replaces the summary.
            ClubNameText.Text = "Home";
            SummaryText.Text = ex.Message;
            InboxButton.Focus(FocusState.Keyboard);
        }
    }

    private void InboxButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new InboxView(_services), true);
    }

    private void SquadButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new SquadMenuView(_services), true);
    }

    private void MatchButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new MatchMenuView(_services), true);
    }

    private void TransfersButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new TransferMenuView(_services), true);
    }

    private async void NextWeekButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Disabled for the duration of the backend calls. It is re-enabled only on the error
            // and season-end paths, because a successful advance replaces this view anyway.
            NextWeekButton.IsEnabled = false;
            SummaryText.Text = "Advancing...";

            var dashboard = _services.Session.ActiveDashboard;
            if (dashboard == null || string.IsNullOrWhiteSpace(dashboard.Club?.Name))
            {
                dashboard = await _services.Backend.InvokeAsync<DashboardData>("getDashboard");
                _services.Session.ActiveDashboard = dashboard;
            }
            // First check: if the season is already over, season end is triggered instead of
            // advancing the week.
            if (dashboard != null && dashboard.League.Week > dashboard.League.TotalWeeks)
            {
                await _services.Backend.InvokeAsync<object>("triggerSeasonEnd");
                NextWeekButton.IsEnabled = true;
                _services.Navigation.ResetAndNavigate(new SeasonEndView(_services));
                return;
            }

            // If the response has a "dashboard" property, it replaces the cached dashboard; if
            // not, the old one stays in place.
            var result = await _services.Backend.InvokeAsync<JObject>("advanceWeek");
            var dash = result?["dashboard"];
            if (dash != null) _services.Session.ActiveDashboard = dash.ToObject<DashboardData>();

            // Second check: it catches the advance that ends the season, for example moving week
            // 38 of 38 on to week 39.
            if (_services.Session.ActiveDashboard?.League != null &&
                _services.Session.ActiveDashboard.League.Week > _services.Session.ActiveDashboard.League.TotalWeeks)
            {
                await _services.Backend.InvokeAsync<object>("triggerSeasonEnd");
                NextWeekButton.IsEnabled = true;
                _services.Navigation.ResetAndNavigate(new SeasonEndView(_services));
                return;
            }

            // A fresh instance is built so that its Loaded handler reads the newly cached
            // dashboard.
            _services.Navigation.ResetAndNavigate(new MainGameMenuView(_services));
        }
        catch (Exception ex)
        {
            SummaryText.Text = ex.Message;
            NextWeekButton.IsEnabled = true;
        }
    }

    private void ClubButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new ClubMenuView(_services), true);
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new SaveGameView(_services), true);
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        // Resets navigation rather than going back, so the game screens are cleared from the
        // history.
        _services.Navigation.ResetAndNavigate(new FrontMenuView(_services));
    }
}
