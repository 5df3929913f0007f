/*
 * Sends a career-creation request to the backend while the start button is disabled and a live
 * status message is shown. On success it stores the returned dashboard in the session, marks a
 * local save, and replaces the navigation history with the main game menu. A missing dashboard, a
 * blank club name or any exception is reported through the status text and a dialog, and focus
 * returns to the button.
 */
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace JALROVIK.App.Views;

internal static class CareerStart
{
    public static async Task RunAsync(AppServices services, Button button, TextBlock status, string action, object request, string describe)
    {
        button.IsEnabled = false;
        Announce.SetLiveText(status, describe + " Building the football world, this takes a few seconds.");
        AppLogger.Info("New career: " + action + ".");
        try
        {
            CreateClubResponse response = await services.Backend.InvokeAsync<CreateClubResponse>(action, request);
            if (response.Dashboard is null || string.IsNullOrWhiteSpace(response.Dashboard.Club?.Name))
            {
                Announce.SetLiveText(status, "The game did not return a valid club.");
                Dialogs.Show("The backend did not return a valid club.", "Start Career Failed");
                button.Focus(FocusState.Programmatic);
                return;
            }
            services.Session.ActiveDashboard = response.Dashboard;
            services.Session.HasLocalSave = true;
            // This is queued on the button's dispatcher rather than run inline, so the finally
            // block below re-enables the button before the menu replaces this view.
            button.DispatcherQueue.TryEnqueue(() => services.Navigation.ResetAndNavigate(new MainGameMenuView(services)));
        }
        catch (Exception ex)
        {
            AppLogger.Error("Start career failed.", ex);
            Announce.SetLiveText(status, ex.Message);
            Dialogs.Show(ex.Message, "Start Career Error");
            button.Focus(FocusState.Programmatic);
        }
        finally
        {
            button.IsEnabled = true;
        }
    }
}
