/*
 * Shows the club's facility levels and lets the user upgrade one facility at a time. Data from the
 * backend's getInfrastructure call is flattened into thirteen rows, kept in two lists in the same
 * order: _rows holds the FacilityRow objects and _facilityItems holds their display strings bound
 * to FacilityList, so one list index addresses both. Selecting a row fills the detail texts. The
 * upgrade button sends that row's ActionType to upgradeInfrastructure and then reloads everything,
 * showing the server's message as the status.
 */
using System.Collections.ObjectModel;
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace JALROVIK.App.Views;

public partial class FacilitiesView : UserControl
{
    /// <summary>
    /// One upgradable facility: the text shown for it, the type key sent to the backend, and its
    /// level, cost and affordability.
    /// </summary>
    private sealed class FacilityRow
    {
        /// <summary>
        /// Maxed wins over unavailable. With current 2, next 3, cost 5000, not maxed and CanUpgrade
        /// false, the line ends "Cost 5000 (Unavailable)". An upgradable row gets no suffix.
        /// </summary>
        public string Display => $"{Title} - Current {Info.CurrentLevel}, Next {Info.NextLevel}, Cost {Info.Cost}" +
                                 (Info.IsMaxed ? " (Maxed)" : Info.CanUpgrade ? string.Empty : " (Unavailable)");
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string ActionType { get; set; } = string.Empty;
        public UpgradeInfo Info { get; set; } = new();
    }

    private readonly AppServices _services;
    private InfrastructureResponse _data = new();
    private readonly ObservableCollection<string> _facilityItems = new();
    private readonly List<FacilityRow> _rows = new();
    /// <summary>
    /// True while the list is being rebuilt, so the selection changes caused by clearing and
    /// reselecting do not reach ShowSelectedFacility.
    /// </summary>
    private bool _refreshingSelection;

    public FacilitiesView(AppServices services)
    {
        InitializeComponent();
        _services = services;
        FacilityList.ItemsSource = _facilityItems;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        await LoadInfrastructureAsync();
    }

    /// <summary>
    /// status is shown after a successful reload, so an upgrade's server message survives the
    /// refresh, while null clears the status. On failure every list and detail text is emptied and
    /// the upgrade button is disabled, so no stale row can be acted on.
    /// </summary>
    private async Task LoadInfrastructureAsync(string? status = null)
    {
        try
        {
            _data = await _services.Backend.InvokeAsync<InfrastructureResponse>("getInfrastructure");
            SummaryText.Text = $"Upgrade stadium, commercial, training and youth facilities for {_data.Club.Name}. Browse the list, see each current level, and upgrade from the selected row.";
            BudgetText.Text = $"Budget: {_data.Club.Budget}. Ticket price: {_data.Club.TicketPrice}. Estimated home gate revenue: {_data.Club.EstimatedHomeGateRevenue}. Weekly facility income: {_data.Club.WeeklyFacilityIncome}. Weekly upkeep: {_data.Club.WeeklyUpkeep}.";
            Announce.SetLiveText(StatusText, status ?? string.Empty);
            RebuildFacilityList();
        }
        catch (Exception ex)
        {
            SummaryText.Text = "Facilities data could not be loaded.";
            BudgetText.Text = string.Empty;
            Announce.SetLiveText(StatusText, ex.Message);
            _rows.Clear();
            _facilityItems.Clear();
            SelectedFacilityTitleText.Text = string.Empty;
            SelectedFacilityLevelText.Text = string.Empty;
            SelectedFacilityCostText.Text = string.Empty;
            SelectedFacilityDescriptionText.Text = string.Empty;
            UpgradeSelectedFacilityButton.IsEnabled = false;
        }
    }

    private void RebuildFacilityList()
    {
        _refreshingSelection = true;
        _rows.Clear();
        _facilityItems.Clear();
        // The order of these calls sets each row's index in both lists. The third argument is the
        // type string later sent to upgradeInfrastructure.
        AddRow("Stadium Facilities", "Improves the overall stadium site and match-day standards.", "stadiumFacilities", _data.Stadium.Upgrades.Facilities);
        AddRow("Club Shop", "Boosts stadium retail income.", "clubShop", _data.Commercial.ClubShop);
        AddRow("Cafe", "Boosts supporter food revenue.", "cafe", _data.Commercial.Cafe);
        AddRow("Hospitality", "Improves premium match-day revenue.", "hospitality", _data.Commercial.Hospitality);
        AddRow("Fan Zone", "Improves supporter experience and income.", "fanZone", _data.Commercial.FanZone);
        AddRow("Parking", "Improves access and attendance support.", "parking", _data.Commercial.Parking);
        AddRow("Training", "Improves first-team player development.", "training", _data.Training.Upgrades.Training);
        AddRow("Medical", "Improves recovery and injury support.", "medical", _data.Training.Upgrades.Medical);
        AddRow("Training Ground", "Improves the physical training environment.", "trainingGround", _data.Training.Upgrades.TrainingGround);
        AddRow("Sports Science", "Improves conditioning and performance analysis.", "sportsScience", _data.Training.Upgrades.SportsScience);
        AddRow("Youth Academy", "Improves youth player quality.", "youthAcademy", _data.Youth.Upgrades.Academy);
        AddRow("Youth Recruitment", "Improves youth intake size and reach.", "youthRecruitment", _data.Youth.Upgrades.Recruitment);
        AddRow("Youth Scouting", "Improves youth player potential and discovery.", "youthScouting", _data.Youth.Upgrades.Scouting);
        if (_facilityItems.Count > 0)
        {
            // Selection events are suppressed here, so the first row's details are shown directly.
            ListHelpers.SelectAndFocusIndex(FacilityList, 0);
            ShowSelectedFacility(0);
        }
        else
        {
            SelectedFacilityTitleText.Text = "No facilities available.";
            SelectedFacilityLevelText.Text = string.Empty;
            SelectedFacilityCostText.Text = string.Empty;
            SelectedFacilityDescriptionText.Text = string.Empty;
            UpgradeSelectedFacilityButton.IsEnabled = false;
        }
        _refreshingSelection = false;
    }

    /// <summary>
    /// Adds to both lists in step, keeping their indexes aligned.
    /// </summary>
    private void AddRow(string title, string description, string actionType, UpgradeInfo info)
    {
        var row = new FacilityRow { Title = title, Description = description, ActionType = actionType, Info = info };
        _rows.Add(row);
        _facilityItems.Add(row.Display);
    }

    private void ShowSelectedFacility(int index)
    {
        // Also covers -1, which the list reports when nothing is selected.
        if (index < 0 || index >= _rows.Count)
        {
            UpgradeSelectedFacilityButton.IsEnabled = false;
            return;
        }
        var row = _rows[index];
        SelectedFacilityTitleText.Text = row.Title;
        SelectedFacilityLevelText.Text = row.Info.IsMaxed
            ? $"Current level: {row.Info.CurrentLevel}. Maximum level reached."
            : $"Current level: {row.Info.CurrentLevel}. Next level: {row.Info.NextLevel}.";
        SelectedFacilityCostText.Text = row.Info.IsMaxed
            ? "No further upgrade cost."
            : $"Upgrade cost: {row.Info.Cost}. " + (row.Info.CanUpgrade ? "You can afford this." : "You cannot afford this right now.");
        SelectedFacilityDescriptionText.Text = row.Description;
        // Enabled for any row below maximum, even one the budget cannot cover. RunUpgradeAsync
        // then explains the shortfall instead of calling the backend.
        UpgradeSelectedFacilityButton.IsEnabled = !row.Info.IsMaxed;
    }

    private async Task RunUpgradeAsync(string type)
    {
        // Looks the row up by type. If none matches, the affordability check and the confirmation
        // are skipped and the request goes straight to the backend.
        var index = _rows.FindIndex(r => r.ActionType == type);
        var row = index >= 0 ? _rows[index] : null;
        if (row is not null && !row.Info.CanUpgrade)
        {
            if (row.Info.IsMaxed)
            {
                Announce.SetLiveText(StatusText, $"{row.Title} is already at maximum level.");
            }
            else
            {
                // Any row that cannot be upgraded and is not maxed is treated as unaffordable. A
                // cost of 12000 with a budget of 9000 reports 3000 short.
                var shortfall = row.Info.Cost - _data.Club.Budget;
                Announce.SetLiveText(StatusText, $"You cannot afford to upgrade {row.Title} right now. Cost: {row.Info.Cost}. Your budget: {_data.Club.Budget}. You are {shortfall} short.");
            }
            return;
        }
        if (row is not null)
        {
            var confirm = await Dialogs.ConfirmAsync(
                $"Upgrade {row.Title} from level {row.Info.CurrentLevel} to level {row.Info.NextLevel}?\n\nCost: {row.Info.Cost}.",
                "Confirm Upgrade", "Yes", "No");
            if (!confirm) return;
        }
        try
        {
            var response = await _services.Backend.InvokeAsync<InfrastructureUpgradeResponse>("upgradeInfrastructure", new { type });
            // On success the whole view reloads, which rebuilds the list and selects the first row
            // again.
            await LoadInfrastructureAsync(response.Message);
        }
        catch (Exception ex)
        {
            // A failed upgrade leaves the current data and selection as they were and only shows
            // the error.
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private void FacilityList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores changes raised while RebuildFacilityList is running.
        if (_refreshingSelection) return;
        ShowSelectedFacility(FacilityList.SelectedIndex);
    }

    private async void UpgradeSelectedFacilityButton_Click(object sender, RoutedEventArgs e)
    {
        // The list index maps straight to _rows because both lists are filled together.
        var index = FacilityList.SelectedIndex;
        if (index < 0 || index >= _rows.Count)
        {
            return;
        }
        await RunUpgradeAsync(_rows[index].ActionType);
    }

    private async void RefreshButton_Click(object sender, RoutedEventArgs e)
    {
        // Reloads with no status, which clears any earlier message.
        await LoadInfrastructureAsync();
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
