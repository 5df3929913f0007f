/*
 * Shows the club's scouting network and scout reports fetched from the backend, and lets the user
 * send a scout to a chosen country and tier. On load, both selectors are set to their first item,
 * then the overview and the report list are fetched one after the other, and focus goes to the
 * country selector. The fetched players array is kept so a list selection can be matched by index
 * to its full record for the detail text. Backend failures are shown in the live status text
 * rather than thrown.
 */
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JALROVIK.App.Views;

public sealed partial class ScoutingView : UserControl
{
    private readonly AppServices _services;
    /// <summary>
    /// Holds the latest report players in list order; it is null when the response or its "players"
    /// array is missing, and then a selection shows no detail.
    /// </summary>
    private JArray? _scoutedPlayers;

    public ScoutingView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        ListHelpers.SelectIndexSafe(CountryCombo, 0);
        ListHelpers.SelectIndexSafe(TierCombo, 0);
        await LoadOverview();
        await LoadScoutedPlayers();
        CountryCombo.Focus(FocusState.Programmatic);
    }

    private async Task LoadOverview()
    {
        try
        {
            var network = await _services.Backend.InvokeAsync<JObject>("getScoutingNetwork", null);
            // A null result leaves the previous overview text and assignments list as they were.
            if (network is null)
            {
                return;
            }

            // Missing fields fall back to 0 active, 1 maximum and level 1, so an empty object
            // reads "Active scouts: 0 of 1".
            var activeScouts = network["activeScouts"]?.Value<int>() ?? 0;
            var maxScouts = network["maxScouts"]?.Value<int>() ?? 1;
            var scoutingLevel = network["scoutingLevel"]?.Value<int>() ?? 1;

            OverviewText.Text = $"Scouting level: {scoutingLevel}. Active scouts: {activeScouts} of {maxScouts}.";

            var assignments = network["assignments"] as JArray;
            var items = new List<string>();
            if (assignments is not null)
            {
                foreach (var assignment in assignments)
                {
                    var isActive = assignment["active"]?.Value<bool>() ?? false;
                    // An entry with active true, country "Spain", tier 2 and weeksRemaining 3
                    // becomes "Spain Tier 2 - 3 weeks remaining"; a missing active flag counts as
                    // complete.
                    var status = isActive
                        ? $"{assignment["weeksRemaining"]} weeks remaining"
                        : "Complete";
                    items.Add($"{assignment["country"]} Tier {assignment["tier"]} - {status}");
                }
            }

            // A single placeholder row fills the list when there are no entries, so the list never
            // shows empty.
            AssignmentsList.ItemsSource = items.Count > 0 ? items : ["No active assignments."];
        }
        catch (Exception exception)
        {
            Announce.SetLiveText(StatusText, exception.Message);
        }
    }

    private async Task LoadScoutedPlayers()
    {
        try
        {
            var response = await _services.Backend.InvokeAsync<JObject>("getScoutReports", null);
            // The array is replaced on every load, so index lookups match the list built just
            // below.
            _scoutedPlayers = response?["players"] as JArray;

            var items = new List<string>();
            if (_scoutedPlayers is not null)
            {
                foreach (var player in _scoutedPlayers)
                {
                    items.Add($"{player["name"]} ({player["positionDisplay"]}, {player["age"]}) - {player["club"]} - OVR {player["overall"]}");
                }
            }

            // When there are no players, the placeholder row sits at index 0, but the range check
            // in the selection handler keeps it from showing a detail.
            ScoutedPlayersList.ItemsSource = items.Count > 0 ? items : ["No scouted players yet."];
        }
        catch (Exception exception)
        {
            Announce.SetLiveText(StatusText, exception.Message);
        }
    }

    private void ScoutedPlayersList_Changed(object sender, SelectionChangedEventArgs e)
    {
        var index = ScoutedPlayersList.SelectedIndex;
        // The check skips a cleared selection (index -1) and the placeholder row; in those cases
        // the previous detail text stays.
        if (_scoutedPlayers is not null && index >= 0 && index < _scoutedPlayers.Count)
        {
            var player = _scoutedPlayers[index];
            PlayerDetailText.Text = $"{player["name"]}, {player["nationality"]}, age {player["age"]}.\n" +
                $"Position: {player["positionDisplay"]}. Overall: {player["overall"]}.\n" +
                $"Club: {player["club"]}. Value: {player["value"]}. Wage: {player["wage"]}.\n" +
                $"Scout notes: {player["scoutingNotes"]}";
        }
    }

    private async void AssignScoutButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Values come from the selected items' Tag; with nothing selected, the country is
            // "England" and the tier is 1. A Tag that is not an integer makes int.Parse throw, and
            // the catch reports it.
            var country = (CountryCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "England";
            var tier = int.Parse((TierCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "1");

            var payload = new JObject
            {
                ["country"] = country,
                ["tier"] = tier
            };

            var result = await _services.Backend.InvokeAsync<JObject>("assignScout", payload);
            Announce.SetLiveText(StatusText, result?["message"]?.ToString() ?? "Scout assigned.");
            // Only the overview is reloaded afterwards; the report list keeps its current
            // contents.
            await LoadOverview();
        }
        catch (Exception exception)
        {
            Announce.SetLiveText(StatusText, exception.Message);
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
