/*
 * Loads the board's objectives from the backend when the control loads, shows one status line per
 * objective plus a count of those met, and fills a detail panel for the selected entry. The raw
 * array is kept in a field so the selection handler can map a list index straight back to its
 * objective, which works because the list is built one line per objective in array order.
 */
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json.Linq;

namespace JALROVIK.App.Views;

public partial class BoardObjectivesView : UserControl
{
    private readonly AppServices _services;
    /// <summary>
    /// Stays null until a load returns an objectives array, and is null or empty when the backend
    /// sends none, so the placeholder list item never maps to a detail entry.
    /// </summary>
    private JArray? _objectives;

    public BoardObjectivesView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            var resp = await _services.Backend.InvokeAsync<JObject>("getBoardObjectives");
            _objectives = resp?["objectives"] as JArray;
            var displays = new List<string>();
            if (_objectives is null || _objectives.Count == 0)
            {
                SummaryText.Text = "No board objectives set. The board will set objectives at the start of each season.";
                ObjectivesList.ItemsSource = new List<string> { "No objectives." };
                return;
            }
            int metCount = 0;
            foreach (JToken o in _objectives)
            {
                // An absent met flag counts as in progress; for example, two objectives with one
                // flagged met give "Objectives: 1 of 2 met."
                bool met = o["met"]?.Value<bool>() ?? false;
                if (met) metCount++;
                string status = met ? "MET" : "In Progress";
                displays.Add($"[{status}] {o["description"]} (Priority: {o["priority"]})");
            }
            SummaryText.Text = $"Objectives: {metCount} of {_objectives.Count} met.";
            ObjectivesList.ItemsSource = displays;
            if (displays.Count > 0) ListHelpers.SelectAndFocusIndex(ObjectivesList, 0);
        }
        catch (Exception ex)
        {
            SummaryText.Text = ex.Message;
        }
    }

    private void ObjectivesList_Changed(object sender, SelectionChangedEventArgs e)
    {
        int index = ObjectivesList.SelectedIndex;
        // The bounds check also covers a cleared selection at -1 and the "No objectives."
        // placeholder, leaving the detail text unchanged in both cases.
        if (_objectives is not null && index >= 0 && index < _objectives.Count)
        {
            JToken o = _objectives[index];
            string type = o["type"]?.ToString() ?? "Unknown";
            int target = o["targetValue"]?.Value<int>() ?? 0;
            int current = o["currentValue"]?.Value<int>() ?? 0;
            bool met = o["met"]?.Value<bool>() ?? false;
            DetailText.Text =
                $"Type: {type}\n" +
                $"Description: {o["description"]}\n" +
                $"Target: {target}. Current: {current}.\n" +
                $"Status: {(met ? "Objective met!" : "In progress.")}";
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
