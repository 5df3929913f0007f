/*
 * Shows one page of transfer-market players from the backend, with combo-box filters, a search box
 * and previous/next paging. Each load reads the filter controls and turns them into a
 * "getTransferMarket" request. The returned page is stored in the session snapshot and in
 * _filtered, and the text rows, page label and status announcement are rebuilt from it. Any
 * pending selection is then restored. Only one load runs at a time (_loading), and a filter change
 * during a load sets _reloadQueued so a fresh page-0 load follows. Row i of PlayersList always
 * describes _filtered[i].
 */
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace JALROVIK.App.Views
{
    public sealed partial class TransferMarketView : UserControl
    {
        private readonly AppServices _services;
        /// <summary>
        /// Display strings bound to PlayersList, rebuilt from _filtered in the same order, so a
        /// list index is also an index into _filtered.
        /// </summary>
        private readonly ObservableCollection<string> _playerRows = new ObservableCollection<string>();
        private bool _loading;
        private bool _reloadQueued;
        private bool _suspendEvents;
        private bool _suspendSelectionChanged;
        /// <summary>
        /// Incremented at the start of each load; a response is applied only if no later load has
        /// started while it was awaited.
        /// </summary>
        private int _loadVersion;
        /// <summary>
        /// Zero-based page number; with 25 per page, page 2 requests offset 50.
        /// </summary>
        private int _currentPage;
        /// <summary>
        /// Total matches across all pages as reported by the backend; it drives the page count and
        /// the "Showing x to y" range.
        /// </summary>
        private int _totalCount;
        private int _pageSize = 25;
        private string _filterSummary = "All players";
        /// <summary>
        /// One-shot index to reselect after the next load, set by RefreshAfterTransaction and
        /// cleared by ApplyPreferredSelection.
        /// </summary>
        private int? _preferredSelectionIndex;

        // Store filtered results for pagination
        private List<TransferMarketPlayer> _filtered = new List<TransferMarketPlayer>();

        public TransferMarketView(AppServices services)
        {
            InitializeComponent();
            _services = services;
            PlayersList.ItemsSource = _playerRows;
        }

        /// <summary>
        /// Filter events are suspended while the first load runs, so combo boxes settling their
        /// selection don't start loads of their own. Afterwards focus goes to the selected row, or
        /// to the first row, or to the search box when the page is empty.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _suspendEvents = true;
            try
            {
                _currentPage = 0;
                await LoadMarketAsync();
            }
            catch (Exception ex)
            {
                Announce.SetLiveText(StatusText, "Could not load the transfer market: " + ex.Message);
            }
            finally
            {
                _suspendEvents = false;
            }

            if (PlayersList.Items.Count > 0)
            {
                ListHelpers.SelectAndFocusIndex(PlayersList, PlayersList.SelectedIndex >= 0 ? PlayersList.SelectedIndex : 0);
            }
            else
            {
                ListHelpers.FocusWhenReady(SearchTextBox);
            }
        }

        /// <summary>
        /// Returns at once if a load is already running, so callers that must not lose a change set
        /// _reloadQueued instead. If the backend call throws, finally still clears _loading, the
        /// exception reaches the caller, and the queued-reload check is skipped.
        /// </summary>
        private async Task LoadMarketAsync()
        {
            if (_loading)
            {
                return;
            }

            _loading = true;
            // Captured before the await so the staleness check below compares against this load's
            // own number.
            int useVersion = ++_loadVersion;
            try
            {
                string searchText = SearchTextBox.Text?.Trim() ?? string.Empty;
                string position = GetSelectedTagOrDefault(PositionCombo, "All");
                string playerType = GetSelectedTagOrDefault(TypeCombo, "All");
                string priceType = GetSelectedTagOrDefault(PriceCombo, "Any");
                string sortMode = GetSelectedTagOrDefault(SortCombo, "rating");
                int offset = _currentPage * _pageSize;
                // Only the "85+" rating item sets a minimum; any other item, or no selection,
                // sends 0.
                int ratingMin = string.Equals(RatingCombo.SelectedItem is ComboBoxItem ratingItem ? ratingItem.Content?.ToString() : null, "85+", StringComparison.OrdinalIgnoreCase)
                    ? 85
                    : 0;
                // Stays 0 when the price tag matches none of the ranges, as with the "Any"
                // default. A range sends only its upper bound: "25 000 to 100 000" sends 100000.
                int paymentMax = 0;

                if (priceType == "Under 25 000")
                {
                    paymentMax = 25000;
                }
                else if (priceType == "25 000 to 100 000")
                {
                    paymentMax = 100000;
                }
                else if (priceType == "100 000 to 1 000 000")
                {
                    paymentMax = 1000000;
                }
                else if (priceType == "1 000 000 to 5 000 000")
                {
                    paymentMax = 5000000;
                }
                else if (priceType == "5 000 000 to 25 000 000")
                {
                    paymentMax = 25000000;
                }

                // Requests one page: limit is the page size and offset is the start row, so page 0
                // asks for rows 0 to 24.
                TransferMarketResponse marketResponse = await _services.Backend.InvokeAsync<TransferMarketResponse>("getTransferMarket", new
                {
                    ratingMin,
                    ratingMax = 0,
                    positionFilter = position,
                    paymentMax,
                    salaryMax = 0,
                    loadImages = true,
                    loadRelatives = true,
                    season = "1",
                    playerType,
                    sortMode,
                    limit = _pageSize,
                    offset,
                    searchText,
                });

                // A newer load has started since this request went out, so this response is
                // dropped.
                if (useVersion != _loadVersion)
                {
                    return;
                }

                // A null Players list becomes an empty list, so later code can count and index
                // _filtered without null checks.
                _services.Session.TransferMarketSnapshot = marketResponse.Players ?? new List<TransferMarketPlayer>();
                _filtered = marketResponse.Players ?? new List<TransferMarketPlayer>();
                _totalCount = marketResponse.TotalCount;
                _filterSummary = DescribeFilters(searchText);
                SummaryText.Text = $"{_filterSummary}: {_totalCount} {Plural(_totalCount, "player")} found.";
                // Order matters: RenderResults rebuilds the rows and clears the selection first,
                // so ApplyPreferredSelection then has rows to select.
                RenderResults();
                UpdatePagination();
                ApplyPreferredSelection();
            }
            finally
            {
                _loading = false;
            }

            // A filter changed while this load ran: load again for the filters now shown.
            if (_reloadQueued)
            {
                _reloadQueued = false;
                _currentPage = 0;
                await LoadMarketAsync();
            }
        }

        /// <summary>
        /// Reloads the current page and keeps the selection near its old row. It is ignored while a
        /// load runs or before the control is loaded. Errors are shown in the status text because
        /// an async void method can't pass them to its caller.
        /// </summary>
        public async void RefreshAfterTransaction()
        {
            if (_loading || !IsLoaded)
            {
                return;
            }

            // With nothing selected, the first row is preferred.
            _preferredSelectionIndex = PlayersList.SelectedIndex >= 0 ? PlayersList.SelectedIndex : 0;
            try
            {
                await LoadMarketAsync();
            }
            catch (Exception ex)
            {
                Announce.SetLiveText(StatusText, "Could not load the transfer market: " + ex.Message);
            }
        }

        /// <summary>
        /// The item's Tag, not its displayed Content, is what goes to the backend; no selection, a
        /// non-ComboBoxItem, or a blank tag gives the fallback.
        /// </summary>
        private static string GetSelectedTagOrDefault(ComboBox combo, string fallback)
        {
            if (combo?.SelectedItem is ComboBoxItem item)
            {
                string tag = item.Tag?.ToString();
                if (!string.IsNullOrWhiteSpace(tag))
                {
                    return tag;
                }
            }

            return fallback;
        }


        /// <summary>
        /// Selection events are suspended while the list is cleared and SelectedIndex is reset to
        /// -1, so UpdateSelectedPlayer doesn't run. The detail text and status are written directly
        /// here instead.
        /// </summary>
        private void RenderResults()
        {
            _suspendSelectionChanged = true;
            try
            {
                _playerRows.Clear();
                foreach (var p in _filtered)
                {
                    // Loan rows show the fee and weekly wage; other rows show the asking price, or
                    // "Free" when it is 0 or less.
                    string priceText = p.ListingType == "Loan"
                        ? $"Loan fee {Numbers.SpokenMoney(p.AskingPrice)} | Wage {Numbers.SpokenMoney(p.Wage)} a week"
                        : (p.AskingPrice > 0 ? Numbers.SpokenMoney(p.AskingPrice) : "Free");
                    _playerRows.Add($"{p.Name}  |  {p.Position}  |  OVR {p.Overall}  |  Age {p.Age}  |  {p.Club}  |  {priceText}");
                }

                PlayersList.SelectedIndex = -1;

                if (_filtered.Count > 0)
                {
                    SelectedPlayerText.Text = "Select a player to inspect.";
                    InspectPlayerButton.IsEnabled = false;
                    // Page 1 with 25 per page and 10 rows gives first 26 and last 35. The range is
                    // only announced when the total exceeds the rows shown.
                    int first = (_currentPage * _pageSize) + 1;
                    int last = first + _filtered.Count - 1;
                    string range = _totalCount > _filtered.Count ? $" Showing {first} to {last}." : string.Empty;
                    Announce.SetLiveText(StatusText, $"{_filterSummary}: {_totalCount} {Plural(_totalCount, "player")} found.{range}");
                    return;
                }

                SelectedPlayerText.Text = "No players match your filters.";
                InspectPlayerButton.IsEnabled = false;
                // A nonzero total with no rows means this page is past the end, for example after
                // the total shrank between loads.
                Announce.SetLiveText(StatusText, _totalCount == 0
                    ? $"{_filterSummary}: no players found. Try widening the filters or clearing the search box."
                    : "No players on this page.");
            }
            finally
            {
                // Also runs after the early return above, so selection events are never left
                // suspended.
                _suspendSelectionChanged = false;
            }
        }

        /// <summary>
        /// 1 gives "player"; 0 or 2 gives "players".
        /// </summary>
        private static string Plural(int count, string noun) => count == 1 ? noun : noun + "s";

        /// <summary>
        /// Builds the summary from each combo's displayed Content, skipping blank, "All" and "Any"
        /// items, then adds any search text. With nothing chosen it returns "All players".
        /// </summary>
        private string DescribeFilters(string searchText)
        {
            var parts = new List<string>();
            Add(PositionCombo, "position");
            Add(TypeCombo, "type");
            Add(RatingCombo, "minimum rating");
            Add(PriceCombo, "maximum price");
            if (!string.IsNullOrWhiteSpace(searchText)) parts.Add("search \"" + searchText + "\"");
            return parts.Count > 0 ? string.Join(", ", parts) : "All players";

            void Add(ComboBox combo, string label)
            {
                var item = combo?.SelectedItem as ComboBoxItem;
                string value = item?.Content?.ToString();
                if (!string.IsNullOrWhiteSpace(value) &&
                    !value.Equals("All", StringComparison.OrdinalIgnoreCase) &&
                    !value.Equals("Any", StringComparison.OrdinalIgnoreCase))
                {
                    parts.Add(label + " " + value);
                }
            }
        }

        private void UpdatePagination()
        {
            // Ceiling division with a floor of one page: totals 0 and 25 give 1 page, 26 gives 2.
            int totalPages = Math.Max(1, (_totalCount + _pageSize - 1) / _pageSize);
            int current = _currentPage + 1;
            PageInfoText.Text = $"Page {current} of {totalPages}";
            PrevPageButton.IsEnabled = _currentPage > 0;
            NextPageButton.IsEnabled = current < totalPages;

            // Screen readers hear the current page position in each button's accessible name.
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(
                PrevPageButton, $"Previous page. Currently on page {current} of {totalPages}");
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(
                NextPageButton, $"Next page. Currently on page {current} of {totalPages}");
        }

        /// <summary>
        /// Clamps the saved index to the new page's rows, selects and scrolls to that row, then
        /// sets the detail text directly. For example, 30 with 12 rows becomes 11.
        /// </summary>
        private void ApplyPreferredSelection()
        {
            if (!_preferredSelectionIndex.HasValue)
            {
                return;
            }

            int index = _preferredSelectionIndex.Value;
            // Cleared before the empty check, so a reload with no rows doesn't leave it set for a
            // later load.
            _preferredSelectionIndex = null;

            if (_filtered.Count == 0)
            {
                return;
            }

            index = Math.Max(0, Math.Min(index, _filtered.Count - 1));
            ListHelpers.SelectIndexSafe(PlayersList, index);
            PlayersList.ScrollIntoView(PlayersList.SelectedItem);
            UpdateSelectedPlayer(index);
        }

        private async void PrevPageButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Blocks paging during a load and below page 0.
                if (_loading || _currentPage <= 0)
                {
                    return;
                }

                _currentPage--;
                await LoadMarketAsync();
            }
            catch (Exception ex)
            {
                Announce.SetLiveText(StatusText, "Previous page failed: " + ex.Message);
                Dialogs.Show(ex.Message, "Transfer Market Error");
            }
        }

        private async void NextPageButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_loading)
                {
                    return;
                }

                // Same page count as UpdatePagination, so the last page stays put.
                int totalPages = Math.Max(1, (_totalCount + _pageSize - 1) / _pageSize);
                if (_currentPage + 1 < totalPages)
                {
                    _currentPage++;
                    await LoadMarketAsync();
                }
            }
            catch (Exception ex)
            {
                Announce.SetLiveText(StatusText, "Next page failed: " + ex.Message);
                Dialogs.Show(ex.Message, "Transfer Market Error");
            }
        }

        /// <summary>
        /// This check comes before the _suspendEvents check, so a change during a running load
        /// queues a page-0 reload even while events are suspended. Changes outside a load are
        /// ignored when suspended or not loaded.
        /// </summary>
        private async void Filter_Changed(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (_loading && IsLoaded)
                {
                    _reloadQueued = true;
                    return;
                }

                if (_loading || _suspendEvents || !IsLoaded)
                {
                    return;
                }

                _currentPage = 0;
                await LoadMarketAsync();
            }
            catch (Exception ex)
            {
                Announce.SetLiveText(StatusText, "Filter refresh failed: " + ex.Message);
            }
        }

        /// <summary>
        /// The search text is only read when a load runs, so typing alone doesn't refresh the list.
        /// </summary>
        private async void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_loading)
                {
                    return;
                }

                _currentPage = 0;
                await LoadMarketAsync();
            }
            catch (Exception ex)
            {
                Announce.SetLiveText(StatusText, "Search failed: " + ex.Message);
                Dialogs.Show(ex.Message, "Transfer Market Error");
            }
        }

        /// <summary>
        /// Every combo goes back to its first item and the search box is cleared with filter events
        /// suspended, so one page-0 load follows instead of one per change.
        /// </summary>
        private async void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_loading)
                {
                    return;
                }

                _suspendEvents = true;
                ListHelpers.SelectIndexSafe(TypeCombo, 0);
                ListHelpers.SelectIndexSafe(PositionCombo, 0);
                ListHelpers.SelectIndexSafe(RatingCombo, 0);
                ListHelpers.SelectIndexSafe(PriceCombo, 0);
                ListHelpers.SelectIndexSafe(SortCombo, 0);
                SearchTextBox.Text = string.Empty;
                _currentPage = 0;
                await LoadMarketAsync();
            }
            catch (Exception ex)
            {
                Announce.SetLiveText(StatusText, "Reset failed: " + ex.Message);
            }
            finally
            {
                _suspendEvents = false;
            }
        }

        /// <summary>
        /// Ignores selection changes raised while RenderResults rebuilds the rows.
        /// </summary>
        private void PlayersList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_suspendSelectionChanged)
            {
                return;
            }

            UpdateSelectedPlayer(PlayersList.SelectedIndex);
        }

        /// <summary>
        /// Any index outside the page's rows, including -1, restores the prompt and disables
        /// Inspect. Amounts here are shown raw with "£", unlike the spoken-money row text.
        /// </summary>
        private void UpdateSelectedPlayer(int index)
        {
            if (index >= 0 && index < _filtered.Count)
            {
                TransferMarketPlayer player = _filtered[index];
                string tagSummary = player.Tags.Count > 0 ? " Tags: " + string.Join(", ", player.Tags) + "." : string.Empty;
                string priceText = player.ListingType == "Loan" ? $"Loan deal available. Wage: £{player.Wage} per week" : (player.AskingPrice > 0 ? $"£{player.AskingPrice}" : "Free agent");
                SelectedPlayerText.Text = $"{player.Name}. {player.Position}, overall {player.Overall}, age {player.Age}. Club: {player.Club}. Price: {priceText}.{tagSummary}";
                InspectPlayerButton.IsEnabled = true;
            }
            else
            {
                SelectedPlayerText.Text = "Select a player to inspect.";
                InspectPlayerButton.IsEnabled = false;
            }
        }

        private void InspectPlayerButton_Click(object sender, RoutedEventArgs e)
        {
            int index = PlayersList.SelectedIndex;
            if (index < 0 || index >= _filtered.Count)
            {
                Announce.SetLiveText(StatusText, "Select a player first.");
                return;
            }

            // Opens the detail view for the player object at the same index in the current page.
            _services.Navigation.Navigate(new TransferPlayerDetailView(_services, _filtered[index]), addHistory: true);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            _services.Navigation.GoBack();
        }
    }
}
