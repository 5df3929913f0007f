/*
 * Lists transfer-market players from getTransferMarket for loan offers, keeping _players in the
 * same order as the list items so a selected index picks the player. Submitting checks the
 * selection and fee, reads the wage contribution from the combo box and sends submitLoanBid. The
 * backend's message is shown whether the bid is accepted or not, and an accepted deal clears the
 * session's cached dashboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json.Linq;

namespace JALROVIK.App.Views;

public sealed partial class LoanMarketView : UserControl
{
    private readonly AppServices _services;
    private List<TransferMarketPlayer> _players = new();

    public LoanMarketView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            var data = await _services.Backend.InvokeAsync<TransferMarketResponse>("getTransferMarket");
            _players = data.Players;
            SummaryText.Text = $"{_players.Count} players on the market. You can approach any for a loan deal.";
            PlayersList.ItemsSource = _players.Select(p => p.Summary).ToList();
            if (_players.Count > 0)
            {
                // UpdateSelected is also called directly, so the detail text for the first player
                // does not depend on SelectionChanged firing for this programmatic selection.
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
        => UpdateSelected(PlayersList.SelectedIndex);

    private void UpdateSelected(int index)
    {
        // A SelectedIndex of -1, meaning no selection, or an index past the data is ignored and
        // leaves the previous text.
        if (index >= 0 && index < _players.Count)
        {
            var p = _players[index];
            SelectedPlayerText.Text = $"Selected: {p.Name}, {p.Position}, overall {p.Overall}, {p.Club}. Value: {p.AskingPrice}.";
        }
    }

    private async void SubmitLoanButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var index = PlayersList.SelectedIndex;
            if (index < 0 || index >= _players.Count)
            {
                Announce.SetLiveText(StatusText, "Select a player first.");
                return;
            }

            // Commas are stripped first, so "1,500,000" parses as 1500000. Decimals or values
            // beyond int range fail and send focus back to the box.
            if (!int.TryParse(LoanFeeBox.Text.Replace(",", ""), out var fee))
            {
                Announce.SetLiveText(StatusText, "Enter a valid whole number for the loan fee.");
                LoanFeeBox.Focus(FocusState.Programmatic);
                return;
            }
            // The selected item's Tag holds the wage contribution, and the value falls back to 50
            // when nothing is selected or there is no tag. A Tag that is not a whole number throws
            // and ends in the catch below.
            var contrib = int.Parse((WageContribCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "50");

            var result = await _services.Backend.InvokeAsync<JObject>("submitLoanBid", new
            {
                playerId = _players[index].PlayerId,
                loanFee = fee,
                wageContribution = contrib
            });

            // A null result or a missing accepted field counts as not accepted.
            var accepted = result?["accepted"]?.Value<bool>() ?? false;
            var message = result?["message"]?.ToString() ?? "No response.";
            Announce.SetLiveText(StatusText, message);
            if (accepted)
            {
                // After an accepted deal the cached dashboard is set to null, so the session no
                // longer holds the one from before the loan.
                _services.Session.ActiveDashboard = null;
            }
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
        => _services.Navigation.GoBack();
}
