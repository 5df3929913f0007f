/*
 * Lets the user put squad players on the transfer or loan market and take them off it. On load the
 * squad is fetched from the backend, a set of listed player ids is built from it, and the list
 * control is filled with one display string per player in the same order, so the control's
 * SelectedIndex doubles as an index into _players. The list and remove handlers confirm with a
 * dialog and call the backend, and only then update the local listed set and redraw the list,
 * restoring the selection by index. Enter on the list moves focus to the asking price box.
 */
using JALROVIK.App.Services;
using JALROVIK.App.Models;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace JALROVIK.App.Views;

public sealed partial class SellPlayerView : UserControl
{
    private readonly AppServices _services;
    /// <summary>
    /// Holds the squad in display order; every handler indexes it with PlayersList.SelectedIndex
    /// and bounds-checks that index first.
    /// </summary>
    private List<SquadPlayerItem> _players = new();
    /// <summary>
    /// Ids shown as listed; kept in step locally after each successful list or remove call rather
    /// than by reloading the squad.
    /// </summary>
    private HashSet<string> _listedPlayerIds = new();

    public SellPlayerView(AppServices services)
    {
        InitializeComponent();
        _services = services;
        ListHelpers.AddKeyDownHandler(PlayersList, PlayersList_KeyDown);
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            SquadResponse response = await _services.Backend.InvokeAsync<SquadResponse>("getSquad");
            _players = response.Players;
            SummaryText.Text = $"{response.ClubName}. {_players.Count} players in squad. Arrow up and down to select a player, then choose a listing type and price.";

            // A player counts as listed if either the transfer or the loan flag is set; the
            // display does not tell the two apart.
            _listedPlayerIds = _players.Where(p => p.TransferListed || p.LoanListed).Select(p => p.Id).ToHashSet();
            RefreshPlayerList();

            // The details text is filled directly after selecting row 0 rather than waiting for a
            // selection change; an empty squad leaves both the selection and the details
            // untouched.
            if (_players.Count > 0)
            {
                ListHelpers.SelectIndexSafe(PlayersList, 0);
                UpdateSelected(0);
            }
        }
        catch (Exception exception)
        {
            Announce.SetLiveText(StatusText, exception.Message);
        }
    }

    private void RefreshPlayerList()
    {
        // Rebuilding the whole ItemsSource replaces the list's items, which is why callers
        // re-apply the selection afterwards.
        PlayersList.ItemsSource = _players.Select(p =>
        {
            string listedSuffix = _listedPlayerIds.Contains(p.Id) ? " [LISTED]" : string.Empty;
            return $"{p.Name}  |  {p.Position}  |  OVR {p.Overall}  |  Age {p.Age}{listedSuffix}";
        }).ToList();
    }

    private void PlayersList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateSelected(PlayersList.SelectedIndex);
    }

    private void PlayersList_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == Windows.System.VirtualKey.Enter)
        {
            int index = PlayersList.SelectedIndex;
            if (index >= 0 && index < _players.Count)
            {
                AskingPriceBox.Focus(FocusState.Programmatic);
                e.Handled = true;
            }
        }
    }

    private void UpdateSelected(int index)
    {
        if (index >= 0 && index < _players.Count)
        {
            SquadPlayerItem p = _players[index];
            string listedNote = _listedPlayerIds.Contains(p.Id) ? " This player is currently listed on the market." : string.Empty;
            SelectedPlayerText.Text = $"Selected: {p.Name}, {p.Position}, overall {p.Overall}, age {p.Age}.{listedNote}";
            // Every selection change resets the asking price to 0, so a typed price is lost when
            // the user moves to another player.
            AskingPriceBox.Text = "0";
        }
    }

    private async void ListForSaleButton_Click(object sender, RoutedEventArgs e)
    {
        int playerIndex = PlayersList.SelectedIndex;
        if (playerIndex < 0 || playerIndex >= _players.Count)
        {
            Announce.SetLiveText(StatusText, "Select a player first.");
            return;
        }

        // Commas are stripped, so "1,500,000" parses as 1500000; text that still fails to parse
        // becomes 0 instead of stopping the listing, and the confirmation then shows that zero
        // price.
        if (!int.TryParse(AskingPriceBox.Text.Replace(",", ""), out int askingPrice))
        {
            askingPrice = 0;
        }

        // A missing selection or tag falls back to "sale", and any tag other than "loan" is worded
        // as a sale below.
        string listingType = (ListingTypeCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "sale";
        SquadPlayerItem player = _players[playerIndex];

        string listTypeText = listingType == "loan" ? "list for loan" : "list for sale";
        bool confirmed = await Dialogs.ConfirmAsync(
            $"List {player.Name} ({player.Position}, OVR {player.Overall}) {listTypeText} at asking price {Numbers.SpokenMoney(askingPrice)}?",
            "Confirm Listing");
        if (!confirmed)
        {
            return;
        }

        try
        {
            JObject response = await _services.Backend.InvokeAsync<JObject>("listPlayerForSale",
                new { playerId = _players[playerIndex].Id, askingPrice, listingType });
            string message = response?["message"]?.ToString() ?? "Player listed.";
            Announce.SetLiveText(StatusText, message);

            // Only an explicit false in success skips the local update; a missing field or a null
            // response is treated as success.
            if (response?["success"]?.Value<bool>() ?? true)
            {
                // Add does nothing if the id is already in the set, so relisting a listed player
                // leaves the set unchanged.
                _listedPlayerIds.Add(_players[playerIndex].Id);
                RefreshPlayerList();
                ListHelpers.SelectIndexSafe(PlayersList, playerIndex);
                UpdateSelected(playerIndex);
            }
        }
        catch (Exception exception)
        {
            Announce.SetLiveText(StatusText, exception.Message);
        }
    }

    private async void RemoveListingButton_Click(object sender, RoutedEventArgs e)
    {
        int playerIndex = PlayersList.SelectedIndex;
        if (playerIndex < 0 || playerIndex >= _players.Count)
        {
            Announce.SetLiveText(StatusText, "Select a player first.");
            return;
        }

        SquadPlayerItem player = _players[playerIndex];
        bool confirmed = await Dialogs.ConfirmAsync(
            $"Remove {player.Name} ({player.Position}, OVR {player.Overall}) from the transfer market?",
            "Confirm Remove Listing");
        if (!confirmed)
        {
            return;
        }

        try
        {
            JObject response = await _services.Backend.InvokeAsync<JObject>("removePlayerListing",
                new { playerId = _players[playerIndex].Id });
            string message = response?["message"]?.ToString() ?? "Listing removed.";
            Announce.SetLiveText(StatusText, message);

            if (response?["success"]?.Value<bool>() ?? true)
            {
                // Removing an id that is not in the set has no effect, so the redraw simply shows
                // the player unlisted.
                _listedPlayerIds.Remove(_players[playerIndex].Id);
                RefreshPlayerList();
                ListHelpers.SelectIndexSafe(PlayersList, playerIndex);
                UpdateSelected(playerIndex);
            }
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
