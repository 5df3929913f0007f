/*
 * Loads the league table from the backend's getLeagueTable call, fills the list with each row's
 * summary text and opens it on the player's club. _rows keeps the same order as the list items, so
 * a list index maps straight to a row. That index drives the detail text whenever the selection
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace JALROVIK.App.Views;

public sealed partial class LeagueTableView : UserControl
{
    private readonly AppServices _services;
    /// <summary>
    /// Starts empty so the SelectionChanged bounds check has a list to test before any data
    /// arrives.
    /// </summary>
    private List<LeagueTableRow> _rows = new();

    public LeagueTableView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        var deferred = false;
        try
        {
            var data = await _services.Backend.InvokeAsync<LeagueTableResponse>("getLeagueTable");
            _rows = data.Rows;
            LeagueTitleText.Text = string.IsNullOrWhiteSpace(data.LeagueName) ? "League Table" : data.LeagueName;
            Announce.SetLiveText(SummaryText, $"Your current position is {data.PlayerPosition} of {_rows.Count}. The table opens on your club.");
            TableList.ItemsSource = _rows.Select(r => r.RowSummary).ToList();
            if (_rows.Count > 0)
            {
                // PlayerPosition is 1-based and is clamped into the row range. Position 3 of 20
                // gives index 2, 0 gives index 0 and 25 gives index 19.
                var index = Math.Max(0, Math.Min(data.PlayerPosition - 1, _rows.Count - 1));
                SelectedRowText.Text = _rows[index].RowSummary;
                ListHelpers.SelectAndFocusIndex(TableList, index);
                // Focus was handed to the list helper along with the selection, so the plain list
                // focus below is skipped.
                deferred = true;
            }
        }
        catch (Exception ex)
        {
            LeagueTitleText.Text = "League Table";
            SummaryText.Text = "League table could not be loaded.";
            SelectedRowText.Text = ex.Message;
            TableList.ItemsSource = null;
        }

        // Runs for an empty table and for a failed load, so keyboard focus still lands on the
        // list.
        if (!deferred)
        {
            TableList.Focus(FocusState.Programmatic);
        }
    }

    private void TableList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var index = TableList.SelectedIndex;
        if (index >= 0 && index < _rows.Count)
        {
            SelectedRowText.Text = _rows[index].RowSummary;
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
        => _services.Navigation.GoBack();
}
