/*
 * Lists the club's youth academy players and lets the user promote the selected one to the first
 * team. Loading stores the raw player array in _players and shows the levels and player count. The
 * list rows are built from that array in the same order, so the list's SelectedIndex doubles as an
 * index into _players. Promotion asks for confirmation and sends the player's id to the backend.
 * It announces the reply and, on success, clears the session's ActiveDashboard and reloads. Errors
 * are announced through the status text.
 */
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JALROVIK.App.Views;

public sealed partial class YouthView : UserControl
{
    private readonly AppServices _services;
    /// <summary>
    /// Holds the raw players from the last load. It is null before loading or when the reply has no
    /// "players" array, and it is read by UpdateSelected and PromoteButton_Click.
    /// </summary>
    private JArray? _players;

    public YouthView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        await LoadYouthData();
    }

    private async Task LoadYouthData()
    {
        try
        {
            var data = await _services.Backend.InvokeAsync<JObject>("getYouthTeam");
            if (data == null) return;

            // A missing academy or scouting level is shown as 1.
            var academyLevel = data["academyLevel"]?.Value<int>() ?? 1;
            var scoutingLevel = data["scoutingLevel"]?.Value<int>() ?? 1;
            _players = data["players"] as JArray;
            var playerCount = _players?.Count ?? 0;

            OverviewText.Text = $"Academy level: {academyLevel}. Scouting level: {scoutingLevel}. Youth players: {playerCount}.";

            // When there are no players, the placeholder row sits at index 0 while _players is
            // null or empty. The index checks against _players therefore reject it, so selecting
            // it shows no details and promoting announces "Select a player first.".
            if (_players != null && _players.Count > 0)
            {
                PlayersList.ItemsSource = _players.Select(p =>
                    $"{p["name"]}, {p["position"]}, OVR {p["overall"]}, potential {p["potential"]}, age {p["age"]}").ToList();
                ListHelpers.SelectAndFocusIndex(PlayersList, 0);
                UpdateSelected(0);
            }
            else
            {
                PlayersList.ItemsSource = new List<string> { "No youth players in the academy." };
            }
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private void PlayersList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateSelected(PlayersList.SelectedIndex);
    }

    private void UpdateSelected(int index)
    {
        // SelectedIndex is -1 when nothing is selected, so the lower bound is needed as well as
        // the upper one.
        if (_players == null || index < 0 || index >= _players.Count) return;
        var player = _players[index];
        SelectedPlayerText.Text = $"{player["name"]}, {player["position"]}, overall {player["overall"]}, potential {player["potential"]}, age {player["age"]}. " +
            $"Nationality: {player["nationality"]}.";
    }

    private async void PromoteButton_Click(object sender, RoutedEventArgs e)
    {
        var index = PlayersList.SelectedIndex;
        if (_players == null || index < 0 || index >= _players.Count)
        {
            Announce.SetLiveText(StatusText, "Select a player first.");
            return;
        }

        // The confirmation text reads name, position, overall and age straight from the stored
        // JSON, so missing fields show as blank.
        var name = _players[index]["name"]?.ToString() ?? "This player";
        var desc = $"{name}, {_players[index]["position"]}, overall {_players[index]["overall"]}, age {_players[index]["age"]}.";
        var confirmed = await Dialogs.ConfirmAsync($"Sign {desc} to a youth contract and promote them to the first team squad?",
            "Confirm Youth Contract", "Yes", "No");
        if (!confirmed) return;

        // A player without an "id" field is still sent, with an empty id.
        var playerId = _players[index]["id"]?.ToString() ?? "";
        try
        {
            var result = await _services.Backend.InvokeAsync<JObject>("promoteYouthPlayer", new { playerId });
            // A null reply or a missing "success" field counts as failure, so nothing is reloaded
            // and only the message is announced.
            var success = result?["success"]?.Value<bool>() ?? false;
            var message = result?["message"]?.ToString() ?? "No response.";
            Announce.SetLiveText(StatusText, message);

            if (success)
            {
                Dialogs.Show(message, "Youth Contract Signed");
                // This runs only after a confirmed successful promotion, before the youth list is
                // fetched again.
                _services.Session.ActiveDashboard = null;
                await LoadYouthData();
            }
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
