/*
 * Lists the backend's free agents, shows details for the selected one and submits contract offers
 * for them. Loading fills the shared _players array and builds one display string per entry in the
 * same order, so the list's selected index is used directly as an index into _players by
 * UpdateSelected and OfferContractButton_Click. An offer is checked locally (parsed wage, the
 * player's minimum wage, contract length, player id) before the backend is called. When the offer
 * is accepted, the session dashboard is cleared and the list is reloaded.
 */
using JALROVIK.App.Services;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Newtonsoft.Json.Linq;
using Windows.System;

namespace JALROVIK.App.Views;

public partial class FreeAgentView : UserControl
{
    private readonly AppServices _services;
    /// <summary>
    /// Raw player array from the last load. It is null or empty when no players are available, and
    /// every index lookup is bounds-checked against it.
    /// </summary>
    private JArray _players;

    public FreeAgentView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        await LoadPlayers();
    }

    private async Task LoadPlayers()
    {
        try
        {
            var response = await _services.Backend.InvokeAsync<JObject>("getFreeAgents");
            // A missing response or a missing or non-array "players" field gives null, which is
            // treated the same as an empty list.
            _players = response?["players"] as JArray;
            if (_players == null || _players.Count == 0)
            {
                SummaryText.Text = "No free agents available.";
                // A placeholder string stands in as the only list item. _players is still null or
                // empty, so selecting it shows "No player selected." and offers are refused.
                PlayersList.ItemsSource = new List<string> { "No free agents found." };
                return;
            }
            SummaryText.Text = $"{_players.Count} free agents available.";
            PlayersList.ItemsSource = _players.Select(p =>
                $"{p["name"]}, {p["position"]}, overall {p["overall"]}, age {p["age"]}, desired wage {p["desiredWage"]}").ToList();
            if (_players.Count > 0)
            {
                // Selects the first player and fills the detail text and wage box for them.
                ListHelpers.SelectIndexSafe(PlayersList, 0);
                UpdateSelected(0);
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
        // Guards against -1 (nothing selected) and indices left over from an earlier, longer list.
        if (_players == null || index < 0 || index >= _players.Count)
        {
            SelectedPlayerText.Text = "No player selected.";
            return;
        }

        var player = _players[index];
        SelectedPlayerText.Text = $"Selected: {player["name"]}, {player["position"]}, overall {player["overall"]}, age {player["age"]}. Desired wage: {player["desiredWage"]}.";
        // Prefills the offer with the player's desired wage. If that field is missing, 1000 is
        // used.
        WageOfferBox.Text = player["desiredWage"]?.ToString() ?? "1000";
        Announce.SetLiveText(StatusText, string.Empty);

    }

    private void WageOfferBox_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == VirtualKey.Enter && OfferContractButton.IsEnabled)
        {
            // Enter reuses the click handler. The IsEnabled check ignores Enter while an offer is
            // already being submitted.
            OfferContractButton_Click(OfferContractButton, new Microsoft.UI.Xaml.RoutedEventArgs());
            e.Handled = true;
        }
    }

   private async void OfferContractButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        var index = PlayersList.SelectedIndex;
        if (_players == null || index < 0 || index >= _players.Count)
        {
            Announce.SetLiveText(StatusText, "Select a player first.");
            return;
        }

        // Commas are stripped, so "1,500" parses as 1500. Non-numeric, zero and negative entries
        // are refused.
        if (!int.TryParse(WageOfferBox.Text.Replace(",", ""), out var weeklyWage) || weeklyWage <= 0)
        {
            Announce.SetLiveText(StatusText, "Enter a valid wage.");
            return;
        }

        // A missing minimum wage becomes 0, which turns off the floor check below. A missing
        // desired wage falls back to the minimum, so with a minimum of 800 and an offer of 700 the
        // message quotes 800 twice.
        var minimumWage = _players[index]["minimumWage"]?.Value<int>() ?? 0;
        var desiredWage = _players[index]["desiredWage"]?.Value<int>() ?? minimumWage;
        if (minimumWage > 0 && weeklyWage < minimumWage)
        {
            var name = _players[index]["name"]?.ToString() ?? "This player";
            var message = name + " expects around " + Numbers.SpokenMoney(desiredWage) + " per week and will not consider offers below " + Numbers.SpokenMoney(minimumWage) + ".";
            Announce.SetLiveText(StatusText, message);
            Dialogs.Show(message, "Offer Too Low");
            return;
        }

        var selectedItem = ContractYearsCombo.SelectedItem as ComboBoxItem;
        // The contract length comes from the selected item's Tag. No selection, a non-numeric Tag,
        // or a value below 1 all give 2 years.
        var yearsText = selectedItem?.Tag?.ToString() ?? "2";
        if (!int.TryParse(yearsText, out var years) || years < 1)
        {
            years = 2;
        }

        var playerId = _players[index]["id"]?.ToString() ?? string.Empty;
        var playerName = _players[index]["name"]?.ToString() ?? "This player";
        if (string.IsNullOrWhiteSpace(playerId))
        {
            Announce.SetLiveText(StatusText, "The selected player is invalid. Please reselect and try again.");
            Dialogs.Show(StatusText.Text, "Free Agent Error");
            return;
        }

        try
        {
            // Inputs are disabled for the duration of the await so the selection and wage cannot
            // change and a second offer cannot be sent. The finally block re-enables them whether
            // the call succeeds or fails.
            OfferContractButton.IsEnabled = false;
            PlayersList.IsEnabled = false;
            ContractYearsCombo.IsEnabled = false;
            WageOfferBox.IsEnabled = false;
            Announce.SetLiveText(StatusText, "Submitting contract offer to " + playerName + "...");
            var response = await _services.Backend.InvokeAsync<JObject>("offerFreeAgentContract", new { playerId, weeklyWage, years });
            // Any of three response shapes counts as acceptance: accepted true, success true, or
            // an outcome of "accepted" in any letter case.
            var accepted = response?["accepted"]?.Value<bool>() == true || response?["success"]?.Value<bool>() == true || string.Equals(response?["outcome"]?.ToString(), "accepted", StringComparison.OrdinalIgnoreCase);
            var outcome = response?["outcome"]?.ToString() ?? (accepted ? "accepted" : "rejected");
            var message = response?["message"]?.ToString();
            if (string.IsNullOrWhiteSpace(message))
            {
                message = accepted ? playerName + " accepted your contract offer." : playerName + " rejected your contract offer.";
            }
            Announce.SetLiveText(StatusText, "Result: " + outcome + ". " + message);
            Dialogs.Show(StatusText.Text, accepted ? "Contract Accepted" : "Contract Decision");
            if (accepted)
            {
                // After signing, the session's cached dashboard is dropped and the list is fetched
                // again from the backend.
                _services.Session.ActiveDashboard = null;
                await LoadPlayers();
            }
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, "Error submitting offer: " + ex.Message);
            Dialogs.Show(StatusText.Text, "Free Agent Error");
        }
        finally
        {
            OfferContractButton.IsEnabled = true;
            PlayersList.IsEnabled = true;
            ContractYearsCombo.IsEnabled = true;
            WageOfferBox.IsEnabled = true;
        }
    }
    private void BackButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
