/*
 * Fetches a club hub summary when the control loads and writes it into an info line and a live
 * status line. Every other handler only builds a club-related view with the shared services and
 * pushes it onto navigation with true as the second argument, or goes back. On a failed fetch the
 * info line is cleared and the exception message becomes the status.
 */
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace JALROVIK.App.Views;

public partial class ClubMenuView : UserControl
{
    private readonly AppServices _services;

    public ClubMenuView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            ClubHubResponse hub = await _services.Backend.InvokeAsync<ClubHubResponse>("getClubHub");
            // The ticket segment is left out when the price is zero or below, so a price of 0 puts
            // the trophy count right after the stadium name.
            string ticket = hub.Club.TicketPrice > 0 ? $"  |  Ticket: {hub.Club.TicketPrice}" : string.Empty;
            ClubInfoText.Text =
                $"{hub.Club.Name}  |  {hub.Club.Country}  |  {hub.Club.Stadium}{ticket}  |  Trophies: {hub.Summary.TrophyCount}";
            // The top scorer segment appears only when their goal total is above zero, for example
            // "Season top scorer: name (12 goals)".
            string top = hub.Summary.SeasonTopScorerGoals > 0
                ? $"  |  Season top scorer: {hub.Summary.SeasonTopScorer} ({hub.Summary.SeasonTopScorerGoals} goals)"
                : string.Empty;
            // A finish of 999 or more reads as "None yet", while 3 reads as "Best league finish:
            // 3".
            Announce.SetLiveText(StatusText, "Best league finish: " +
                (hub.Summary.HighestLeagueFinish < 999 ? hub.Summary.HighestLeagueFinish.ToString() : "None yet") + top);
        }
        catch (Exception ex)
        {
            ClubInfoText.Text = "";
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private void FinanceButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new FinanceView(_services), true);
    }

    private void StadiumButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new StadiumView(_services), true);
    }

    private void FacilitiesButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new FacilitiesView(_services), true);
    }

    private void TicketPriceButton_Click(object sender, RoutedEventArgs e)
    {
        // Opens the same stadium view as the stadium button.
        _services.Navigation.Navigate(new StadiumView(_services), true);
    }

    private void TrophyButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new TrophyCabinetView(_services), true);
    }

    private void RecordsButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new ClubRecordsView(_services), true);
    }

    private void ClubOverviewButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new ClubView(_services), true);
    }

    private void InfrastructureButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new InfrastructureMenuView(_services), true);
    }

    private void BoardObjectivesButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.Navigate(new BoardObjectivesView(_services), true);
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
