/*
 * Shows the club's squad as one checkbox per player and lets the user pick a starting eleven,
 * saving the picks or asking the backend to choose them. Player data comes from the backend's
 * "getSquad" call into _players, and each checkbox's Tag points at its player, so toggling a box
 * writes straight into that list. Every toggle recomputes the summary and spoken validation text
 * from _players. The _loading flag is held true across each backend call, so button clicks and
 * toggles made meanwhile are ignored.
 */
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JALROVIK.App.Views;

public partial class ManageSquadView : UserControl
{
    private readonly AppServices _services;
    /// <summary>
    /// Replaced as a whole by load and auto-select; the checkboxes must be rebuilt afterwards so
    /// their Tags point at the new instances.
    /// </summary>
    private List<SquadPlayerItem> _players = [];
    private readonly List<CheckBox> _checkBoxes = [];
    private bool _loading;
    private const int StartingElevenSize = 11;
    private const string GoalkeeperPosition = "Goalkeeper";

    private static bool IsGoalkeeper(SquadPlayerItem player) =>
        string.Equals(player.Position, GoalkeeperPosition, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Kept until the backend sends a non-blank club name, and a blank name later keeps the
    /// previous one.
    /// </summary>
    private string _clubName = "Squad";
    private string _formation = string.Empty;
    /// <summary>
    /// Slot names can repeat, once per player the formation needs in that position; UncoveredSlots
    /// counts the repeats.
    /// </summary>
    private List<string> _formationSlots = [];

    public ManageSquadView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    /// <summary>
    /// Async void is needed for an event handler; LoadSquadAsync catches its own exceptions, so
    /// none escape here.
    /// </summary>
    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        await LoadSquadAsync();
    }

    private async Task LoadSquadAsync()
    {
        try
        {
            _loading = true;
            var response = await _services.Backend.InvokeAsync<SquadResponse>("getSquad");
            _players = response.Players;
            if (!string.IsNullOrWhiteSpace(response.ClubName))
            {
                _clubName = response.ClubName;
            }

            _formation = response.Formation;
            _formationSlots = response.FormationSlots;
            // With no formation the line is blanked rather than showing an empty "Formation :"
            // text.
            FormationText.Text = string.IsNullOrEmpty(_formation)
                ? string.Empty
                : $"Formation {_formation}: {string.Join(", ", _formationSlots)}. Change it under Tactics.";
            BuildPlayerCheckBoxes();
            UpdateSelectionSummary();
            Announce.SetLiveText(StatusText, string.Empty);
            FocusFirstCheckBox();
        }
        catch (Exception ex)
        {
            // The summary is overwritten with the failure message, and any checkboxes from an
            // earlier load stay on screen.
            Announce.SetLiveText(SummaryText, "Squad data could not be loaded.");
            Announce.SetLiveText(StatusText, ex.Message);
        }
        finally
        {
            _loading = false;
        }
    }

    private void BuildPlayerCheckBoxes()
    {
        // Clearing both keeps _checkBoxes in the same order as the panel and as _players.
        PlayersPanel.Children.Clear();
        _checkBoxes.Clear();

        foreach (var player in _players)
        {
            // IsChecked is set before the Checked and Unchecked handlers are attached, so building
            // the list fires no toggle handling. Clean sheets appear only for goalkeepers, and the
            // morale part is left out when it is empty.
            var cb = new CheckBox
            {
                IsChecked = player.Selected,
                Content = $"{player.Name}  |  {player.Position}  |  OVR {player.Overall}  |  Age {player.Age}  |  G {player.Goals}  A {player.Assists}{(IsGoalkeeper(player) ? $"  CS {player.CleanSheets}" : "")}  |  {player.StatusLabel}{(string.IsNullOrEmpty(player.Morale) ? "" : "  |  " + player.Morale)}",
                Tag = player,
                FontSize = 14,
                Margin = new Thickness(0, 3, 0, 3),
                VerticalAlignment = VerticalAlignment.Center
            };

            UpdateCheckBoxAccessibility(cb, player);
            cb.Checked += PlayerCheckBox_Toggled;
            cb.Unchecked += PlayerCheckBox_Toggled;
            PlayersPanel.Children.Add(cb);
            _checkBoxes.Add(cb);
        }
    }

    /// <summary>
    /// Puts the selected state first in the screen-reader name so it is heard before the player
    /// details; it is called again on every toggle to keep the name current.
    /// </summary>
    private static void UpdateCheckBoxAccessibility(CheckBox cb, SquadPlayerItem player)
    {
        var cleanSheets = IsGoalkeeper(player) ? $", clean sheets {player.CleanSheets}" : string.Empty;
        var accessibleName = cb.IsChecked == true
            ? $"Selected for starting eleven. {player.Name}, {player.Position}, overall {player.Overall}, age {player.Age}, goals {player.Goals}, assists {player.Assists}{cleanSheets}, {player.StatusLabel}"
            : $"Not in starting eleven. {player.Name}, {player.Position}, overall {player.Overall}, age {player.Age}, goals {player.Goals}, assists {player.Assists}{cleanSheets}, {player.StatusLabel}";
        if (!string.IsNullOrEmpty(player.Morale))
        {
            accessibleName += ", morale " + player.Morale;
        }

        AutomationProperties.SetName(cb, accessibleName);
    }

    private void PlayerCheckBox_Toggled(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        if (sender is CheckBox cb && cb.Tag is SquadPlayerItem player)
        {
            // Only true counts as selected; an indeterminate (null) state is stored as not
            // selected.
            player.Selected = cb.IsChecked == true;
            UpdateCheckBoxAccessibility(cb, player);
        }

        UpdateSelectionSummary();
    }

    private void FocusFirstCheckBox()
    {
        // An empty squad leaves nothing to focus.
        if (_checkBoxes.Count == 0)
        {
            return;
        }

        ListHelpers.FocusWhenReady(_checkBoxes[0]);
    }

    private void UpdateSelectionSummary()
    {
        // Counted from the players, not the checkboxes, so it matches what Save will send.
        var selectedCount = _players.Count(p => p.Selected);
        SummaryText.Text = $"{_clubName}  |  Starting XI: {selectedCount} of {StartingElevenSize}";
        Announce.SetLiveText(SelectionSummaryText, DescribeSelection(selectedCount));
    }

    // Tells the user exactly why the squad cannot be saved or used, from the
    // picks they can see.
    private string DescribeSelection(int selected)
    {
        // Any entry here switches the message to "Cannot save yet". For example, 13 selected gives
        // "2 too many", and 9 gives "check 2 more".
        var problems = new List<string>();

        if (selected > StartingElevenSize)
        {
            problems.Add($"{selected - StartingElevenSize} too many, uncheck some players");
        }
        else if (selected < StartingElevenSize)
        {
            problems.Add($"check {StartingElevenSize - selected} more");
        }

        var unavailable = _players
            .Where(p => p.Selected && !p.Available)
            .Select(p => p.Name)
            .ToList();
        if (unavailable.Count > 0)
        {
            problems.Add("unavailable and cannot play: " + string.Join(", ", unavailable));
        }

        // Skipped when nothing is selected, so an empty pick reports only the count shortfall.
        if (selected > 0 && !_players.Any(p => p.Selected && IsGoalkeeper(p)))
        {
            problems.Add("no goalkeeper selected");
        }

        // Uncovered slots are only a note appended to the message; they never go into problems, so
        // a selection can still be called valid.
        var uncovered = UncoveredSlots();
        var cover = uncovered.Count > 0 && selected > 0
            ? $" No natural {string.Join(", ", uncovered)} selected for {_formation}; someone will play out of position."
            : string.Empty;

        return problems.Count == 0
            ? $"{selected} of {StartingElevenSize} selected. Selection is valid, press Save Squad Selection to confirm.{cover}"
            : $"{selected} of {StartingElevenSize} selected. Cannot save yet: {string.Join("; ", problems)}.{cover}";
    }

    private List<string> UncoveredSlots()
    {
        // Each selected player uses up one slot of the same position name, compared
        // case-sensitively. For example, four Defender slots with three defenders picked leave
        // "Defender"; with none picked the result is "Defender (4)". Positions not in the
        // formation use up nothing.
        var need = _formationSlots.GroupBy(s => s).ToDictionary(g => g.Key, g => g.Count());
        foreach (var player in _players.Where(p => p.Selected))
        {
            if (need.TryGetValue(player.Position, out var count) && count > 0)
            {
                need[player.Position] = count - 1;
            }
        }
        return need
            .Where(kv => kv.Value > 0)
            .Select(kv => kv.Value > 1 ? $"{kv.Key} ({kv.Value})" : kv.Key)
            .ToList();
    }

    private async void SaveSquadButton_Click(object sender, RoutedEventArgs e)
    {
        if (_loading) return;

        try
        {
            _loading = true;
            // Every selected id is sent whether or not DescribeSelection reported problems.
            var selectedIds = _players.Where(p => p.Selected).Select(p => p.Id).ToList();
            var response = await _services.Backend.InvokeAsync<SquadResponse>("saveSquadSelection", new { playerIds = selectedIds });
            // The count comes from the backend response, not the local tally; the message is left
            // in the session before navigating away.
            _services.Session.PendingStatusMessage = $"Squad selection saved. {response.SelectedCount} players in your starting eleven.";
            _services.Navigation.GoBack();
        }
        catch (Exception ex)
        {
            // On failure the view stays open and the current picks are kept.
            Announce.SetLiveText(StatusText, "Squad not saved. " + ex.Message);
        }
        finally
        {
            _loading = false;
        }
    }

    private async void AutoSelectButton_Click(object sender, RoutedEventArgs e)
    {
        if (_loading) return;

        try
        {
            _loading = true;
            // Only players and club name are replaced; the formation text and slots keep the
            // values from the last load.
            var response = await _services.Backend.InvokeAsync<SquadResponse>("autoSelectSquad");
            _players = response.Players;
            if (!string.IsNullOrWhiteSpace(response.ClubName))
            {
                _clubName = response.ClubName;
            }
            BuildPlayerCheckBoxes();
            UpdateSelectionSummary();
            Announce.SetLiveText(StatusText, $"Best XI auto-selected and saved. {response.SelectedCount} players in your starting eleven.");
            FocusFirstCheckBox();
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Leaves without sending the current picks to the backend.
    /// </summary>
    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
