/*
 * Lets the player pick a data pack for a new game, then opens either the take-over-club or the
 * create-club screen with that pack's id. On load it asks the backend for the pack list and adds a
 * final entry for generated players. It then restores the last choice, which is kept in a static
 * field, or falls back to the first entry. Changing the selection updates that field and the
 * description text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace JALROVIK.App.Views;

public partial class NewGameView : UserControl
{
    private readonly AppServices _services;
    private List<DataPackInfo> _packs = new();

    // Remember the choice between visits.
    private const string GeneratedPackId = "";
    /// <summary>
    /// Static, so the choice outlives each new instance of this view; null means nothing has been
    /// chosen yet.
    /// </summary>
    private static string? _lastPackId;

    public NewGameView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Focus on the manage button while the slow pack scan runs, not on the combo -
        // otherwise it opens the moment the screen appears, with nothing loaded yet.
        ListHelpers.HoldInitialFocus(this, ManageButton, 4000);
        await LoadPacksAsync();
    }

    private async Task LoadPacksAsync()
    {
        PackCombo.Items.Clear();
        try
        {
            var res = await _services.Backend.InvokeAsync<DataPacksResponse>("getDataPacks", null);
            _packs = res.Packs;
        }
        catch (Exception ex)
        {
            AppLogger.Error("Could not list data packs.", ex);
            // If the backend call fails, only the generated-players entry is listed, so the screen
            // stays usable.
            _packs = new();
        }

        foreach (var p in _packs)
        {
            PackCombo.Items.Add(new ComboBoxItem { Content = p.Name, Tag = p.Id });
        }
        PackCombo.Items.Add(new ComboBoxItem { Content = "Generated players (fictional)", Tag = GeneratedPackId });

        // FindIndex gives -1 when the saved id is no longer listed, for example a pack that has
        // gone away, and index 0 is then used.
        var saved = _lastPackId == null
            ? -1
            : PackCombo.Items.Cast<ComboBoxItem>().ToList().FindIndex(i => i.Tag?.ToString() == _lastPackId);
        PackCombo.SelectedIndex = saved >= 0 ? saved : 0;
        UpdatePackDescription();
    }

    /// <summary>
    /// Falls back to an empty string when nothing is selected or the item has no tag.
    /// </summary>
    private string SelectedPackId =>
        (PackCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";

    private void UpdatePackDescription()
    {
        var id = SelectedPackId;
        // No match means the generated entry is selected, which gets the fixed text.
        var pack = _packs.FirstOrDefault(p => p.Id == id);
        if (pack == null)
        {
            PackDescriptionText.Text = "Every club gets a made-up squad. Works in every country.";
            return;
        }
        // Leagues 4 and Countries 2 append " 4 divisions in 2 countries."; zero leagues appends
        // nothing.
        var detail = pack.Leagues > 0 ? $" {pack.Leagues} divisions in {pack.Countries} countries." : string.Empty;
        PackDescriptionText.Text = pack.Description + detail;
    }

    private void PackCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _lastPackId = SelectedPackId;
        UpdatePackDescription();
    }

    private void ManageButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new TakeOverClubView(_services, SelectedPackId), true);
    }

    private void CreateButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new CreateClubView(_services, SelectedPackId), true);
    }

    private void BackButton_Click(object sender, RoutedEventArgs e) => _services.Navigation.GoBack();
}
