using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;

namespace JALROVIK.App.Services;

/// <summary>Selection and focus helpers, so a screen reader lands on the item that is meant.</summary>
public static class ListHelpers
{
    // Selects the index, clamped to the list; an empty list or a negative index clears the selection.
    public static void SelectIndexSafe(this Selector list, int index)
    {
        // Example: with 3 items, index 7 selects item 2, and index -1 clears the selection.
        var count = list.Items.Count;
        list.SelectedIndex = count == 0 || index < 0 ? -1 : Math.Min(index, count - 1);
    }

    // Selects the index and moves keyboard focus onto that item, so it is read out.
    public static void SelectAndFocusIndex(Selector list, int index)
    {
        SelectIndexSafe(list, index);
        // Read back after clamping, so the scroll and focus use the index that was actually
        // selected.
        var selected = list.SelectedIndex;
        ScrollIndexIntoView(list, selected);
        // Queued so the item's container can be created after the scroll; with no container, focus
        // falls back to the list.
        list.DispatcherQueue.TryEnqueue(() =>
        {
            if (selected >= 0 && list.ContainerFromIndex(selected) is Control item)
                item.Focus(FocusState.Programmatic);
            else
                FocusWhenReady(list);
        });
    }

    // Focuses the control now if it is in the tree, else as soon as it loads.
    public static void FocusWhenReady(Control control)
    {
        if (control.IsLoaded)
        {
            control.DispatcherQueue.TryEnqueue(() => control.Focus(FocusState.Programmatic));
            return;
        }
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unhooked first, so the handler runs on the first load only.
            control.Loaded -= OnLoaded;
            control.Focus(FocusState.Programmatic);
        }
        control.Loaded += OnLoaded;
    }

    // For a while after the view opens, focus stays on the control against moves the framework or
    // the view's own loading makes (a list refilled, say); the player's keys and clicks still move it.
    public static void HoldInitialFocus(FrameworkElement view, Control control, int milliseconds)
    {
        var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
        FocusWhenReady(control);
        control.LosingFocus += (_, args) =>
        {
            // Only focus moves with no input device are cancelled, and only inside the window
            // while the view is loaded. Key and pointer moves always go through.
            if (DateTime.UtcNow < until && view.IsLoaded && args.InputDevice == FocusInputDeviceKind.None)
                args.TryCancel();
        };
    }

    // Key handler that also sees keys the control itself handles (Enter and Space in a list).
    public static void AddKeyDownHandler(UIElement element, KeyEventHandler handler)
        => element.AddHandler(UIElement.KeyDownEvent, handler, true);

    public static void ScrollIndexIntoView(Selector list, int index)
    {
        // An out-of-range index, including -1 from a cleared selection, scrolls nothing.
        if (index < 0 || index >= list.Items.Count) return;
        var item = list.Items[index];
        if (list is ListViewBase listView) listView.ScrollIntoView(item);
        else if (list is ListBox listBox) listBox.ScrollIntoView(item);
    }
}
