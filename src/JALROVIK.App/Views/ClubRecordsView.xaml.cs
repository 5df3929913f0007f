/*
 * Fetches the club's records from the backend when the view loads and turns each record field into
 * a display line, with all-time records first and then a season block. The lines fill a list, and
 * the selected line is copied into a detail text area. Load failures show an error summary and the
 * exception message instead. The back button returns through the shared navigation service.
 */
using System.Collections.Generic;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json.Linq;

namespace JALROVIK.App.Views;

public partial class ClubRecordsView : UserControl
{
    /// <summary>
    /// Supplies the backend call used on load and the navigation used by the back button.
    /// </summary>
    private readonly AppServices _services;
    /// <summary>
    /// Rebuilt on each load: it is cleared before refilling and then bound as the list's item
    /// source.
    /// </summary>
    private readonly List<string> _items = new();

    public ClubRecordsView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    /// <summary>
    /// Any exception from the backend call or from converting a field, such as a non-integer finish
    /// value in Value&lt;int&gt;, is caught below. The view is then left in its error state.
    /// </summary>
    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            var records = await _services.Backend.InvokeAsync<JObject>("getClubRecords");
            _items.Clear();
            // Highest league finish - handle null/no value
            var highestFinish = records["highestLeagueFinish"]?.Value<int>() ?? 0;
            // Only finishes from 1 to 998 are shown as numbers. For example, 3 gives "Highest
            // league finish: 3", while a missing value (0) or 999 gives "No record yet".
            _items.Add(highestFinish > 0 && highestFinish < 999 ? $"Highest league finish: {highestFinish}" : "Highest league finish: No record yet");
            // The other fields are interpolated as raw JSON tokens. A missing key yields null,
            // which prints as empty text.
            _items.Add($"Most points in a season: {records["mostPoints"]}");
            _items.Add($"Most goals scored in a season: {records["mostGoalsScored"]}");
            _items.Add($"Best goal difference: {records["bestGoalDifference"]}");
            _items.Add($"Biggest win: {records["biggestWin"]}");
            _items.Add($"Biggest home win: {records["biggestHomeWin"]}");
            _items.Add($"Biggest away win: {records["biggestAwayWin"]}");
            _items.Add($"Biggest defeat: {records["biggestDefeat"]}");
            _items.Add($"Highest scoring match: {records["highestScoringMatch"]}");
            _items.Add($"Longest winning streak: {records["longestWinningStreak"]} games");
            _items.Add($"Longest unbeaten streak: {records["longestUnbeatenStreak"]} games");
            _items.Add($"Total trophies: {records["totalTrophies"]}");
            _items.Add($"All-time top scorer: {records["topScorer"]} with {records["topScorerGoals"]} goals");
            _items.Add($"Most appearances: {records["mostAppearancesPlayer"]} with {records["mostAppearances"]} matches");
            // The blank line and header separate the all-time records from the season records, and
            // both are selectable items like any other.
            _items.Add(string.Empty);
            _items.Add("--- This Season ---");
            _items.Add($"Top scorer this season: {records["seasonTopScorer"]} with {records["seasonTopScorerGoals"]} goals");
            _items.Add($"Most assists this season: {records["seasonMostAssistsPlayer"]} with {records["seasonMostAssists"]} assists");
            _items.Add($"Most clean sheets this season: {records["seasonMostCleanSheetsPlayer"]} with {records["seasonMostCleanSheets"]}");
            _items.Add($"Highest attendance this season: {records["seasonHighestAttendance"]}");
            SummaryText.Text = "Best performances in club history and this season.";
            RecordsList.ItemsSource = _items;
            // The highest-finish line is always added first, so index 0 exists and _items[0]
            // cannot fail.
            ListHelpers.SelectAndFocusIndex(RecordsList, 0);
            DetailText.Text = _items[0];
        }
        catch (Exception ex)
        {
            SummaryText.Text = "Club records could not be loaded.";
            // Clearing the source empties the list so that no stale records stay beside the error
            // text.
            RecordsList.ItemsSource = null;
            DetailText.Text = ex.Message;
        }
    }

    private void RecordsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A null selection, such as after the source is cleared, fails this check and leaves the
        // detail text unchanged.
        if (RecordsList.SelectedItem is string item)
        {
            DetailText.Text = item;
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
