/*
 * Shows the club's stadium data from the backend and lets the user set the ticket price or buy one
 * of up to three stadium upgrades. Each load calls getInfrastructure, fills the summary texts and
 * rebuilds two parallel lists: _rows holds the upgrade records and _upgradeItems holds their
 * display strings bound to UpgradeList, so one list index addresses both. Selecting an entry fills
 * the detail panel. Pressing Upgrade asks for confirmation, sends upgradeInfrastructure, then
 * reloads everything with the backend's message as status. Setting the ticket price follows the
 * same confirm, call and reload path.
 */
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml.Controls;
using System.Collections.ObjectModel;

namespace JALROVIK.App.Views;

public partial class StadiumView : UserControl
{
    /// <summary>
    /// Supplied by the constructor; Backend is used for every data call and Navigation for leaving
    /// the view.
    /// </summary>
    private readonly AppServices _services;
    /// <summary>
    /// Last getInfrastructure response, starting as an empty object so handlers can read it before
    /// any load. If the backend call throws, the previous value is kept.
    /// </summary>
    private InfrastructureResponse _data = new();
    /// <summary>
    /// Display strings bound to UpgradeList. They stay index-aligned with _rows because both are
    /// cleared together and appended together in AddRow.
    /// </summary>
    private readonly ObservableCollection<string> _upgradeItems = new();
    private readonly List<UpgradeRow> _rows = new();
    /// <summary>
    /// Set while RebuildUpgradeList clears and refills the list, so SelectionChanged events raised
    /// by that churn don't show half-built rows; the rebuild shows row 0 itself.
    /// </summary>
    private bool _refreshingSelection;

    public StadiumView(AppServices services)
    {
        InitializeComponent();
        _services = services;
        // The collection is bound once, so later Clear and Add calls update the list without
        // reassigning ItemsSource.
        UpgradeList.ItemsSource = _upgradeItems;
    }

    /// <summary>
    /// Runs a full load each time the control is loaded.
    /// </summary>
    private async void UserControl_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) =>
        await LoadInfrastructureAsync();

    /// <summary>
    /// When status is given it is announced after a successful reload; when it is null the status
    /// text is cleared.
    /// </summary>
    private async Task LoadInfrastructureAsync(string? status = null)
    {
        try
        {
            _data = await _services.Backend.InvokeAsync<InfrastructureResponse>("getInfrastructure");
            int capacity = _data.Stadium.Capacity;
            // Gate at full capacity, for example 20000 seats at price 15 gives 300000. The ~65%
            // estimate is read from the backend's EstimatedHomeGateRevenue instead.
            int gatePerMatch = capacity * _data.Club.TicketPrice;

            SummaryText.Text =
                $"Manage {_data.Stadium.Name} for {_data.Club.Name}. Select a stadium upgrade from the list on the left, review the details, and press Upgrade to proceed.";
            BudgetText.Text = $"Budget: {_data.Club.Budget}. Ticket price: {_data.Club.TicketPrice}. Estimated home gate revenue (~65% attendance): {_data.Club.EstimatedHomeGateRevenue}. Max gate (full capacity): {gatePerMatch}. Weekly upkeep: {_data.Club.WeeklyUpkeep}. Weekly facility income: {_data.Club.WeeklyFacilityIncome}.";
            OverviewText.Text =
                $"Current capacity: {capacity} seats. Seating quality level {_data.Stadium.SeatingLevel}. Pitch quality level {_data.Stadium.PitchQuality}. Ticket price: {_data.Club.TicketPrice}.";
            TicketPricingText.Text =
                $"Current ticket price: {_data.Club.TicketPrice}. Estimated home gate revenue per match (at ~65% attendance): {_data.Club.EstimatedHomeGateRevenue}. Maximum gate revenue (full capacity): {gatePerMatch}. Higher prices improve gate revenue but can reduce effective attendance.";
            // Resets the box to the stored price, discarding any unsaved edit.
            TicketPriceTextBox.Text = _data.Club.TicketPrice.ToString();

            // Rebuilt from the freshly loaded _data after the summary texts are set.
            RebuildUpgradeList();
            Announce.SetLiveText(StatusText, status ?? string.Empty);
        }
        catch (Exception ex)
        {
            // On any failure the texts are blanked, both lists are emptied and the button is
            // disabled, so no row from earlier data stays selectable; the exception message
            // becomes the status.
            SummaryText.Text = "Stadium data could not be loaded.";
            BudgetText.Text = string.Empty;
            OverviewText.Text = string.Empty;
            SelectedItemTitleText.Text = string.Empty;
            SelectedItemLevelText.Text = string.Empty;
            SelectedItemCostText.Text = string.Empty;
            SelectedItemDescriptionText.Text = string.Empty;
            _rows.Clear();
            _upgradeItems.Clear();
            UpgradeSelectedButton.IsEnabled = false;
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    /// <summary>
    /// Recreates the rows from _data.Stadium.Upgrades and selects the first one, or shows an
    /// empty-state message when there are none.
    /// </summary>
    private void RebuildUpgradeList()
    {
        _refreshingSelection = true;
        _rows.Clear();
        _upgradeItems.Clear();

        // The capacity upgrade may be absent; seating and pitch rows are always added.
        var capacity = _data.Stadium.Upgrades.Capacity;
        if (capacity is not null)
        {
            // Seat counts go into the level fields, so NextLevel minus CurrentLevel later yields
            // the seat increase; 20000 to 25000 shows +5000.
            var capacityInfo = new UpgradeInfo
            {
                CurrentLevel = capacity.CurrentCapacity,
                NextLevel = capacity.SuggestedTarget,
                MaxLevel = int.MaxValue,
                Cost = capacity.Cost,
                CanUpgrade = capacity.CanUpgrade,
                IsMaxed = capacity.IsMaxed,
            };
            string description = capacity.IsMaxed
                ? $"The stadium has reached its maximum capacity of {capacity.CurrentCapacity} seats."
                : $"Expand from {capacity.CurrentCapacity} to {capacity.SuggestedTarget} seats (+{capacity.SuggestedIncrease} seats).";
            // The actionType strings are what RunUpgradeAsync sends to the backend as type.
            AddRow("capacity", "Stadium Capacity", description, "stadiumCapacity", capacityInfo, isCapacity: true);
        }

        AddRow("seating", "Seating Quality", "Improves supporter comfort and boosts match-day attendance.", "stadiumSeating",
            _data.Stadium.Upgrades.Seating);
        AddRow("pitch", "Pitch Quality", "Improves the playing surface and overall match quality.", "pitch",
            _data.Stadium.Upgrades.Pitch);

        if (_upgradeItems.Count > 0)
        {
            // The selection change raised here is ignored because of the flag, so the detail panel
            // is filled explicitly on the next line.
            ListHelpers.SelectAndFocusIndex(UpgradeList, 0);
            ShowSelectedRow(0);
        }
        else
        {
            SelectedItemTitleText.Text = "No stadium upgrades available.";
            SelectedItemLevelText.Text = string.Empty;
            SelectedItemCostText.Text = string.Empty;
            SelectedItemDescriptionText.Text = string.Empty;
            UpgradeSelectedButton.IsEnabled = false;
        }

        // Cleared only after the list has settled, so later user selections update the details
        // again.
        _refreshingSelection = false;
    }

    /// <summary>
    /// Display is read once here, so the list text only changes on the next rebuild.
    /// </summary>
    private void AddRow(string key, string title, string description, string actionType, UpgradeInfo info, bool isCapacity = false)
    {
        var row = new UpgradeRow
        {
            Key = key,
            Title = title,
            Description = description,
            ActionType = actionType,
            Info = info,
            IsCapacity = isCapacity,
        };
        _rows.Add(row);
        _upgradeItems.Add(row.Display);
    }

    /// <summary>
    /// An out-of-range index, such as -1 when the selection is cleared, disables the button and
    /// leaves the previous detail text in place.
    /// </summary>
    private void ShowSelectedRow(int index)
    {
        if (index < 0 || index >= _rows.Count)
        {
            UpgradeSelectedButton.IsEnabled = false;
            return;
        }

        var row = _rows[index];
        SelectedItemTitleText.Text = row.Title;
        if (row.IsCapacity)
        {
            SelectedItemLevelText.Text = row.Info.IsMaxed
                ? $"Current capacity: {row.Info.CurrentLevel} seats. Maximum capacity reached."
                : $"Current capacity: {row.Info.CurrentLevel} seats. Next expansion: {row.Info.NextLevel} seats (+{row.Info.NextLevel - row.Info.CurrentLevel} seats).";
        }
        else
        {
            SelectedItemLevelText.Text = row.Info.IsMaxed
                ? $"Current level: {row.Info.CurrentLevel}. Maximum level reached."
                : $"Current level: {row.Info.CurrentLevel}. Next level: {row.Info.NextLevel}.";
        }
        SelectedItemCostText.Text = row.Info.IsMaxed
            ? "No further upgrade cost."
            : $"Upgrade cost: {row.Info.Cost}. {(row.Info.CanUpgrade ? "You can afford this." : "You cannot afford this right now.")}";
        SelectedItemDescriptionText.Text = row.Description;
        // The button stays enabled for upgrades the club can't afford; RunUpgradeAsync then
        // reports the shortfall without calling the backend.
        UpgradeSelectedButton.IsEnabled = !row.Info.IsMaxed;
    }
    private async void SetTicketPrice_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        try
        {
            // Non-numeric input is reported as status through the catch below.
            if (!int.TryParse(TicketPriceTextBox.Text, out int price))
                throw new InvalidOperationException("Enter a valid ticket price.");

            // Local preview of the new price: 20000 seats at price 15 gives (int)(20000 × 0.65 ×
            // 15) = 195000 estimated and 300000 maximum. The cast drops any fraction.
            int estimatedGate = (int)(_data.Stadium.Capacity * 0.65 * price);
            int maxGate = _data.Stadium.Capacity * price;

            var confirmed = await Dialogs.ConfirmAsync(
                $"Set ticket price to {price}?\n\nEstimated home gate revenue per match (at ~65% attendance): {estimatedGate}.\nMaximum gate revenue (full capacity): {maxGate}.\nRevenue is added to your balance after each home match is played.",
                "Confirm Ticket Price",
                "Yes",
                "No");
            if (!confirmed) return;

            // The reply is read dynamically for an optional message; if there is none, a default
            // sentence with the price is used.
            dynamic? result = await _services.Backend.InvokeAsync<object>("setTicketPrice", new { price });
            string message = (string?)(result?.message) ?? $"Ticket price updated to {price}.";
            TicketPriceTextBox.Text = price.ToString();
            // Reloading refreshes every figure with the new price and announces the message.
            await LoadInfrastructureAsync(message + " Revenue will be added to your balance after each home match.");
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private void UpgradeList_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
    {
        // Skips events raised while RebuildUpgradeList is repopulating the list.
        if (_refreshingSelection) return;
        ShowSelectedRow(UpgradeList.SelectedIndex);
    }

    private async void UpgradeSelectedButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // The list index maps directly to _rows because both collections are built in the same
        // order.
        int index = UpgradeList.SelectedIndex;
        if (index < 0 || index >= _rows.Count) return;
        await RunUpgradeAsync(_rows[index].ActionType);
    }

    private async void RefreshButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) =>
        await LoadInfrastructureAsync();

    /// <summary>
    /// Looks up the row by action type. If none matches, the affordability check and the
    /// confirmation are skipped and the request is sent with the type alone.
    /// </summary>
    private async Task RunUpgradeAsync(string type)
    {
        var row = _rows.Find(r => r.ActionType == type);
        if (row is not null && !row.Info.CanUpgrade)
        {
            if (row.Info.IsMaxed)
            {
                Announce.SetLiveText(StatusText, row.IsCapacity
                    ? $"The stadium is already at maximum capacity ({row.Info.CurrentLevel} seats)."
                    : $"{row.Title} is already at maximum level.");
            }
            else
            {
                // Uses the budget from the last load; for example, cost 50000 against budget 32000
                // reports 18000 short.
                int shortfall = row.Info.Cost - _data.Club.Budget;
                Announce.SetLiveText(StatusText,
                    $"You cannot afford to upgrade {row.Title} right now. Cost: {row.Info.Cost}. Your budget: {_data.Club.Budget}. You are {shortfall} short.");
            }
            return;
        }

        if (row is not null)
        {
            string details = row.IsCapacity
                ? $"Expand stadium capacity from {row.Info.CurrentLevel} to {row.Info.NextLevel} seats (+{row.Info.NextLevel - row.Info.CurrentLevel} seats)?\n\nCost: {row.Info.Cost}."
                : $"Upgrade {row.Title} from level {row.Info.CurrentLevel} to level {row.Info.NextLevel}?\n\nCost: {row.Info.Cost}.";

            var confirmed = await Dialogs.ConfirmAsync(
                details,
                "Confirm Upgrade",
                "Yes",
                "No");
            if (!confirmed) return;
        }

        try
        {
            // Only the capacity upgrade also sends targetCapacity, which is the NextLevel seat
            // count shown to the user.
            var capacityRow = _rows.Find(r => r.IsCapacity && r.ActionType == type);
            var result = await _services.Backend.InvokeAsync<InfrastructureUpgradeResponse>(
                "upgradeInfrastructure",
                capacityRow is null
                    ? new { type }
                    : new { type, targetCapacity = capacityRow.Info.NextLevel });
            // On success the view reloads with the backend's message. LoadInfrastructureAsync
            // handles its own errors, so the catch here covers the upgrade call.
            await LoadInfrastructureAsync(result.Message);
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    /// <summary>
    /// Leaves the view through the shared navigation service.
    /// </summary>
    private void BackButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) =>
        _services.Navigation.GoBack();

    /// <summary>
    /// One upgrade entry, shared by the list text, the detail panel and the upgrade request.
    /// </summary>
    private sealed class UpgradeRow
    {
        public string Key { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string ActionType { get; set; } = string.Empty;
        public UpgradeInfo Info { get; set; } = new();
        public bool IsCapacity { get; set; }

        /// <summary>
        /// Capacity rows show seats, for example "Stadium Capacity - 20000 → 25000 seats, Cost
        /// 50000". Other rows show levels, for example "Seating Quality - Level 2 → Level 3, Cost
        /// 5000". A maxed level row gets " (Maxed)"; otherwise an unaffordable row gets "
        /// (Unavailable)".
        /// </summary>
        public string Display => IsCapacity
            ? (Info.IsMaxed
                ? $"{Title} - {Info.CurrentLevel} seats (Maximum reached)"
                : $"{Title} - {Info.CurrentLevel} → {Info.NextLevel} seats, Cost {Info.Cost}{(Info.CanUpgrade ? string.Empty : " (Unavailable)")}")
            : $"{Title} - Level {Info.CurrentLevel} → Level {Info.NextLevel}, Cost {Info.Cost}{(Info.IsMaxed ? " (Maxed)" : Info.CanUpgrade ? string.Empty : " (Unavailable)")}";
    }
}
