/*
 * Serves as a hub menu that, once loaded, shows any pending session status message in a live
 * status text and puts focus on the Squad button. Each section button builds a new view from the
 * shared services and navigates to it, and Back returns to the previous view.
 */
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace JALROVIK.App.Views;

/// <summary>
/// Club in Charge submenu: hub for squad and other club-in-charge sections (Squad, Tactics, …).
/// </summary>
public sealed partial class SquadMenuView : UserControl
{
    /// <summary>
    /// Shared services, passed on to each view this menu opens.
    /// </summary>
    private readonly AppServices _services;

    public SquadMenuView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        string? pending = _services.Session.TakePendingStatusMessage();
        // A null pending message is passed on as an empty string.
        Announce.SetLiveText(StatusText, pending ?? string.Empty);
        ListHelpers.FocusWhenReady(SquadButton);
    }

    private void SquadButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new SquadView(_services), true);
    }

    private void TacticsButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new TacticsView(_services), true);
    }

    private void TrainingButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new TrainingView(_services), true);
    }

    private void YouthButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new YouthView(_services), true);
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
