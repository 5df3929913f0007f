/*
 * Fetches a training overview from the backend and shows it: facility levels as one sentence, an
 * effect summary, the team-focus choice and a list of players as formatted strings. _players keeps
 * the raw JSON array so that a list index can be turned back into a player record for the detail
 * text and the training requests. Each action button sends one backend call, announces the
 * returned message or a default one, then reloads all the data and puts the player selection back
 * where it was. Exceptions from loading or from actions are caught and shown in StatusText rather
 * than rethrown.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using JALROVIK.App.Services;

namespace JALROVIK.App.Views;

public sealed partial class TrainingView : UserControl
{
    private readonly AppServices _services;
    /// <summary>
    /// Player records from the last load that returned a players array, in the same order as the
    /// strings in PlayersList, so PlayersList index i refers to _players[i].
    /// </summary>
    private JArray? _players;

    public TrainingView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    // ---------- Loaded ----------
    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Focus moves only after the load finishes, so the combo already shows the backend's team
        // focus.
        await LoadTrainingData();
        TeamFocusCombo.Focus(FocusState.Programmatic);
    }

    // ---------- Load ----------
    private async Task LoadTrainingData()
    {
        try
        {
            var data = await _services.Backend.InvokeAsync<JObject>("getTrainingOverview");
            // A null response leaves the text, combos and list as they were.
            if (data == null) return;

            string teamFocus    = data["teamFocus"]?.ToString()    ?? "General";
            // Any missing level defaults to 1. The "Training level" text comes from the
            // facilityLevel key.
            int    trainingLevel = (int?)data["facilityLevel"]    ?? 1;
            int    medicalLevel  = (int?)data["medicalLevel"]     ?? 1;
            int    scienceLevel  = (int?)data["scienceLevel"]     ?? 1;
            int    groundLevel   = (int?)data["trainingGroundLevel"] ?? 1;
            int    youthLevel    = (int?)data["youthAcademyLevel"]   ?? 1;
            int    recruitLevel  = (int?)data["youthRecruitmentLevel"] ?? 1;
            int    scoutLevel    = (int?)data["youthScoutingLevel"]   ?? 1;

            OverviewText.Text = $"Team focus: {teamFocus}. " +
                                $"Training level: {trainingLevel}. " +
                                $"Medical: {medicalLevel}. " +
                                $"Sports science: {scienceLevel}. " +
                                $"Training ground: {groundLevel}. " +
                                $"Youth academy: {youthLevel}. " +
                                $"Youth recruitment: {recruitLevel}. " +
                                $"Youth scouting: {scoutLevel}.";

            FacilitiesEffectText.Text = data["facilityEffectSummary"]?.ToString() ?? string.Empty;

            // Set team focus combo
            foreach (var item in TeamFocusCombo.Items)
            {
                var cbi = (ComboBoxItem)item;
                // Items are matched on their displayed Content, ignoring case. If no item matches,
                // the current selection stays.
                if (string.Equals(cbi.Content?.ToString(), teamFocus, StringComparison.OrdinalIgnoreCase))
                {
                    TeamFocusCombo.SelectedItem = cbi;
                    break;
                }
            }

            _players = data["players"] as JArray;
            if (_players != null)
            {
                // Each player becomes one display string, and the order is kept. For example, a
                // player named A, GK, overall 70, age 25, injured, with no focus gives "A, GK, OVR
                // 70, age 25, focus: None [INJURED]".
                PlayersList.ItemsSource = _players
                    .Select(p =>
                    {
                        string focus   = p["individualFocus"]?.ToString() ?? "None";
                        bool   injured = (bool?)p["injured"] ?? false;
                        string inj     = injured ? " [INJURED]" : "";
                        return $"{p["name"]}, {p["position"]}, OVR {p["overall"]}, age {p["age"]}, focus: {focus}{inj}";
                    })
                    .ToList();

                if (_players.Count > 0)
                {
                    // After each load with players, the first player is selected and its details
                    // are written directly.
                    ListHelpers.SelectIndexSafe(PlayersList, 0);
                    UpdateSelected(0);
                }
            }
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    // ---------- Player selection ----------
    private void PlayersList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateSelected(PlayersList.SelectedIndex);
    }

    private void UpdateSelected(int index)
    {
        // Ignores a cleared selection (index -1) and any index outside the current array.
        if (_players == null || index < 0 || index >= _players.Count) return;
        JToken p      = _players[index];
        string focus  = p["individualFocus"]?.ToString() ?? "None";
        int    potential = (int?)p["potential"] ?? 0;
        SelectedPlayerText.Text =
            $"{p["name"]}, overall {p["overall"]}, potential {potential}. " +
            $"Current individual focus: {focus}.";

        // Individual focus is matched on the item's Tag in lower case, and "None" in any case maps
        // to an empty Tag. For example, "Passing" selects the item tagged "passing". If no Tag
        // matches, the previous selection stays.
        string target = focus.ToLower() == "none" ? "" : focus.ToLower();
        foreach (var item in IndividualFocusCombo.Items)
        {
            var it = (ComboBoxItem)item;
            if (it.Tag?.ToString() == target) { IndividualFocusCombo.SelectedItem = it; break; }
        }
    }

    // ---------- Actions ----------
    private async void SetTeamFocusButton_Click(object sender, RoutedEventArgs e)
    {
        // Sends the selected item's Tag, not its display text, and falls back to "general" when
        // nothing is selected.
        string focus = (TeamFocusCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "general";
        try
        {
            var r = await _services.Backend.InvokeAsync<JObject>("setTeamTraining", new { focus });
            Announce.SetLiveText(StatusText, r?["message"]?.ToString() ?? "Team training updated.");
            // Reloads so the overview and the list show the state the backend now holds.
            await LoadTrainingData();
        }
        catch (Exception ex) { Announce.SetLiveText(StatusText, ex.Message); }
    }

    private async void SetIndividualFocusButton_Click(object sender, RoutedEventArgs e)
    {
        // The index is read before any await because the reload replaces the list's items and
        // resets the selection.
        int idx = PlayersList.SelectedIndex;
        if (_players == null || idx < 0 || idx >= _players.Count)
        {
            Announce.SetLiveText(StatusText, "Select a player first.");
            return;
        }
        // A player without an id is sent as an empty string.
        string playerId = _players[idx]?["id"]?.ToString() ?? "";
        // With no item selected, an empty focus is sent, the same Tag that the "None" mapping
        // targets.
        string focus    = (IndividualFocusCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        try
        {
            var r = await _services.Backend.InvokeAsync<JObject>("setIndividualTraining", new { playerId, focus });
            Announce.SetLiveText(StatusText, r?["message"]?.ToString() ?? "Individual training updated.");
            await LoadTrainingData();
            RestoreListPosition(idx);
        }
        catch (Exception ex) { Announce.SetLiveText(StatusText, ex.Message); }
    }

    private async void SetAllFocusButton_Click(object sender, RoutedEventArgs e)
    {
        string focus = (IndividualFocusCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        // Saved before the reload so the same row can be selected again afterwards.
        int idx = PlayersList.SelectedIndex;
        try
        {
            var r = await _services.Backend.InvokeAsync<JObject>("setAllIndividualTraining", new { focus });
            Announce.SetLiveText(StatusText, r?["message"]?.ToString() ?? "Individual training updated for all players.");
            await LoadTrainingData();
            RestoreListPosition(idx);
        }
        catch (Exception ex) { Announce.SetLiveText(StatusText, ex.Message); }
    }

    /// <summary>
    /// Checked against the freshly loaded array, so if the list got shorter the selection is not
    /// restored.
    /// </summary>
    private void RestoreListPosition(int idx)
    {
        if (_players != null && idx >= 0 && idx < _players.Count)
        {
            ListHelpers.SelectIndexSafe(PlayersList, idx);
            ListHelpers.ScrollIndexIntoView(PlayersList, idx);
        }
    }


    // ---------- Navigation ----------
    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
