/*
 * Fetches the squad from the backend when the control loads and keeps every player in memory. It
 * then lists only the selected starters, each as a compact visual row with a fuller spoken name
 * for screen readers. Enter, a double-tap or the View button opens the highlighted player's detail
 * view by reading the player object stored on the list item. A failed load shows a fixed message
 * in the summary and the exception text in the status line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.System;

namespace JALROVIK.App.Views;

/// <summary>
/// Club in Charge: squad — view your first team and the players you manage.
/// </summary>
public sealed partial class SquadView : UserControl
{
    private readonly AppServices _services;
    private const string GoalkeeperPosition = "Goalkeeper";

    /// <summary>
    /// The comparison ignores case, so "goalkeeper" and "GOALKEEPER" both count as keepers.
    /// </summary>
    private static bool IsGoalkeeper(SquadPlayerItem player)
        => string.Equals(player.Position, GoalkeeperPosition, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Holds the full squad from the most recent load, starters and others alike. It starts empty
    /// until the backend call returns.
    /// </summary>
    private List<SquadPlayerItem> _players = new();

    public SquadView(AppServices services)
    {
        InitializeComponent();
        _services = services;
        ListHelpers.AddKeyDownHandler(StartingElevenList, StartingElevenList_KeyDown);
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        await LoadSquadAsync();
    }

    private async Task LoadSquadAsync()
    {
        try
        {
            var result = await _services.Backend.InvokeAsync<SquadResponse>("getSquad");
            _players = result.Players;
            // The list is built first, and then any pending status message is announced.
            BuildStartingElevenList(result.ClubName, result.Formation, result.OutOfPosition);
            string? pending = _services.Session.TakePendingStatusMessage();
            Announce.SetLiveText(StatusText, pending ?? string.Empty);
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(SummaryText, "Squad data could not be loaded.");
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private void BuildStartingElevenList(string? clubName, string? formation, List<string> outOfPosition)
    {
        StartingElevenList.Items.Clear();
        // Only players with Selected set become rows, and the count is shown as it is, without a
        // cap.
        var starting = _players.Where(p => p.Selected).ToList();
        int count = starting.Count;

        string club = clubName ?? "Squad";
        // For example, club "Rovers" with formation "4-4-2" and 11 starters reads "Rovers  |
        // Starting XI: 11 of 11  |  4-4-2". An empty formation drops the last segment.
        string formLabel = string.IsNullOrEmpty(formation) ? string.Empty : $"  |  {formation}";
        SummaryText.Text = $"{club}  |  Starting XI: {count} of 11{formLabel}";

        // For example, entries "A" and "B" become "Out of position: A; B.", and an empty list
        // clears the text.
        FormationText.Text = outOfPosition.Count == 0
            ? string.Empty
            : "Out of position: " + string.Join("; ", outOfPosition) + ".";

        // One scannable row per starter; clean sheets only on keepers.
        foreach (var p in starting)
        {
            bool keeper = IsGoalkeeper(p);
            string csCell = keeper ? $"  CS {p.CleanSheets}" : string.Empty;
            string csWords = keeper ? $", clean sheets {p.CleanSheets}" : string.Empty;
            // The slot is shown only when it differs from the natural position. For example,
            // Position "Defender", Slot "Midfielder" and Fit "Poor" give "Defender, playing
            // Midfielder (Poor)".
            string posCell = string.IsNullOrEmpty(p.Slot) || p.Slot == p.Position
                ? p.Position
                : $"{p.Position}, playing {p.Slot} ({p.Fit})";

            string display = $"{p.Name}  |  {posCell}  |  OVR {p.Overall}  |  Age {p.Age}  |  " +
                             $"G {p.Goals}  A {p.Assists}{csCell}  |  {p.StatusLabel}" +
                             (string.IsNullOrEmpty(p.Morale) ? "" : $"  |  {p.Morale}");

            // The spoken form spells out the abbreviations and adds the Enter hint. It becomes the
            // automation name, so screen readers read it in place of the terse display text.
            string name = $"{p.Name}, {posCell}, overall {p.Overall}, age {p.Age}, " +
                          $"goals {p.Goals}, assists {p.Assists}{csWords}, {p.StatusLabel}" +
                          (string.IsNullOrEmpty(p.Morale) ? "" : ", morale " + p.Morale) +
                          ". Press Enter to view full details.";

            // The Tag carries the player so TryOpenSelectedPlayer can recover it from the
            // selection.
            var item = new ListBoxItem { Content = display, Tag = p, FontSize = 14, Padding = new Thickness(4, 3, 4, 3) };
            AutomationProperties.SetName(item, name);
            StartingElevenList.Items.Add(item);
        }

        if (StartingElevenList.Items.Count > 0)
            ListHelpers.SelectAndFocusIndex(StartingElevenList, 0);
        else
            Announce.SetLiveText(SummaryText, $"{club}  |  No players in the starting eleven yet.");
    }

    // Enter opens the full view of the selected player. Double-tap does the same.
    private void StartingElevenList_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Other keys pass through untouched.
        if (e.Key != VirtualKey.Enter) return;
        if (TryOpenSelectedPlayer()) e.Handled = true;
    }

    private void StartingElevenList_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        if (TryOpenSelectedPlayer()) e.Handled = true;
    }

    private void ViewPlayerButton_Click(object sender, RoutedEventArgs e)
    {
        if (!TryOpenSelectedPlayer())
            Announce.SetLiveText(StatusText, "Select a player in the list first.");
    }

    private bool TryOpenSelectedPlayer()
    {
        // This returns false when nothing is selected or the Tag holds no player. The key and
        // double-tap handlers then leave the event unhandled, and the button announces a hint.
        if (StartingElevenList.SelectedItem is not ListBoxItem { Tag: SquadPlayerItem player })
            return false;
        _services.Navigation.Navigate(new PlayerDetailView(_services, player), true);
        return true;
    }

    private void ManageSquadButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new ManageSquadView(_services), true);
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
