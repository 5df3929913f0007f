/*
 * Shows how many trophies the club has won in each competition. On load it asks the backend for
 * "getTrophies", counts entries by competition name, and lists them alphabetically as "name:
 * count" lines. It then selects the first line and copies the selected line into the detail text.
 * If loading fails, the list is cleared and the exception message is shown instead. The back
 * button returns to the previous view.
 */
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JALROVIK.App.Views;

public sealed partial class TrophyCabinetView : UserControl
{
    private readonly AppServices _services;
    private readonly List<string> _items = [];

    public TrophyCabinetView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            var data = await _services.Backend.InvokeAsync<JObject>("getTrophies");
            // Keys ignore case, so "League Cup" and "league cup" add to one count.
            var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // A missing or non-array "items" value counts as empty, which leads to the "No
            // trophies won yet." line.
            foreach (var trophy in data["items"] as JArray ?? [])
            {
                var name = trophy?["competition"]?.ToString() ?? "Unknown trophy";
                // A new name starts at 1 and each repeat adds one. Entries with no competition are
                // counted under "Unknown trophy"; for example, two such entries give "Unknown
                // trophy: 2".
                counts[name] = counts.TryGetValue(name, out var count) ? count + 1 : 1;
            }

            _items.Clear();
            foreach (var item in counts.OrderBy(p => p.Key))
            {
                _items.Add($"{item.Key}: {item.Value}");
            }

            // This guarantees at least one item, so the _items[0] read below cannot go out of
            // range.
            if (_items.Count == 0)
            {
                _items.Add("No trophies won yet.");
            }

            SummaryText.Text = "All trophies won by your club.";
            TrophiesList.ItemsSource = _items;
            ListHelpers.SelectAndFocusIndex(TrophiesList, 0);
            DetailText.Text = _items[0];
        }
        catch (Exception ex)
        {
            SummaryText.Text = "Trophy data could not be loaded.";
            TrophiesList.ItemsSource = null;
            DetailText.Text = ex.Message;
        }
    }

    private void TrophiesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (TrophiesList.SelectedItem is string item)
        {
            DetailText.Text = item;
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
