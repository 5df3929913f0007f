/*
 * Shows the club's transfer and club budgets and sends each button to a new transfer-related view
 * built with the shared services, with history kept so Back returns here. Escape goes back when
 * back navigation is available.
 */
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.System;

namespace JALROVIK.App.Views
{
    public sealed partial class TransferMenuView : UserControl
    {
        private readonly AppServices _services;

        public TransferMenuView(AppServices services)
        {
            InitializeComponent();
            _services = services;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var data = _services.Session.ActiveDashboard;
            if (data?.Club != null)
            {
                // Falls back to "£" when the club has no currency symbol.
                string symbol = string.IsNullOrWhiteSpace(data.Club.CurrencySymbol) ? "£" : data.Club.CurrencySymbol;
                SummaryText.Text = $"Transfer budget: {Numbers.SpokenMoney(data.Club.TransferBudget, symbol)}. Club budget: {Numbers.SpokenMoney(data.Club.Budget, symbol)}.";
            }
            else
            {
                // With no dashboard or club data, the summary is blank.
                SummaryText.Text = "";
            }
        }

        private void TransferMarketButton_Click(object sender, RoutedEventArgs e)
        {
            // The second argument is the history flag that TransferMarketView passes by name as
            // addHistory.
            _services.Navigation.Navigate(new TransferMarketView(_services), true);
        }

        private void SellPlayersButton_Click(object sender, RoutedEventArgs e)
        {
            _services.Navigation.Navigate(new SellPlayerView(_services), true);
        }

        private void ScoutingButton_Click(object sender, RoutedEventArgs e)
        {
            _services.Navigation.Navigate(new ScoutingView(_services), true);
        }

        private void FreeAgentsButton_Click(object sender, RoutedEventArgs e)
        {
            _services.Navigation.Navigate(new FreeAgentView(_services), true);
        }

        private void LoanMarketButton_Click(object sender, RoutedEventArgs e)
        {
            _services.Navigation.Navigate(new LoanMarketView(_services), true);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            _services.Navigation.GoBack();
        }

        private void UserControl_PreviewKeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Only Escape is handled, and only when there is a view to go back to; other keys pass
            // on unhandled.
            if (e.Key != VirtualKey.Escape || !_services.Navigation.CanGoBack) return;
            _services.Navigation.GoBack();
            e.Handled = true;
        }
    }
}
