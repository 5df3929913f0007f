/*
 * Fetches a finance snapshot from the backend through "getFinances" and shows it in two ways: as
 * summary text blocks and as a list of explanatory sentences. It also lets the user pick a
 * transfer/wage split on a slider and send it with "setBudgetAllocation". LoadAsync does every
 * fetch: it clears the list, disables the buttons, and on success hands the response to
 * RenderFinance; on failure it blanks every field. The _refreshing flag is shared with the list's
 * selection handler so that clearing and refilling the list does not overwrite the detail text.
 * _lastFinance records whether the latest load succeeded, and that decides whether applying an
 * allocation is allowed.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json.Linq;

namespace JALROVIK.App.Views;

public partial class FinanceView : UserControl
{
    private readonly AppServices _services;
    /// <summary>
    /// Bound as the list's ItemsSource in the constructor, so adding or clearing entries here
    /// updates the visible list directly.
    /// </summary>
    private readonly ObservableCollection<string> _items = new();
    /// <summary>
    /// True for the whole of LoadAsync, including RenderFinance, so selection changes made by code
    /// in that window are ignored.
    /// </summary>
    private bool _refreshing;
    /// <summary>
    /// Null before the first successful load and after any failed one; both finally blocks use it
    /// to enable or disable the apply button.
    /// </summary>
    private FinanceResponse? _lastFinance;

    public FinanceView(AppServices services)
    {
        InitializeComponent();
        _services = services;
        FinanceList.ItemsSource = _items;
        // Wired here rather than in markup; the handler only relabels the split and sends nothing
        // until the apply button is pressed.
        AllocationSlider.ValueChanged += AllocationSlider_ValueChanged;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        await LoadAsync();
    }

    private static string FormatMoney(string symbol, int value)
    {
        return Numbers.SpokenMoney(value, symbol);
    }

    /// <summary>
    /// Turns a signed amount into a direction word plus the magnitude, e.g. -1500 becomes "down"
    /// followed by the spoken form of 1500; zero counts as "up".
    /// </summary>
    private static string SignedMoney(string symbol, int value)
    {
        if (value < 0)
        {
            return $"down {Numbers.SpokenMoney(Math.Abs(value), symbol)}";
        }

        return $"up {Numbers.SpokenMoney(value, symbol)}";
    }

    /// <summary>
    /// When statusOverride is given, it replaces both the loading message and the final status, so
    /// a refresh or an apply ends on that text instead of the backend's message.
    /// </summary>
    private async Task LoadAsync(string? statusOverride = null)
    {
        try
        {
            // Set before the selection is reset, because setting SelectedIndex to -1 raises
            // SelectionChanged and the handler must skip it.
            _refreshing = true;
            FinanceList.SelectedIndex = -1;
            _items.Clear();
            ApplyAllocationButton.IsEnabled = false;
            RefreshButton.IsEnabled = false;
            StatusText.SetLiveText(statusOverride ?? "Loading finance data...");

            // Any backend or deserialization failure lands in the catch below, leaving the list
            // empty apart from the error line.
            var data = await _services.Backend.InvokeAsync<FinanceResponse>("getFinances");
            _lastFinance = data;
            RenderFinance(data, statusOverride);
        }
        catch (Exception ex)
        {
            // Cleared so that the finally block keeps the apply button disabled while no valid
            // data is shown.
            _lastFinance = null;
            HeaderText.Text = "Finance data could not be loaded.";
            BalanceText.Text = string.Empty;
            TransferBudgetText.Text = string.Empty;
            WageBudgetText.Text = string.Empty;
            DebtText.Text = string.Empty;
            BoardConfidenceText.Text = string.Empty;
            WagePressureText.Text = string.Empty;
            OutlookText.Text = string.Empty;
            WeeklyIncomeText.Text = string.Empty;
            WeeklyCostsText.Text = string.Empty;
            SeasonTransfersText.Text = string.Empty;
            BudgetPlanningText.Text = string.Empty;
            StatusText.SetLiveText("Finance screen failed to load.");
            DetailText.Text = ex.Message;
            _items.Clear();
            _items.Add("Finance data could not be loaded.");
        }
        finally
        {
            // Runs on both paths; the refresh button is always re-enabled, but the apply button
            // only after a successful load.
            _refreshing = false;
            ApplyAllocationButton.IsEnabled = _lastFinance != null;
            RefreshButton.IsEnabled = true;
        }
    }

    private void RenderFinance(FinanceResponse data, string? statusOverride)
    {
        // Fallbacks keep the header readable when the backend omits the currency, club, league or
        // stadium.
        var symbol = string.IsNullOrWhiteSpace(data.CurrencySymbol) ? "£" : data.CurrencySymbol;
        var clubName = data.Club?.Name ?? "Your Club";
        var leagueName = string.IsNullOrWhiteSpace(data.LeagueName) ? "Unknown League" : data.LeagueName;
        var stadium = data.Club?.Stadium ?? "Unknown Stadium";

        HeaderText.Text =
            $"{clubName} - {leagueName} (tier {data.LeagueTier})\nStadium: {stadium}";
        // Status precedence: caller override first, then a non-blank backend message, then a
        // default.
        StatusText.SetLiveText(statusOverride ?? (!string.IsNullOrWhiteSpace(data.StatusMessage) ? data.StatusMessage : "Finance updated."));

        BalanceText.Text = FormatMoney(symbol, data.Balance);
        TransferBudgetText.Text = FormatMoney(symbol, data.TransferBudget);
        WageBudgetText.Text = FormatMoney(symbol, data.WageBudgetWeekly);
        DebtText.Text = FormatMoney(symbol, data.Debt);
        BoardConfidenceText.Text = $"{data.BoardConfidence}/100";
        WagePressureText.Text = $"{data.WagePressurePercent}% of wage budget committed";
        OutlookText.Text =
            $"Weekly net: {SignedMoney(symbol, data.Weekly.Net)}. " +
            $"Projected monthly net: {SignedMoney(symbol, data.ProjectedMonthlyNet)}. " +
            $"Wage budget remaining per week: {FormatMoney(symbol, data.WageBudgetRemaining)}.";

        WeeklyIncomeText.Text =
            $"Sponsorship and central income: {FormatMoney(symbol, data.Weekly.Sponsorship)}\n" +
            $"Commercial and facility income (shop, café, hospitality, fan zone, parking): {FormatMoney(symbol, data.Weekly.CommercialIncome)}\n" +
            $"Estimated home gate receipts: {FormatMoney(symbol, data.Weekly.EstimatedHomeGateRevenue)}";
        WeeklyCostsText.Text =
            $"Wages: {FormatMoney(symbol, data.Weekly.Wages)}\n" +
            $"Upkeep and maintenance: {FormatMoney(symbol, data.Weekly.Upkeep)}\n" +
            $"Weekly net result: {SignedMoney(symbol, data.Weekly.Net)}";
        SeasonTransfersText.Text =
            $"Player sales this season: {FormatMoney(symbol, data.SeasonTransfers.SoldIncome)}\n" +
            $"Player purchases this season: {FormatMoney(symbol, data.SeasonTransfers.BoughtSpend)}";
        BudgetPlanningText.Text =
            $"Transfer spending limit: {FormatMoney(symbol, data.TransferSpendingLimit)}\n" +
            $"Operating budget: {FormatMoney(symbol, data.Budget)}\n" +
            $"Ticket price: {FormatMoney(symbol, data.TicketPrice)}";

        // A zero or negative allocation is treated as unset and shown as 50, which gives "50%
        // toward transfer budget, 50% toward wage support".
        var allocationPercent = data.AllocationPercent <= 0 ? 50 : data.AllocationPercent;
        // Assigning Value raises ValueChanged when the value differs, and that handler writes
        // AllocationText; the next line then sets the same wording from the integer value.
        AllocationSlider.Value = allocationPercent;
        AllocationText.Text = $"Current allocation target: {allocationPercent}% toward transfer budget, {100 - allocationPercent}% toward wage support and squad flexibility.";

        _items.Add("Balance: Actual club cash available is " + FormatMoney(symbol, data.Balance) + ".");
        _items.Add("Debt: Outstanding debt is " + FormatMoney(symbol, data.Debt) + ".");
        _items.Add("Transfer Budget: You can currently spend " + FormatMoney(symbol, data.TransferBudget) + " on transfer fees.");
        _items.Add("Transfer Spending Limit: Hard transfer ceiling is " + FormatMoney(symbol, data.TransferSpendingLimit) + ".");
        _items.Add($"Wage Budget: Weekly wage budget is {FormatMoney(symbol, data.WageBudgetWeekly)} with {FormatMoney(symbol, data.WageBudgetRemaining)} remaining.");
        _items.Add("Sponsorship: Sponsorship and central income brings in " + FormatMoney(symbol, data.Weekly.Sponsorship) + " per week.");
        _items.Add("Commercial Income: Club facilities (shop, café, hospitality, fan zone, parking) generate " + FormatMoney(symbol, data.Weekly.CommercialIncome) + " per week. Upgrade your facilities in the Infrastructure menu to increase this.");
        _items.Add("Estimated Home Gate: A home match is estimated to generate " + FormatMoney(symbol, data.Weekly.EstimatedHomeGateRevenue) + " in gate receipts.");
        _items.Add("Weekly Wages: The first-team squad currently costs " + FormatMoney(symbol, data.Weekly.Wages) + " per week.");
        _items.Add("Weekly Upkeep: Running the club infrastructure costs " + FormatMoney(symbol, data.Weekly.Upkeep) + " per week.");
        _items.Add("Weekly Net: The current weekly outlook is " + SignedMoney(symbol, data.Weekly.Net) + ".");
        _items.Add("Projected Monthly Net: If current trends continue, the club is projected to change by " + SignedMoney(symbol, data.ProjectedMonthlyNet) + " over four weeks.");
        _items.Add($"Board Confidence: The board confidence score is {data.BoardConfidence} out of 100.");
        _items.Add($"Wage Pressure: Current wages use {data.WagePressurePercent}% of the wage budget.");
        _items.Add($"Season Transfer Activity: Sales total {FormatMoney(symbol, data.SeasonTransfers.SoldIncome)} and purchases total {FormatMoney(symbol, data.SeasonTransfers.BoughtSpend)} this season.");

        if (_items.Count > 0)
        {
            // This runs while _refreshing is still true, so the selection handler returns early
            // and the detail text is set explicitly on the next line.
            ListHelpers.SelectAndFocusIndex(FinanceList, 0);
            DetailText.Text = _items[0];
        }
        else
        {
            DetailText.Text = "No finance details available.";
        }
    }

    /// <summary>
    /// The slider value is truncated, not rounded, e.g. 62.7 shows as "62% toward transfer budget,
    /// 38% toward wage support".
    /// </summary>
    private void AllocationSlider_ValueChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
    {
        AllocationText.Text =
            $"Current allocation target: {(int)AllocationSlider.Value}% toward transfer budget, {100 - (int)AllocationSlider.Value}% toward wage support and squad flexibility.";
    }

    /// <summary>
    /// Sends the current slider split, then reloads so that every figure reflects what the backend
    /// applied.
    /// </summary>
    private async void ApplyAllocationButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            ApplyAllocationButton.IsEnabled = false;
            RefreshButton.IsEnabled = false;
            StatusText.SetLiveText("Applying budget allocation...");
            DetailText.Text = "Applying budget allocation...";
            // The returned JObject is ignored; only an exception from this call counts as failure.
            await _services.Backend.InvokeAsync<JObject>("setBudgetAllocation", new JObject
            {
                ["transferPercent"] = (int)AllocationSlider.Value
            });
            // LoadAsync catches its own errors, so the catch below only sees failures of the
            // setBudgetAllocation call; a failed reload instead shows the load-failure text.
            await LoadAsync("Allocation applied successfully.");
        }
        catch (Exception ex)
        {
            StatusText.SetLiveText("Budget allocation failed.");
            DetailText.Text = ex.Message;
            Dialogs.Show(ex.Message, "Football Director - Error");
        }
        finally
        {
            // After a successful reload these values match what LoadAsync already set; after a
            // failed apply, the button stays usable if earlier data is still loaded.
            ApplyAllocationButton.IsEnabled = _lastFinance != null;
            RefreshButton.IsEnabled = true;
        }
    }

    private async void RefreshButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadAsync("Finance updated.");
    }

    /// <summary>
    /// User selections copy the chosen sentence into the detail pane; selections during a load are
    /// skipped, and a null selection leaves the detail unchanged.
    /// </summary>
    private void FinanceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_refreshing)
        {
            return;
        }

        if (FinanceList.SelectedItem is string text)
        {
            DetailText.Text = text;
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        // Leaves the view without cancelling any load that is still in flight.
        _services.Navigation.GoBack();
    }
}
