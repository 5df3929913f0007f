/*
 * Lets the user browse a content pack's countries, divisions and clubs from the backend and start
 * a career by taking over the chosen club. On load, countries are fetched first. Leagues are then
 * fetched for the selected country, and the club list is filled from the cached divisions without
 * another backend call. The _ready flag mutes selection handlers until the first country load
 * completes. The _loading flag blocks overlapping league loads and stops league-selection events
 * while the lists are rebuilt.
 */
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JALROVIK.App.Views;

public sealed partial class TakeOverClubView : UserControl
{
    readonly AppServices _services;
    readonly string _packId;
    /// <summary>
    /// Holds the last getClubs result; SelectedDivision searches it by tier, so changing the league
    /// reuses this cache.
    /// </summary>
    List<DivisionClubs> _divisions = new();
    bool _loading, _ready;

    public TakeOverClubView(AppServices services, string packId)
    {
        InitializeComponent();
        _services = services;
        _packId = packId;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        ListHelpers.HoldInitialFocus(this, CountryListBox, 8000);
        await LoadCountriesAsync();
        // Set only after countries load, so the selection of index 0 inside LoadCountriesAsync
        // does not start a league load; the explicit call below does it once.
        _ready = true;
        await LoadLeaguesAsync();
    }

    async Task LoadCountriesAsync()
    {
        CountryListBox.Items.Clear();
        try
        {
            var res = await _services.Backend.InvokeAsync<CountriesResponse>("getCountries", new { packId = _packId });
            foreach (var c in res.Countries)
            {
                var item = new ListBoxItem { Content = c.Name, Tag = c };
                // For example, 1 gives "one division" and 3 gives "3 divisions".
                var divs = c.Divisions == 1 ? "one division" : $"{c.Divisions} divisions";
                // One division with real data is enough for the country to be announced as having
                // real squads.
                var data = c.RealDivisions > 0 ? ", real squads" : ", generated squads";
                AutomationProperties.SetName(item, $"{c.Name}, {divs}, {c.Clubs} clubs{data}");
                CountryListBox.Items.Add(item);
            }
        }
        catch (Exception ex)
        {
            AppLogger.Error("Could not list countries.", ex);
            Announce.SetLiveText(StatusText, "Could not load countries: " + ex.Message);
        }
        // Runs after a failure as well, so any countries added before the exception still get a
        // selection.
        if (CountryListBox.Items.Count > 0) ListHelpers.SelectIndexSafe(CountryListBox, 0);
    }

    string SelectedCountry =>
        (CountryListBox.SelectedItem as ListBoxItem)?.Content?.ToString() ?? "England";

    private async void CountryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_ready) return;
        await LoadLeaguesAsync();
    }

    async Task LoadLeaguesAsync()
    {
        // A call made during a load returns at once; the country check at the end picks up any
        // change it missed.
        if (_loading) return;
        _loading = true;
        // Captured before the await so it can be compared with the selection once the load
        // finishes.
        var country = SelectedCountry;
        try
        {
            var res = await _services.Backend.InvokeAsync<ClubsResponse>("getClubs",
                new { country, packId = _packId });
            _divisions = res.Divisions;
            LeagueListBox.Items.Clear();
            foreach (var d in _divisions)
            {
                var item = new ListBoxItem { Content = d.Name, Tag = d.Tier };
                var real = d.Clubs.Count(c => c.Real);
                // Only a division whose clubs are all real reads "real squads"; 3 real out of 4,
                // or an empty division, reads "generated squads".
                var data = real == d.Clubs.Count && real > 0 ? "real squads" : "generated squads";
                AutomationProperties.SetName(item, $"{d.Name}, {d.Clubs.Count} clubs, {data}");
                LeagueListBox.Items.Add(item);
            }
            // The selection event this raises is ignored because _loading is still true, so the
            // club list is filled explicitly next.
            ListHelpers.SelectIndexSafe(LeagueListBox, _divisions.Count > 0 ? 0 : -1);
            PopulateClubList();
        }
        catch (Exception ex)
        {
            AppLogger.Error("Could not list clubs.", ex);
            Announce.SetLiveText(StatusText, "Could not load clubs: " + ex.Message);
        }
        finally
        {
            _loading = false;
        }
        // A country picked while this load ran gets its own load now.
        if (country != SelectedCountry) await LoadLeaguesAsync();
    }

    DivisionClubs? SelectedDivision
    {
        get
        {
            // League items carry the tier number in Tag; if tiers repeat, the first matching
            // division wins.
            if (LeagueListBox.SelectedItem is not ListBoxItem li || li.Tag is not int tag) return null;
            return _divisions.FirstOrDefault(d => d.Tier == tag);
        }
    }

    private void LeagueListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // During a load, LoadLeaguesAsync fills the club list itself.
        if (!_ready || _loading) return;
        PopulateClubList();
    }

    void PopulateClubList()
    {
        ClubListBox.Items.Clear();
        var div = SelectedDivision;
        // With no division, the club list is left empty.
        if (div is null) return;
        foreach (var c in div.Clubs)
        {
            var item = new ListBoxItem { Content = c.Name, Tag = c };
            AutomationProperties.SetName(item, c.Real ? c.Name + ", real squad" : c.Name);
            ClubListBox.Items.Add(item);
        }
        if (ClubListBox.Items.Count > 0) ListHelpers.SelectIndexSafe(ClubListBox, 0);
    }

    private void ClubListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clearing the list raises this event with no item, which blanks the detail text.
        if ((ClubListBox.SelectedItem as ListBoxItem)?.Tag is not ClubChoice c)
        {
            ClubDetailText.Text = string.Empty;
            return;
        }
        var div = SelectedDivision?.Name ?? "";
        Announce.SetLiveText(ClubDetailText,
            $"{c.Name}. {div}. {c.Stadium}, capacity {Numbers.Spoken(c.Capacity)}." +
            (c.Real ? " Real 2026-27 squad." : " Generated squad."));
    }

    private async void TakeOverButton_Click(object sender, RoutedEventArgs e)
    {
        Announce.SetLiveText(StatusText, string.Empty);
        if (sender is not Button btn) return;
        // Without a chosen club, the user is told and focus moves to the club list.
        if ((ClubListBox.SelectedItem as ListBoxItem)?.Tag is not ClubChoice pick)
        {
            Announce.SetLiveText(StatusText, "Choose a club to take over.");
            ClubListBox.Focus(FocusState.Programmatic);
            return;
        }
        var req = new TakeOverClubRequest
        {
            Country  = SelectedCountry,
            ClubName = pick.Name,
            PackId   = _packId,
        };
        // The country is read from the country list at click time, not from the club item.
        await CareerStart.RunAsync(_services, btn, StatusText, "takeOverClub", req, $"Taking over {pick.Name}...");
    }

    private void BackButton_Click(object sender, RoutedEventArgs e) => _services.Navigation.GoBack();
}
