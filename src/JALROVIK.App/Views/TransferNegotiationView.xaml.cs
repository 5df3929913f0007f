/*
 * Runs the signing screen for one market player, branching on the listing type. Free agents skip
 * the bid and go straight to a wage and length offer. Loans send one loan bid that completes the
 * move when accepted. Other players go through bid, then contract, then finalize, with the agreed
 * fields carrying the accepted terms from one step to the next. Each step calls a backend command
 * that returns a JObject, and the shared busy flag, set through SetBusyAsync around each call,
 * makes every handler ignore clicks while a call is pending.
 */
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace JALROVIK.App.Views;

public partial class TransferNegotiationView : UserControl
{
    private readonly AppServices _services;
    private readonly TransferMarketPlayer _player;
    /// <summary>
    /// The agreed terms fill in as each stage is accepted. The fee and player id come from the
    /// accepted bid, and the wage, years and role come from the accepted contract. All of them are
    /// reset in SafeReturnToTransferMarket.
    /// </summary>
    private int _agreedFee = 0;
    private int _agreedWage = 0;
    private int _agreedYears = 0;
    /// <summary>
    /// Checked first by every click handler, so repeated clicks during an awaited backend call are
    /// dropped rather than sending a second request.
    /// </summary>
    private bool _busy = false;

    /// <summary>
    /// An empty value means no transfer bid has been accepted yet. Both the contract step and the
    /// finalize step refuse to proceed in that case.
    /// </summary>
    private string _agreedPlayerId = "";
    /// <summary>
    /// Matches the fallback used when no role item is selected and the value restored on reset.
    /// </summary>
    private string _agreedRole = "Rotation";
    /// <summary>
    /// Captured when the view loads and sent with finalizeTransfer, so the final call names the
    /// club the player was listed at.
    /// </summary>
    private string _sellingClubId = "";

    public TransferNegotiationView(AppServices services, TransferMarketPlayer player)
    {
        InitializeComponent();
        _services = services;
        _player = player;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Panel setup depends on ListingType, compared case-insensitively. Any value other than
        // FreeAgent or Loan is treated as a standard transfer and leaves panel visibility as
        // declared.
        _sellingClubId = _player.ClubId;

        PlayerInfoText.Text = $"Negotiating for {_player.Name}, {_player.Position}, overall {_player.Overall}, age {_player.Age}, currently at {_player.Club}.";

        if (string.Equals(_player.ListingType, "FreeAgent", StringComparison.OrdinalIgnoreCase))
        {
            AskingPriceText.Text = $"Free agent. No transfer fee required. Proposed wage: £{_player.Wage}/week.";

            BidPanel.Visibility = Visibility.Collapsed;
            ContractPanel.Visibility = Visibility.Visible;
            BidResultText.Text = _player.Name + " is a free agent. Offer wages and contract length to try to sign him immediately.";
            // Prefills the desired wage if positive, else the current wage clamped to at least 1
            // so the prefilled value passes the wage > 0 check. For example, DesiredWage 0 and
            // Wage 0 gives 1.
            WageOfferBox.Text = (_player.DesiredWage > 0 ? _player.DesiredWage : Math.Max(1, _player.Wage)).ToString();
            WageOfferBox.Focus(FocusState.Programmatic);
        }
        else if (string.Equals(_player.ListingType, "Loan", StringComparison.OrdinalIgnoreCase))
        {
            AskingPriceText.Text = $"Loan target. Suggested loan fee: £{_player.AskingPrice}. Current wage: £{_player.Wage}/week. Wage contribution defaults to 50%.";

            BidPanel.Visibility = Visibility.Visible;
            ContractPanel.Visibility = Visibility.Collapsed;
            // The finalize panel is hidden for loans because an accepted loan bid completes the
            // move in SubmitBidButton_Click.
            FinalizePanel.Visibility = Visibility.Collapsed;
            BidResultText.Text = "Submit a loan offer for " + _player.Name + ". If accepted, the move completes immediately without contract negotiation here.";
            // A negative asking price is shown as 0, which the submit check then rejects as
            // invalid.
            BidAmountBox.Text = Math.Max(0, _player.AskingPrice).ToString();
            BidAmountBox.Focus(FocusState.Programmatic);
        }
        else
        {
            AskingPriceText.Text = $"Asking price: £{_player.AskingPrice}. Current wage: £{_player.Wage}/week.";
            BidAmountBox.Text = _player.AskingPrice.ToString();
            BidAmountBox.Focus(FocusState.Programmatic);
        }
    }

    private async void SubmitBidButton_Click(object sender, RoutedEventArgs e)
    {
        if (_busy)
        {
            return;
        }

        Announce.SetLiveText(StatusText, "Bid submit clicked.");

        // Commas are stripped so "1,500,000" parses as 1500000. Text that does not parse, zero and
        // negative amounts are rejected here before the busy state is set or the backend is
        // called.
        if (!int.TryParse(BidAmountBox.Text.Replace(",", ""), out int amount) || amount <= 0)
        {
            Announce.SetLiveText(StatusText, "Please enter a valid bid amount.");
            Dialogs.Show("Please enter a valid bid amount before submitting.", "Invalid Bid");
            return;
        }

        try
        {
            await SetBusyAsync(true);
            Announce.SetLiveText(StatusText, $"Submitting bid of {Numbers.SpokenMoney(amount)} for {_player.Name}...");

            if (string.Equals(_player.ListingType, "Loan", StringComparison.OrdinalIgnoreCase))
            {
                var loanArgs = new
                {
                    playerId = _player.PlayerId,
                    loanFee = amount,
                    wageContribution = 50
                };

                var loanResult = await _services.Backend.InvokeAsync<JObject>("submitLoanBid", loanArgs);

                string loanMessage = loanResult?["message"]?.ToString() ?? "No response from submitLoanBid.";
                // Comparing with == true treats a missing or null "accepted" field as a rejection
                // instead of throwing.
                bool loanAccepted = loanResult?["accepted"]?.Value<bool>() == true;

                Announce.SetLiveText(StatusText, "submitLoanBid result: " + loanMessage);
                Dialogs.Show(loanMessage, loanAccepted ? "Loan Accepted" : "Loan Response");

                if (loanAccepted)
                {
                    // The session dashboard is cleared on every completed move; the signing and
                    // finalize paths do the same.
                    _services.Session.ActiveDashboard = null;
                    SafeReturnToTransferMarket();
                }
            }
            else
            {
                var bidArgs = new
                {
                    playerId = _player.PlayerId,
                    amount = amount
                };

                var result = await _services.Backend.InvokeAsync<JObject>("submitTransferBid", bidArgs);

                string message = result?["message"]?.ToString() ?? "No response from submitTransferBid.";
                bool accepted = result?["accepted"]?.Value<bool>() == true;

                Announce.SetLiveText(StatusText, "submitTransferBid result: " + message);

                if (accepted)
                {
                    // If the response omits playerId or agreedFee, the market player's id and the
                    // amount the user bid are used instead.
                    _agreedPlayerId = result?["playerId"]?.ToString() ?? _player.PlayerId;
                    _agreedFee = result?["agreedFee"]?.Value<int>() ?? amount;

                    BidPanel.Visibility = Visibility.Collapsed;
                    ContractPanel.Visibility = Visibility.Visible;
                    BidResultText.Text = message;

                    Dialogs.Show(message, "Bid Accepted");
                    WageOfferBox.Focus(FocusState.Programmatic);
                }
                else
                {
                    // A positive counter offer replaces the amount in the box so the user can
                    // resubmit it. A missing or zero counter leaves the user's figure in place.
                    int counter = result?["counterOffer"]?.Value<int>() ?? 0;
                    if (counter > 0)
                    {
                        BidAmountBox.Text = counter.ToString();
                    }

                    Dialogs.Show(message, "Bid Response");
                }
            }
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, "Submit bid error: " + ex.Message);
            Dialogs.Show(ex.Message, "Submit Bid Error");
        }
        finally
        {
            // Runs on success, rejection and error alike, so the inputs are always re-enabled
            // after the call.
            await SetBusyAsync(false);
        }
    }

    private async void NegotiateContractButton_Click(object sender, RoutedEventArgs e)
{
    if (_busy)
    {
        return;
    }

    Announce.SetLiveText(StatusText, "Contract submit clicked.");

    if (!int.TryParse(WageOfferBox.Text.Replace(",", ""), out int wage) || wage <= 0)
    {
        Announce.SetLiveText(StatusText, "Please enter a valid weekly wage.");
        Dialogs.Show("Please enter a valid weekly wage before submitting.", "Invalid Contract Offer");
        return;
    }

    // The minimum-wage check is local and applies only to free agents with a positive minimum.
    // With a minimum of 20000, an offer of 15000 is refused here without calling
    // offerFreeAgentContract.
    if (string.Equals(_player.ListingType, "FreeAgent", StringComparison.OrdinalIgnoreCase) &&
        _player.MinimumWage > 0 &&
        wage < _player.MinimumWage)
    {
        string rejectedMessage =
            $"{_player.Name} expects around {Numbers.SpokenMoney(_player.DesiredWage)} per week and will not consider offers below {Numbers.SpokenMoney(_player.MinimumWage)}.";

        Announce.SetLiveText(StatusText, rejectedMessage);
        Dialogs.Show(rejectedMessage, "Offer Too Low");
        return;
    }

    // Years and role come from the selected item's Tag. With no selection, years default to "2"
    // and role to "Rotation".
    string years = (ContractYearsCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "2";
    string role = (RoleCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Rotation";

    int parsedYears = int.Parse(years);

    try
    {
        await SetBusyAsync(true);

        if (string.Equals(_player.ListingType, "FreeAgent", StringComparison.OrdinalIgnoreCase))
        {
            Announce.SetLiveText(StatusText, $"Submitting free-agent contract offer to {_player.Name}...");

            var offerArgs = new
            {
                playerId = _player.PlayerId,
                weeklyWage = wage,
                years = parsedYears
            };

            var result = await _services.Backend.InvokeAsync<JObject>(
                "offerFreeAgentContract",
                offerArgs
            );

            // An offer counts as accepted if any of three response shapes says so: accepted true,
            // outcome "accepted", or success true.
            bool accepted = result?["accepted"]?.Value<bool>() == true ||
                            string.Equals(result?["outcome"]?.ToString(), "accepted", StringComparison.OrdinalIgnoreCase) ||
                            result?["success"]?.Value<bool>() == true;

            string message = result?["message"]?.ToString() ?? "No response.";

            Announce.SetLiveText(StatusText, "offerFreeAgentContract result: " + message);

            if (accepted)
            {
                _services.Session.ActiveDashboard = null;

                ContractPanel.Visibility = Visibility.Collapsed;
                FinalizePanel.Visibility = Visibility.Collapsed;
                BidPanel.Visibility = Visibility.Collapsed;
                IsEnabled = false;

                Dialogs.Show(message, "Signing Complete");
                SafeReturnToTransferMarket();
            }
            else
            {
                Dialogs.Show(message, "Contract Rejected");
            }

            // Returns so the free-agent path never reaches the transfer-only checks and calls
            // below.
            return;
        }

        // The transfer contract needs the player id stored when the bid was accepted; without it,
        // no negotiateContract call is made.
        if (string.IsNullOrWhiteSpace(_agreedPlayerId))
        {
            Announce.SetLiveText(StatusText, "Cannot negotiate contract yet: no accepted transfer bid exists.");
            Dialogs.Show("You must first have an accepted transfer bid before negotiating a contract.", "No Accepted Bid");
            return;
        }

        Announce.SetLiveText(
            StatusText,
            $"Submitting contract offer for {_player.Name}: wage {Numbers.SpokenMoney(wage)}, {parsedYears} years, role {role}."
        );

        var contractArgs = new
        {
            playerId = _agreedPlayerId,
            wage = wage,
            years = parsedYears,
            role = role
        };

        var contractResult = await _services.Backend.InvokeAsync<JObject>(
            "negotiateContract",
            contractArgs
        );

        bool contractAccepted = contractResult?["accepted"]?.Value<bool>() == true ||
                                string.Equals(contractResult?["outcome"]?.ToString(), "accepted", StringComparison.OrdinalIgnoreCase) ||
                                contractResult?["success"]?.Value<bool>() == true;

        string outcome = contractResult?["outcome"]?.ToString() ?? string.Empty;
        string contractMessage = contractResult?["message"]?.ToString() ?? "No response.";

        Announce.SetLiveText(StatusText, $"negotiateContract result ({outcome}): {contractMessage}");

        if (contractAccepted)
        {
            // The terms are stored only on acceptance, so FinalizeButton_Click's check on wage and
            // years passes only after a successful negotiation.
            _agreedWage = wage;
            _agreedYears = parsedYears;
            _agreedRole = role;

            ContractPanel.Visibility = Visibility.Collapsed;
            FinalizePanel.Visibility = Visibility.Visible;
            ContractResultText.Text = contractMessage + " Press Complete Transfer to finalize.";

            Dialogs.Show(contractMessage, "Contract Accepted");
            FinalizeButton.Focus(FocusState.Programmatic);
        }
        else
        {
            Dialogs.Show(contractMessage, "Contract Response");
        }
    }
    catch (Exception ex)
    {
        Announce.SetLiveText(StatusText, "Contract negotiation error: " + ex.Message);
        Dialogs.Show(ex.Message, "Negotiation Error");
    }
    finally
    {
        await SetBusyAsync(false);
    }
}

    private async void FinalizeButton_Click(object sender, RoutedEventArgs e)
{
    if (_busy)
    {
        return;
    }

    try
    {
        Announce.SetLiveText(StatusText, "Finalize clicked.");

        if (string.Equals(_player.ListingType, "FreeAgent", StringComparison.OrdinalIgnoreCase))
        {
            // Free agents are signed in the contract step, so finalize just navigates back.
            _services.Navigation.GoBack();
            return;
        }

        // Blocks finalizing until both an accepted bid and accepted contract terms are recorded;
        // the zero defaults fail the wage and years checks.
        if (string.IsNullOrWhiteSpace(_agreedPlayerId) ||
            _agreedWage <= 0 ||
            _agreedYears <= 0)
        {
            Announce.SetLiveText(
                StatusText,
                "Cannot finalize transfer: missing accepted contract terms."
            );

            Dialogs.Show(
                "You must first complete contract negotiation successfully before finalizing the transfer.",
                "Finalize Blocked"
            );

            return;
        }

        await SetBusyAsync(true);

        Announce.SetLiveText(StatusText, $"Finalizing transfer for {_player.Name}...");

        var args = new
        {
            playerId = _agreedPlayerId,
            sellingClubId = _sellingClubId,
            agreedWage = _agreedWage,
            agreedYears = _agreedYears,
            agreedRole = _agreedRole
        };

        var result = await _services.Backend.InvokeAsync<JObject>(
            "finalizeTransfer",
            args
        );

        bool success = result?["success"]?.Value<bool>() == true;

        string message =
            result?["message"]?.ToString() ??
            "Transfer completed.";

        Announce.SetLiveText(
            StatusText,
            "finalizeTransfer result: " + message
        );

        // The button is disabled after any response. The finally block then re-enables it only if
        // FinalizePanel is still visible, which is the case after a failure but not after a
        // success, where the panel is collapsed.
        FinalizeButton.IsEnabled = false;

        if (success)
        {
            _services.Session.ActiveDashboard = null;

            ContractPanel.Visibility = Visibility.Collapsed;
            FinalizePanel.Visibility = Visibility.Collapsed;
            BidPanel.Visibility = Visibility.Collapsed;

            IsEnabled = false;

            Dialogs.Show(message, "Transfer Complete");

            SafeReturnToTransferMarket();
        }
        else
        {
            Dialogs.Show(message, "Transfer Failed");
        }
    }
    catch (Exception ex)
    {
        Announce.SetLiveText(
            StatusText,
            "Finalize transfer error: " + ex.Message
        );

        Dialogs.Show(
            ex.Message,
            "Finalize Transfer Error"
        );
    }
    finally
    {
        await SetBusyAsync(false);
    }
}

    /// <summary>
    /// The agreed state is cleared before navigating so no accepted terms outlive this negotiation.
    /// </summary>
    private void SafeReturnToTransferMarket()
    {
        _agreedPlayerId = string.Empty;
        _agreedFee = 0;
        _agreedWage = 0;
        _agreedYears = 0;
        _agreedRole = "Rotation";
        _sellingClubId = string.Empty;

        // If a transfer market view is found in the back stack, it is returned to and refreshed.
        // Otherwise the navigation stack is reset to a new market view.
        if (_services.Navigation.TryGoBackTo<TransferMarketView>(out var marketView) && marketView is not null)
        {
            marketView.RefreshAfterTransaction();
            return;
        }

        _services.Navigation.ResetAndNavigate(new TransferMarketView(_services));
    }

    /// <summary>
    /// All work here is synchronous. The completed task is awaited only so callers can use await in
    /// try and finally.
    /// </summary>
    private async Task SetBusyAsync(bool busy)
    {
        _busy = busy;

        BidAmountBox.IsEnabled = !busy;
        WageOfferBox.IsEnabled = !busy;
        ContractYearsCombo.IsEnabled = !busy;
        RoleCombo.IsEnabled = !busy;
        // Finalize is enabled only when not busy and the finalize panel is showing, so it stays
        // disabled through the bid and contract stages.
        FinalizeButton.IsEnabled = !busy && FinalizePanel.Visibility == Visibility.Visible;

        await Task.CompletedTask;
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        // Back navigation is ignored while a backend call is in progress.
        if (_busy)
        {
            return;
        }

        _services.Navigation.GoBack();
    }
}
