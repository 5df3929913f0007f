/*
 * Builds a new club from a club name, an optional stadium name and a chosen country. On load it
 * asks the backend for the countries of the pack given to the constructor. Each country becomes a
 * list item that keeps the country object in Tag, and the first one is selected, which fires the
 * selection handler to describe that country's divisions. The create button checks the name and
 * hands the request to CareerStart.RunAsync with the clicked button and the status text.
 */
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace JALROVIK.App.Views;

public partial class CreateClubView : UserControl
{
    private readonly AppServices _services;
    private readonly string _packId;

    public CreateClubView(AppServices services, string packId)
    {
        InitializeComponent();
        _services = services;
        _packId = packId;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        ListHelpers.HoldInitialFocus(this, ClubNameTextBox, 6000);
        // Subscribed before loading, so selecting the first country at the end of the load already
        // fills the detail text.
        CountryListBox.SelectionChanged += CountryListBox_SelectionChanged;
        await LoadCountriesAsync();
    }

    private async Task LoadCountriesAsync()
    {
        CountryListBox.Items.Clear();
        try
        {
            var response = await _services.Backend.InvokeAsync<CountriesResponse>("getCountries", new { packId = _packId });
            foreach (var c in response.Countries)
            {
                var item = new ListBoxItem { Content = c.Name, Tag = c };
                // This text is only for the spoken name: 1 division gives "one division, so no
                // promotion to climb", and 4 gives "4 divisions to climb".
                var levels = c.Divisions == 1 ? "one division, so no promotion to climb" : $"{c.Divisions} divisions to climb";
                AutomationProperties.SetName(item, $"{c.Name}, {levels}");
                CountryListBox.Items.Add(item);
            }
        }
        catch (Exception ex)
        {
            AppLogger.Error("Could not list countries.", ex);
            Announce.SetLiveText(StatusText, "Could not load countries: " + ex.Message);
        }
        // Runs after a failure as well as after success, so any countries added before an error
        // still get the first one selected.
        if (CountryListBox.Items.Count > 0)
        {
            ListHelpers.SelectIndexSafe(CountryListBox, 0);
        }
    }

    private void CountryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (CountryListBox.SelectedItem is ListBoxItem item && item.Tag is CountryChoice c)
        {
            Announce.SetLiveText(CountryDetailText, c.Divisions == 1
                ? $"{c.Name} has one division, {c.TopLeague}. Your club starts there."
                : $"{c.Name} has {c.Divisions} divisions. Your club starts in the bottom one and can climb to {c.TopLeague}.");
        }
        else
        {
            CountryDetailText.Text = string.Empty;
        }
    }

    /// <summary>
    /// Reads the visible country name and falls back to "England" when nothing is selected, for
    /// example when the country list failed to load.
    /// </summary>
    private string SelectedCountry =>
        (CountryListBox.SelectedItem as ListBoxItem)?.Content?.ToString() ?? "England";

    private async void CreateButton_Click(object sender, RoutedEventArgs e)
    {
        Announce.SetLiveText(StatusText, string.Empty);
        if (sender is not Button button)
        {
            return;
        }
        var clubName = ClubNameTextBox.Text.Trim();
        if (string.IsNullOrWhiteSpace(clubName))
        {
            Announce.SetLiveText(StatusText, "Please enter a club name.");
            ClubNameTextBox.Focus(FocusState.Programmatic);
            return;
        }

        var request = new CreateClubRequest
        {
            ClubName = clubName,
            Country = SelectedCountry,
            StadiumName = StadiumTextBox.Text.Trim(),
            PackId = _packId
        };
        await CareerStart.RunAsync(_services, button, StatusText, "createClub", request, $"Creating {clubName}...");
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
