/*
 * Builds the match menu. On load it asks the backend for match-day data, fills the summary text
 * and a list of fixture detail lines, and disables the start and squad buttons when there is no
 * fixture. Each menu button creates a new view with the same shared services and hands it to the
 * navigation service. Back returns to the previous view.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using JALROVIK.App.Services;
using JALROVIK.App.Models;

namespace JALROVIK.App.Views
{
    public partial class MatchMenuView : UserControl
    {
        /// <summary>
        /// Shared services from the caller, used for the backend call and for every navigation.
        /// </summary>
        private readonly AppServices _services;

        public MatchMenuView(AppServices services)
        {
            InitializeComponent();
            _services = services;
        }

        /// <summary>
        /// Any exception from the backend call is caught below, so this async void event handler
        /// does not let it escape.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var md = await _services.Backend.InvokeAsync<MatchDayResponse>("getMatchDay", null);

                if (md.HasFixture)
                {
                    // Only the exact string "Home" picks the away team as opponents; any other
                    // venue value, null included, picks the home team.
                    var opp = (md.Venue == "Home") ? md.AwayTeam : md.HomeTeam;
                    SummaryText.Text =
                        $"Next match: {md.HomeTeam} vs {md.AwayTeam} – {md.Competition}, {md.Stage}";

                    var items = new List<string>
                    {
                        "Opponents: " + opp,
                        "Competition: " + md.Competition,
                        "Round / Stage: " + md.Stage,
                        "Venue: " + ((md.Venue == "Home") ? "Home" : "Away")
                    };
                    if (md.Week > 0) items.Add($"Week: {md.Week}");
                    // A capacity of zero or less skips all three lines: capacity, attendance and
                    // ticket price.
                    if (md.StadiumCapacity > 0)
                    {
                        bool isHome = md.Venue == "Home";
                        items.Add($"{(isHome ? "Stadium" : "Away ground")} capacity: {md.StadiumCapacity}");
                        items.Add($"Estimated attendance: {md.ExpectedAttendance}");
                        items.Add($"{(isHome ? "Ticket" : "Away ground ticket")} price: {md.TicketPrice}");
                    }
                    // Eleven is the threshold, so a count of 9 adds "only 9 players selected" with
                    // a prompt to pick the squad.
                    if (md.SelectedCount >= 11)
                        items.Add($"Squad selected: {md.SelectedCount} players");
                    else
                        items.Add($"Squad: only {md.SelectedCount} players selected – use Select Match Day Squad.");

                    FixtureInfoList.ItemsSource = items;
                    // This branch always adds at least four lines, so the first line is always
                    // selected.
                    if (items.Count > 0) ListHelpers.SelectIndexSafe(FixtureInfoList, 0);
                }
                else
                {
                    SummaryText.Text = "No upcoming fixture.";
                    FixtureInfoList.ItemsSource = new[] { "No match scheduled this week." };
                    StartMatchButton.IsEnabled = false;
                    SelectSquadButton.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                // The message from the exception is shown as the only list line, and the buttons
                // stay as they were.
                SummaryText.Text = "Could not load fixture information.";
                FixtureInfoList.ItemsSource = new[] { ex.Message };
            }
            // This runs after the fixture, no-fixture and error branches alike.
            SelectSquadButton.Focus(FocusState.Programmatic);
        }

        private void StartMatchButton_Click(object sender, RoutedEventArgs e)
        {
            _services.Navigation.Navigate(new MatchDayView(_services), true);
        }

        private void SelectSquadButton_Click(object sender, RoutedEventArgs e)
        {
            _services.Navigation.Navigate(new MatchDaySquadView(_services), true);
        }

        private void LeagueTableButton_Click(object sender, RoutedEventArgs e)
        {
            _services.Navigation.Navigate(new LeagueTableView(_services), true);
        }

        private void SelectScoreButton_Click(object sender, RoutedEventArgs e)
        {
            _services.Navigation.Navigate(new SelectScoreView(_services), true);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            _services.Navigation.GoBack();
        }
    }
}
