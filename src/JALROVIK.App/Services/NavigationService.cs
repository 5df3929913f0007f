using Microsoft.UI.Xaml.Controls;

namespace JALROVIK.App.Services;

/// <summary>Shows one view at a time in the window's host, with a back history.</summary>
public sealed class NavigationService
{
    private readonly Stack<UserControl> _history = new();
    private ContentControl? _host;

    public UserControl? Current { get; private set; }

    public bool CanGoBack => _history.Count > 0;

    public void Attach(ContentControl host) => _host = host;

    public void Navigate(UserControl view, bool addHistory = true)
    {
        // GoBack does not push, so the history only goes backwards; there is no forward stack.
        if (addHistory && Current is not null) _history.Push(Current);
        Show(view);
    }

    public void GoBack()
    {
        if (_history.Count > 0) Show(_history.Pop());
    }

    public void ResetAndNavigate(UserControl view)
    {
        _history.Clear();
        Show(view);
    }

    // Goes back to the newest view of type T in the history, dropping those above it.
    public bool TryGoBackTo<T>(out T? view) where T : UserControl
    {
        // A Stack enumerates from its top, so this finds the most recent view of type T.
        view = _history.OfType<T>().FirstOrDefault();
        if (view is null) return false;
        // Pops up to and including the target, which then becomes Current and leaves the history.
        while (_history.Pop() != view) { }
        Show(view);
        return true;
    }

    private void Show(UserControl view)
    {
        Current = view;
        // Current is tracked even with no host attached, but a later Attach does not show it.
        if (_host is not null) _host.Content = view;
    }
}
