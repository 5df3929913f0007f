/*
 * Loads the match-day fixture and squad, shows one checkbox per player so the user can pick a
 * starting eleven, and saves the picked player ids to the backend. On load it fills the fixture
 * text, builds the checkboxes and then moves focus. Each toggle writes the checked state back into
 * the player object held in the box's Tag, refreshes that box's accessible name and recomputes the
 * live count message. Saving sends the ids of players whose Selected flag is set, stores a status
 * message in the session and navigates back.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using JALROVIK.App.Models;
using JALROVIK.App.Services;

namespace JALROVIK.App.Views;

public sealed partial class MatchDaySquadView : UserControl
{
    private readonly AppServices _services;
    /// <summary>
    /// These are the same player objects the checkboxes carry in Tag, so toggling a box changes
    /// entries here, and both the count message and the save read them.
    /// </summary>
    private List<SquadPlayerItem> _players = new();
    /// <summary>
    /// Kept in the same order as the panel's children, so the first entry is the first visible
    /// checkbox.
    /// </summary>
    private readonly List<CheckBox> _checkBoxes = new();
    private const int StartingElevenSize = 11;

    public MatchDaySquadView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            var response = await _services.Backend.InvokeAsync<MatchDayResponse>("getMatchDay");

            if (response.HasFixture)
            {
                FixtureText.Text = $"{response.HomeTeam} vs {response.AwayTeam}  |  {response.Competition}  |  {response.Stage}";
            }
            else
            {
                FixtureText.Text = "No fixture scheduled this week.";
            }

            // With an empty squad no checkboxes are built, so focus later falls back to the Save
            // button.
            if (response.Squad.Count > 0)
            {
                _players = response.Squad;
                BuildCheckBoxes();
                UpdateCountText();
            }
            else
            {
                Announce.SetLiveText(CountText, "No squad data available.");
            }
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }

        // Runs after both the success path and the catch, so focus always moves somewhere once
        // loading ends.
        FocusFirstCheckBox();
    }

    private void FocusFirstCheckBox()
    {
        if (_checkBoxes.Count == 0)
        {
            SaveButton.Focus(FocusState.Programmatic);
            return;
        }

        ListHelpers.FocusWhenReady(_checkBoxes[0]);
    }

    private void BuildCheckBoxes()
    {
        // Clearing the panel and the list together keeps them aligned if the boxes are rebuilt.
        PlayersPanel.Children.Clear();
        _checkBoxes.Clear();

        foreach (var player in _players)
        {
            var cb = new CheckBox
            {
                IsChecked = player.Selected,
                Content = $"{player.Name}  |  {player.Position}  |  OVR {player.Overall}  |  Age {player.Age}  |  {player.StatusLabel}",
                Tag = player,
                Margin = new Thickness(0, 3, 0, 3),
                FontSize = 14
            };

            // The name begins with the selection state, so the toggle handler must set it again
            // whenever the box changes.
            SetCheckBoxAccessibleName(cb, player);

            cb.Checked += CheckBox_Toggled;
            cb.Unchecked += CheckBox_Toggled;

            PlayersPanel.Children.Add(cb);
            _checkBoxes.Add(cb);
        }
    }

    private static void SetCheckBoxAccessibleName(CheckBox cb, SquadPlayerItem player)
    {
        // IsChecked is a nullable bool; only true counts as selected, and both false and null read
        // as not selected.
        var selection = cb.IsChecked == true ? "Selected for starting eleven" : "Not in starting eleven";
        AutomationProperties.SetName(
            cb,
            $"{selection}. {player.Name}, {player.Position}, overall {player.Overall}, age {player.Age}, {player.StatusLabel}");
    }

    private void CheckBox_Toggled(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox cb && cb.Tag is SquadPlayerItem player)
        {
            player.Selected = cb.IsChecked == true;
            SetCheckBoxAccessibleName(cb, player);
        }

        UpdateCountText();
    }

    private void UpdateCountText()
    {
        var count = _players.Count(p => p.Selected);
        var unavailable = _players.Where(p => p.Selected && !p.Available).Select(p => p.Name).ToList();
        var hasGoalkeeper = _players.Any(p => p.Selected && string.Equals(p.Position, "Goalkeeper", StringComparison.OrdinalIgnoreCase));

        string message;

        // The checks run in order, so availability and the goalkeeper are only judged at exactly
        // eleven. For example, 12 selected gives "Uncheck 1", 10 gives "Check 1 more player", and
        // eleven including an unavailable player reports that before a missing goalkeeper.
        if (count > StartingElevenSize)
        {
            message = $"{count} of {StartingElevenSize} selected. Uncheck {count - StartingElevenSize} to get back to eleven.";
        }
        else if (count < StartingElevenSize)
        {
            message = $"{count} of {StartingElevenSize} selected. Check {StartingElevenSize - count} more {(StartingElevenSize - count == 1 ? "player" : "players")} to complete your lineup.";
        }
        else if (unavailable.Count > 0)
        {
            message = $"{count} selected, but these players cannot play: {string.Join(", ", unavailable)}.";
        }
        else if (!hasGoalkeeper)
        {
            message = $"{count} of {StartingElevenSize} selected, but no goalkeeper is in the lineup.";
        }
        else
        {
            message = $"{count} players selected. Lineup is valid, press Save Selection to confirm.";
        }

        Announce.SetLiveText(CountText, message);
    }

    private async void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Disabled during the await so repeated clicks cannot send overlapping saves; the
            // finally block re-enables it on success and on failure.
            SaveButton.IsEnabled = false;

            // The count message does not block saving, so any number of selected ids may be sent.
            var selectedIds = _players.Where(p => p.Selected).Select(p => p.Id).ToList();

            var result = await _services.Backend.InvokeAsync<SquadResponse>("saveSquadSelection", new
            {
                playerIds = selectedIds
            });

            // SelectedCount comes from the backend response, not from the local count.
            _services.Session.PendingStatusMessage = $"Squad saved. {result.SelectedCount} players selected for the starting eleven. Ready to kick off.";
            _services.Navigation.GoBack();
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, "Squad not saved. " + ex.Message);
        }
        finally
        {
            SaveButton.IsEnabled = true;
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
