using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;

namespace JALROVIK.App.Services;

/// <summary>
/// Helpers that push status text into the UI so screen readers announce it.
/// 1. Switch the element's LiveSetting to Polite when it is Off.
/// 2. When the element already has an AutomationProperties.Name, update it
///    to the new text as well.
/// 3. Raise a LiveRegionChanged automation event on the element's peer.
/// Use SetLiveText / Say rather than assigning .Text directly.
/// </summary>
public static class Announce
{
    /// <summary>
    /// Assigns the text, then announces it; a null block is ignored so optional controls can be
    /// passed.
    /// </summary>
    public static void SetLiveText(this TextBlock? block, string text)
    {
        if (block is null) return;
        block.Text = text;
        Raise(block, text);
    }

    public static void SetLiveText(this TextBox? box, string text)
    {
        if (box is null) return;
        box.Text = text;
        Raise(box, text);
    }

    public static void Say(UIElement? host, string text)
    {
        if (host is null) return;
        Raise(host, text);
    }

    private static void Raise(UIElement element, string text)
    {
        // Empty text is never announced, so clearing a control with SetLiveText stays silent.
        if (string.IsNullOrEmpty(text)) return;

        // A live region with LiveSetting Off is not announced, so make it Polite.
        if (AutomationProperties.GetLiveSetting(element) == AutomationLiveSetting.Off)
            AutomationProperties.SetLiveSetting(element, AutomationLiveSetting.Polite);

        // Also update Name when one is already set.
        if (!string.IsNullOrEmpty(AutomationProperties.GetName(element)))
            AutomationProperties.SetName(element, text);

        // Use the element's existing peer first, fall back to creating one.
        var peer = FrameworkElementAutomationPeer.FromElement(element)
                   ?? FrameworkElementAutomationPeer.CreatePeerForElement(element);
        // With no peer for the element, no event is raised.
        peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
    }
}
