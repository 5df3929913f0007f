/*
 * Shows one squad player's details and sends contract renewal, transfer listing and loan listing
 * requests for that player. The constructor stores the services and the player, then calls
 * PopulateDetails once to fill every text block and one summary string from the player. The
 * renewal flow takes two clicks: OfferRenewalButton_Click opens and pre-fills the panel, and
 * SubmitRenewalButton_Click validates the input, calls the backend and, on acceptance, changes
 * _player and redraws the contract lines. The transfer, loan and back handlers each make a single
 * call, and backend results and errors are written to StatusText through Announce.SetLiveText.
 */
using System;
using System.Linq;
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using WinRT.Interop;

namespace JALROVIK.App.Views;

/// <summary>
/// Player detail view showing stats and renewal options.
/// </summary>
public partial class PlayerDetailView : UserControl
{
    /// <summary>
    /// Supplies the Backend used for the renewal and listing calls and the Navigation used by the
    /// back button.
    /// </summary>
    private readonly AppServices _services;
    /// <summary>
    /// The player being shown; an accepted renewal changes its Wage, ContractYears and
    /// ContractExpirySeason.
    /// </summary>
    private SquadPlayerItem _player;

    /// <summary>
    /// PopulateDetails runs after InitializeComponent because it writes to the named controls that
    /// InitializeComponent sets up.
    /// </summary>
    public PlayerDetailView(AppServices services, SquadPlayerItem player)
    {
        InitializeComponent();
        _services = services;
        _player = player;
        PopulateDetails();
    }

    private void PopulateDetails()
    {
        // The position match ignores case, so "goalkeeper" and "GOALKEEPER" both count; any other
        // spelling or label gets the outfield layout.
        bool isGoalkeeper = string.Equals(_player.Position, "Goalkeeper", StringComparison.OrdinalIgnoreCase);
        string currencySymbol = "£";

        PlayerNameText.Text = _player.Name;
        PositionText.Text = $"Position: {_player.Position}";
        AgeText.Text = $"Age: {_player.Age}";
        OverallText.Text = $"Overall rating: {_player.Overall}";
        PotentialText.Text = $"Potential: {_player.Potential}";
        ValueText.Text = $"Transfer value: {currencySymbol}{_player.Value}";
        AppearancesText.Text = $"Appearances this season: {_player.Appearances}";
        GoalsText.Text = $"Goals this season: {_player.Goals}";
        AssistsText.Text = $"Assists this season: {_player.Assists}";

        // Hide goals/assists for goalkeepers if they are zero
        if (isGoalkeeper)
        {
            // A goalkeeper with 0 goals and 1 assist shows only the assists line.
            GoalsText.Visibility = _player.Goals > 0 ? Visibility.Visible : Visibility.Collapsed;
            AssistsText.Visibility = _player.Assists > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        else
        {
            GoalsText.Visibility = Visibility.Visible;
            AssistsText.Visibility = Visibility.Visible;
        }

        // Show clean sheets for goalkeepers, hide for others
        if (isGoalkeeper)
        {
            CleanSheetsText.Text = $"Clean sheets this season: {_player.CleanSheets}";
            CleanSheetsText.Visibility = Visibility.Visible;
        }
        else
        {
            CleanSheetsText.Visibility = Visibility.Collapsed;
        }

        YellowCardsText.Text = $"Yellow cards: {_player.YellowCards}";
        RedCardsText.Text = $"Red cards: {_player.RedCards}";

        // Awards
        if (_player.Awards != null && _player.Awards.Count > 0)
        {
            // Awards are joined with "; " in their stored order; a null or empty list hides the
            // line.
            AwardsText.Text = "Awards: " + string.Join("; ", _player.Awards);
            AwardsText.Visibility = Visibility.Visible;
        }
        else
        {
            AwardsText.Visibility = Visibility.Collapsed;
        }

        // Career record (club career)
        CareerAppearancesText.Text = $"Career appearances at this club: {_player.CareerAppearances}";
        CareerGoalsText.Text = $"Career goals at this club: {_player.CareerGoals}";
        CareerAssistsText.Text = $"Career assists at this club: {_player.CareerAssists}";

        // Hide goals/assists for goalkeepers if they are zero
        if (isGoalkeeper)
        {
            CareerGoalsText.Visibility = _player.CareerGoals > 0 ? Visibility.Visible : Visibility.Collapsed;
            CareerAssistsText.Visibility = _player.CareerAssists > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        else
        {
            CareerGoalsText.Visibility = Visibility.Visible;
            CareerAssistsText.Visibility = Visibility.Visible;
        }

        // Show career clean sheets for goalkeepers, hide for others
        if (isGoalkeeper)
        {
            CareerCleanSheetsText.Text = $"Career clean sheets at this club: {_player.CareerCleanSheets}";
            CareerCleanSheetsText.Visibility = Visibility.Visible;
        }
        else
        {
            CareerCleanSheetsText.Visibility = Visibility.Collapsed;
        }

        WageText.Text = $"Wage: {currencySymbol}{_player.Wage}/week";
        ContractYearsText.Text = $"Contract years remaining: {_player.ContractYears}";
        // Null, empty or whitespace-only expiry text is shown as "Unknown".
        ContractExpiryText.Text = "Contract expires: " + (string.IsNullOrWhiteSpace(_player.ContractExpirySeason)
            ? "Unknown"
            : _player.ContractExpirySeason);
        MarketStatusText.Text = $"Transfer listed: {(_player.TransferListed ? "Yes" : "No")}. Loan listed: {(_player.LoanListed ? "Yes" : "No")}.";

        // Only null or empty morale becomes "Unknown"; unlike the expiry check above,
        // whitespace-only morale is shown as it is.
        MoraleText.Text = "Morale: " + (string.IsNullOrEmpty(_player.Morale) ? "Unknown" : _player.Morale);
        AvailabilityText.Text = "Availability: " + _player.StatusLabel;

        // Build comprehensive spoken summary including awards
        var summary = new System.Text.StringBuilder();
        summary.Append($"{_player.Name}. ");
        summary.Append($"Position: {_player.Position}. ");
        summary.Append($"Age: {_player.Age}. ");
        summary.Append($"Overall: {_player.Overall}. ");
        summary.Append($"Potential: {_player.Potential}. ");
        summary.Append($"Value: {currencySymbol}{_player.Value}. ");
        // The summary always includes goals and assists, even for a goalkeeper with zero in both,
        // so it can say more than the visible lines do; the expiry season and the listing status
        // are left out of it.
        summary.Append($"This season: {_player.Appearances} appearances, {_player.Goals} goals, {_player.Assists} assists");
        if (isGoalkeeper)
        {
            summary.Append($", {_player.CleanSheets} clean sheets");
        }
        summary.Append($". Yellow cards: {_player.YellowCards}. Red cards: {_player.RedCards}. ");
        summary.Append($"Club career: {_player.CareerAppearances} appearances, {_player.CareerGoals} goals, {_player.CareerAssists} assists");
        if (isGoalkeeper)
        {
            summary.Append($", {_player.CareerCleanSheets} clean sheets");
        }
        summary.Append($". Wage: {currencySymbol}{_player.Wage} per week. ");
        summary.Append($"Contract: {_player.ContractYears} years remaining. ");
        summary.Append($"Morale: {(string.IsNullOrEmpty(_player.Morale) ? "Unknown" : _player.Morale)}. ");
        summary.Append($"Availability: {_player.StatusLabel}.");
        if (_player.Awards != null && _player.Awards.Count > 0)
        {
            // Awards go last and are added only when the list has entries, so the summary still
            // ends with a full stop without them.
            summary.Append($" Awards: {string.Join("; ", _player.Awards)}.");
        }
        PlayerSummaryText.Text = summary.ToString();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Runs when the control has loaded, so focus lands on the summary text block first.
        PlayerSummaryText.Focus(FocusState.Programmatic);
    }

    private void OfferRenewalButton_Click(object sender, RoutedEventArgs e)
    {
        RenewalPanel.Visibility = Visibility.Visible;
        OfferRenewalButton.Visibility = Visibility.Collapsed;
        // Pre-fills the current weekly wage and a three-year term, then moves focus into the wage
        // box.
        WageOfferBox.Text = _player.Wage.ToString();
        ContractYearsBox.Text = "3";
        WageOfferBox.Focus(FocusState.Programmatic);
    }

    private async void SubmitRenewalButton_Click(object sender, RoutedEventArgs e)
    {
        // Any text that does not parse as an int, or a value of zero or less, stops here with a
        // message, no backend call is made and the panel stays open.
        if (!int.TryParse(WageOfferBox.Text, out int wageOffer) || wageOffer <= 0)
        {
            Announce.SetLiveText(StatusText, "Please enter a valid wage offer.");
            return;
        }

        if (!int.TryParse(ContractYearsBox.Text, out int contractYears) || contractYears <= 0)
        {
            Announce.SetLiveText(StatusText, "Please enter a valid contract length.");
            return;
        }

        try
        {
            Announce.SetLiveText(StatusText, "Submitting offer...");
            // The anonymous object carries the player Id, wage offer and contract years to the
            // "offerContractRenewal" backend call, and the reply is read as a
            // ContractOfferResponse.
            var response = await _services.Backend.InvokeAsync<ContractOfferResponse>(
                "offerContractRenewal",
                new { playerId = _player.Id, wageOffer, contractYears });

            Announce.SetLiveText(StatusText, response.Accepted ? "Contract accepted! " + response.Message : "Contract rejected. " + response.Message);
            StatusText.Visibility = Visibility.Visible;

            if (response.Accepted)
            {
                int currentExpiryYear;
                // Works out the new expiry from the old one: if the expiry is "2027" and 2 years
                // remain, the current season is 2025, so a 3-year deal gives "2028". Expiry text
                // that is not a plain integer is left as it is. This must run before ContractYears
                // is overwritten below, because it needs the old value.
                if (int.TryParse(_player.ContractExpirySeason, out currentExpiryYear))
                {
                    int currentSeason = currentExpiryYear - _player.ContractYears;
                    _player.ContractExpirySeason = (currentSeason + contractYears).ToString();
                }

                _player.Wage = wageOffer;
                _player.ContractYears = contractYears;
                // Redraws the three contract lines so the view matches the updated _player; this
                // wage text is built with Numbers.SpokenMoney and "a week".
                WageText.Text = "Wage: " + Numbers.SpokenMoney(_player.Wage) + " a week";
                ContractYearsText.Text = $"Contract years remaining: {_player.ContractYears}";
                ContractExpiryText.Text = "Contract expires: " + (string.IsNullOrWhiteSpace(_player.ContractExpirySeason)
                    ? "Unknown"
                    : _player.ContractExpirySeason);
            }

            // The panel closes and the offer button comes back whether the offer was accepted or
            // rejected.
            RenewalPanel.Visibility = Visibility.Collapsed;
            OfferRenewalButton.Visibility = Visibility.Visible;
            StatusText.Visibility = Visibility.Visible;
            StatusText.Focus(FocusState.Programmatic);
        }
        catch (Exception ex)
        {
            // On an exception the renewal panel stays open with the entered values, so the user
            // can submit again.
            Announce.SetLiveText(StatusText, ex.Message);
            StatusText.Visibility = Visibility.Visible;
        }
    }

    private async void ListForTransferButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The asking price is the highest of the transfer value, Overall squared times 1000,
            // and a floor of 1000. For example, Overall 70 gives 4,900,000, which beats a Value of
            // 3,000,000, and Overall 0 falls back to 1000.
            int askingPrice = Math.Max(_player.Value, Math.Max(1000, _player.Overall * _player.Overall * 1000));
            var response = await _services.Backend.InvokeAsync<ContractOfferResponse>(
                "listPlayerForSale",
                new { playerId = _player.Id, askingPrice });

            // Only the backend's message is shown; the TransferListed flag and MarketStatusText
            // are not updated here.
            Announce.SetLiveText(StatusText, response.Message);
            StatusText.Visibility = Visibility.Visible;
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
            StatusText.Visibility = Visibility.Visible;
        }
    }

    private async void ListForLoanButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Only the player Id is sent to "listPlayerForLoan"; the loan terms are left to the
            // backend.
            var response = await _services.Backend.InvokeAsync<ContractOfferResponse>(
                "listPlayerForLoan",
                new { playerId = _player.Id });

            Announce.SetLiveText(StatusText, response.Message);
            StatusText.Visibility = Visibility.Visible;
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
            StatusText.Visibility = Visibility.Visible;
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        // Returns to the previous view through the shared navigation service.
        _services.Navigation.GoBack();
    }
}
