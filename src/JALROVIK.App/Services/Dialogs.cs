using Microsoft.UI.Xaml.Controls;
using System.Threading.Tasks;

namespace JALROVIK.App.Services;

// --------------------------------------------------------------------------
// Dialogs — one place for messages, so a stray error can never stack modal
// boxes for the player to wade through. Only one dialog shows at a time;
// a message that arrives while one is open goes to the log instead.
// --------------------------------------------------------------------------
public static class Dialogs
{
    /// <summary>
    /// Set before the await, so a second call arriving while a dialog is open sees it and backs
    /// off.
    /// </summary>
    private static bool _dialogOpen;

    public static async Task Show(string message, string title = "Football Director")
    {
        if (_dialogOpen || App.Window is null)
        {
            AppLogger.Info($"Dialog suppressed (already open): {title}: {message}");
            return;
        }
        var dialog = new ContentDialog
        {
            Title = title,
            Content = new TextBlock { Text = message, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap },
            CloseButtonText = "OK",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = App.Window.Root,
        };
        // The finally clears the flag even if ShowAsync throws, so one failure can't block every
        // later dialog.
        try { _dialogOpen = true; await dialog.ShowAsync(); }
        finally { _dialogOpen = false; }
    }

    public static async Task<bool> ConfirmAsync(string message, string title = "Confirm", string yesText = "Yes", string noText = "No")
    {
        // A suppressed confirmation returns false, the same as the player choosing No, and nothing
        // is logged.
        if (_dialogOpen || App.Window is null) return false;
        var dialog = new ContentDialog
        {
            Title = title,
            Content = new TextBlock { Text = message, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap },
            PrimaryButtonText = yesText,
            CloseButtonText = noText,
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = App.Window.Root,
        };
        try { _dialogOpen = true; return await dialog.ShowAsync() == ContentDialogResult.Primary; }
        finally { _dialogOpen = false; }
    }
}
