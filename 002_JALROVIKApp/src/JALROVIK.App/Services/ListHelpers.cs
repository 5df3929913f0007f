using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace JALROVIK.App.Services;

/// <summary>Selection and focus helpers, so a screen reader lands on the item that is meant.</summary>
public static class ListHelpers
{
    // Selects the index, clamped to the list; an empty list or a negative index clears the selection.
    public static void SelectIndexSafe(this Selector list, int index)
    {
        var count = list.Items.Count;
        list.SelectedIndex = count == 0 || index < 0 ? -1 : Math.Min(index, count - 1);
    }

    // Selects the index and moves keyboard focus onto that item, so it is read out.
    public static void SelectAndFocusIndex(Selector list, int index)
    {
        SelectIndexSafe(list, index);
        var selected = list.SelectedIndex;
        ScrollIndexIntoView(list, selected);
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
            control.Loaded -= OnLoaded;
            control.Focus(FocusState.Programmatic);
        }
        control.Loaded += OnLoaded;
    }

    // For a while after the view opens, focus that drops out of the view (a list refilled
    // while loading, say) is put back on the control.
    public static void HoldInitialFocus(FrameworkElement view, Control control, int milliseconds)
    {
        var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
        FocusWhenReady(control);
        control.LostFocus += (_, _) =>
        {
            if (DateTime.UtcNow > until) return;
            control.DispatcherQueue.TryEnqueue(() =>
            {
                var focused = control.XamlRoot is null ? null : FocusManager.GetFocusedElement(control.XamlRoot) as DependencyObject;
                while (focused is not null && focused != view) focused = VisualTreeHelper.GetParent(focused);
                if (focused is null) control.Focus(FocusState.Programmatic);
            });
        };
    }

    // Key handler that also sees keys the control itself handles (Enter and Space in a list).
    public static void AddKeyDownHandler(UIElement element, KeyEventHandler handler)
        => element.AddHandler(UIElement.KeyDownEvent, handler, true);

    public static void ScrollIndexIntoView(Selector list, int index)
    {
        if (index < 0 || index >= list.Items.Count) return;
        var item = list.Items[index];
        if (list is ListViewBase listView) listView.ScrollIntoView(item);
        else if (list is ListBox listBox) listBox.ScrollIntoView(item);
    }
}
