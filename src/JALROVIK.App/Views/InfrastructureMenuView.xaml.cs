/*
 * Fetches infrastructure data from the backend's getInfrastructure call when the control loads and
 * shows stadium, training and youth figures as one sentence. Each button opens a sub-view built
 * with the same AppServices, or goes back through the navigation service. If loading fails, the
 * summary changes and the exception message goes to the status text instead.
 */
using System;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json.Linq;

namespace JALROVIK.App.Views;

public sealed partial class InfrastructureMenuView : UserControl
{
    private readonly AppServices _services;

    public InfrastructureMenuView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // The result is a raw JObject, and the null-conditional indexers turn a missing
            // stadium, training or youth section into an empty piece of the sentence instead of
            // throwing.
            var infra = await _services.Backend.InvokeAsync<JObject>("getInfrastructure");
            SummaryText.Text = "Upgrade the stadium, training and youth systems.";
            InfoText.Text = $"Stadium capacity: {infra["stadium"]?["capacity"]}. Training level: {infra["training"]?["level"]}. " +
                            $"Youth academy level: {infra["youth"]?["academyLevel"]}.";
            // The status is emptied on success, so only a failed load leaves text there.
            Announce.SetLiveText(StatusText, string.Empty);
        }
        catch (Exception ex)
        {
            SummaryText.Text = "Infrastructure data could not be loaded.";
            InfoText.Text = string.Empty;
            Announce.SetLiveText(StatusText, ex.Message);
        }

        // Focus goes to the stadium button whether or not loading succeeded.
        StadiumButton.Focus(FocusState.Programmatic);
    }

    private void StadiumButton_Click(object sender, RoutedEventArgs e)
        => _services.Navigation.Navigate(new StadiumView(_services));

    private void FacilitiesButton_Click(object sender, RoutedEventArgs e)
        => _services.Navigation.Navigate(new FacilitiesView(_services));

    private void TrainingButton_Click(object sender, RoutedEventArgs e)
        => _services.Navigation.Navigate(new TrainingView(_services));

    private void YouthButton_Click(object sender, RoutedEventArgs e)
        => _services.Navigation.Navigate(new YouthView(_services));

    private void BackButton_Click(object sender, RoutedEventArgs e)
        => _services.Navigation.GoBack();
}
