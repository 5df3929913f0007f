/*
 * Loads the inbox from the backend once the control is loaded, lists the messages, and switches
 * between a list panel and a detail panel that shows one message at a time. All handlers share the
 * in-memory _messages list, so every backend call that succeeds (mark read, respond to an offer,
 * delete) is mirrored by editing that list and then calling PopulateList to rebuild the visible
 * rows and the spoken summary. Two indices track position: _listIndex remembers the list row
 * across rebuilds, and _currentDetailIndex is the message shown in the detail panel. Unread totals
 * are also copied into the session's active dashboard inbox when one exists.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Dispatching;
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace JALROVIK.App.Views;

public sealed partial class InboxView : UserControl
{
    private readonly AppServices _services;
    /// <summary>
    /// Replaced wholesale on load and edited in place afterwards; row i in MessagesList always
    /// describes _messages[i] because PopulateList rebuilds the rows from it.
    /// </summary>
    private List<InboxMessage> _messages = new();
    /// <summary>
    /// -1 means no message is open in the detail panel.
    /// </summary>
    private int _currentDetailIndex = -1;
    /// <summary>
    /// Survives ItemsSource replacement, which clears the list's own selection, so PopulateList can
    /// restore the selected row.
    /// </summary>
    private int _listIndex = -1;

    public InboxView(AppServices services)
    {
        InitializeComponent();
        _services = services;

        // Registers MessagesList_KeyDown through the helper instead of the plain KeyDown event, so
        // Enter and Space reach the handler that opens a message.
        ListHelpers.AddKeyDownHandler(MessagesList, MessagesList_KeyDown);
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            var response = await _services.Backend.InvokeAsync<InboxResponse>("getInbox");
            // PopulateList reads this list, so it must be assigned first.
            _messages = response.Messages;

            PopulateList();

            if (_messages.Count > 0)
            {
                _listIndex = 0;
                ListHelpers.SelectAndFocusIndex(MessagesList, 0);
            }
            else
            {
                Announce.SetLiveText(SummaryText, "Inbox is empty. No messages yet.");
                OpenMessageButton.IsEnabled = false;
            }
        }
        catch (Exception ex)
        {
            // Both the summary and the status line are set, so the failure is announced along with
            // the exception text.
            Announce.SetLiveText(SummaryText, "Could not load inbox.");
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private void PopulateList()
    {
        var items = new List<string>();

        foreach (var m in _messages)
        {
            var readStatus = m.Read ? "Read" : "Unread";
            var actionTag = m.ActionRequired ? " [Action required]" : string.Empty;
            // For example, an unread offer reads "Unread: Bid received  |  Transfer  |  Week 3,
            // Season 2 [Action required]".
            items.Add($"{readStatus}: {m.Subject}  |  {m.Type}  |  Week {m.Week}, Season {m.Season}{actionTag}");
        }

        var oldIndex = _listIndex;
        MessagesList.ItemsSource = items;

        if (items.Count > 0)
        {
            // Keeps the previous row where possible: an old index of 5 with 3 rows clamps to 2,
            // and -1 (nothing selected yet) becomes 0.
            _listIndex = Math.Clamp(oldIndex < 0 ? 0 : oldIndex, 0, items.Count - 1);
            ListHelpers.SelectIndexSafe(MessagesList, _listIndex);
        }
        else
        {
            _listIndex = -1;
        }

        OpenMessageButton.IsEnabled = items.Count > 0;

        var unreadCount = _messages.Count(m => !m.Read);
        var actionCount = _messages.Count(m => m.ActionRequired);
        // With 4 messages, 1 unread and 1 offer pending, the summary reads "4 messages, 1 unread,
        // 1 require your decision. Arrow up…".
        var actionNote = actionCount > 0 ? $", {actionCount} require your decision" : string.Empty;
        Announce.SetLiveText(SummaryText, $"{_messages.Count} messages, {unreadCount} unread{actionNote}. Arrow up and down to navigate, Enter to open.");
    }

    private void MessagesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectedIndex drops to -1 while ItemsSource is swapped, and that value is ignored so the
        // last real row is kept.
        if (MessagesList.SelectedIndex >= 0)
        {
            _listIndex = MessagesList.SelectedIndex;
        }
    }

    private void MessagesList_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != Windows.System.VirtualKey.Enter && e.Key != Windows.System.VirtualKey.Space)
        {
            return;
        }

        // While a message is open, the keys are left for the detail panel rather than reopening
        // the list selection.
        if (DetailPanel.Visibility == Visibility.Visible)
        {
            return;
        }

        if (TryOpenSelected())
        {
            e.Handled = true;
        }
    }

    private void MessagesList_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        if (TryOpenSelected())
        {
            e.Handled = true;
        }
    }

    private void OpenMessageButton_Click(object sender, RoutedEventArgs e)
    {
        if (!TryOpenSelected())
        {
            Announce.SetLiveText(StatusText, "Select a message in the list first.");
        }
    }

    private bool TryOpenSelected()
    {
        // Falls back to the remembered row when the list reports no selection, for example right
        // after a rebuild.
        var index = MessagesList.SelectedIndex >= 0 ? MessagesList.SelectedIndex : _listIndex;
        if (index < 0 || index >= _messages.Count)
        {
            return false;
        }

        OpenDetail(index);
        return true;
    }

    private void OpenDetail(int index)
    {
        if (index < 0 || index >= _messages.Count)
        {
            return;
        }

        // Both indices are synced so that going back to the list lands on the message just read.
        _currentDetailIndex = index;
        _listIndex = index;

        ShowDetailMessage(index);

        ListPanel.Visibility = Visibility.Collapsed;
        DetailPanel.Visibility = Visibility.Visible;

        PrevMessageButton.IsEnabled = index > 0;
        NextMessageButton.IsEnabled = index < _messages.Count - 1;

        // Focus is moved in a low-priority dispatcher callback rather than directly, so it runs
        // after the panel switch above has been processed.
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            DetailFullText.Focus(FocusState.Programmatic);
        });

        // Not awaited: the detail is shown at once and the read flag and list update follow when
        // the backend replies.
        MarkReadAsync(index);
    }

    private void ShowDetailMessage(int index)
    {
        if (index < 0 || index >= _messages.Count)
        {
            return;
        }

        var message = _messages[index];
        // Cleared straight away so the previous message's text is not left showing until the
        // queued update below runs.
        DetailFullText.Text = string.Empty;

        OfferActionStatusText.Text = string.Empty;
        OfferActionStatusText.Visibility = Visibility.Collapsed;
        OfferActionHintText.Text = string.Empty;

        // Only a message that still needs action and carries a non-blank offer_id gets the offer
        // buttons; once a response succeeds ActionRequired turns false, so reopening hides them.
        var isOffer = message.ActionRequired
                      && message.Metadata != null
                      && message.Metadata.TryGetValue("offer_id", out var offerId)
                      && !string.IsNullOrWhiteSpace(offerId);
        OfferActionPanel.Visibility = isOffer ? Visibility.Visible : Visibility.Collapsed;
        if (isOffer)
        {
            AcceptOfferButton.IsEnabled = true;
            RejectOfferButton.IsEnabled = true;
            OfferActionButtons.Visibility = Visibility.Visible;
            OfferActionHintText.Text = "This message requires your decision. Press Accept Offer or Reject Offer below.";
        }

        // The text is written in a later dispatcher callback; message and index are captured now,
        // while _messages.Count is read when the callback runs.
        DispatcherQueue.TryEnqueue(() =>
        {
            var header = $"Message {index + 1} of {_messages.Count}: {message.Subject}";
            var meta = $"Type: {message.Type}  |  Season {message.Season}, Week {message.Week}  |  {(message.Read ? "Read" : "Unread")}{(message.ActionRequired ? "  |  Action required" : string.Empty)}";
            Announce.SetLiveText(DetailFullText, $"{header}\n{meta}\n\n{message.Body}");
            // Selecting the whole text lets it be copied right away.
            DetailFullText.SelectAll();
        });
    }

    private async Task MarkReadAsync(int index)
    {
        // Already-read messages cost no backend call.
        if (_messages[index].Read)
        {
            return;
        }

        try
        {
            await _services.Backend.InvokeAsync<JObject>("markInboxMessageRead", new { messageId = _messages[index].Id });
            // The local flag is set only after the backend succeeds.
            _messages[index].Read = true;
            PopulateList();

            var unread = _messages.Count(m => !m.Read);
            if (_services.Session.ActiveDashboard?.Inbox != null)
            {
                // Keeps the dashboard's unread badge in step with this view.
                _services.Session.ActiveDashboard.Inbox.Unread = Math.Max(0, unread);
            }
        }
        catch
        {
        }
    }

    private void PrevMessageButton_Click(object sender, RoutedEventArgs e)
    {
        // Stepping stays inside the open detail panel; the list selection is synced only when the
        // panel is closed.
        if (_currentDetailIndex > 0)
        {
            _currentDetailIndex--;
            ShowDetailMessage(_currentDetailIndex);
            PrevMessageButton.IsEnabled = _currentDetailIndex > 0;
            NextMessageButton.IsEnabled = _currentDetailIndex < _messages.Count - 1;
            MarkReadAsync(_currentDetailIndex);
        }
    }

    private void NextMessageButton_Click(object sender, RoutedEventArgs e)
    {
        // Stops at the last message, matching the disabled state of the Next button.
        if (_currentDetailIndex < _messages.Count - 1)
        {
            _currentDetailIndex++;
            ShowDetailMessage(_currentDetailIndex);
            PrevMessageButton.IsEnabled = _currentDetailIndex > 0;
            NextMessageButton.IsEnabled = _currentDetailIndex < _messages.Count - 1;
            MarkReadAsync(_currentDetailIndex);
        }
    }

    private void DetailBackButton_Click(object sender, RoutedEventArgs e)
    {
        DetailPanel.Visibility = Visibility.Collapsed;
        ListPanel.Visibility = Visibility.Visible;

        // Reselects the message that was open, which may have changed through Prev/Next or
        // deletion.
        if (_currentDetailIndex >= 0 && _currentDetailIndex < _messages.Count)
        {
            ListHelpers.SelectAndFocusIndex(MessagesList, _currentDetailIndex);
        }
        else
        {
            MessagesList.Focus(FocusState.Programmatic);
        }
    }

    private void SetOfferStatus(string text)
    {
        // An empty string hides the status line instead of announcing blank text.
        OfferActionStatusText.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        Announce.SetLiveText(OfferActionStatusText, text);
    }

    private async void AcceptOfferButton_Click(object sender, RoutedEventArgs e)
    {
        if (_currentDetailIndex < 0 || _currentDetailIndex >= _messages.Count)
        {
            return;
        }

        var msg = _messages[_currentDetailIndex];
        // The offer_id is read again here because this handler only knows the current index, not
        // what ShowDetailMessage found.
        if (msg.Metadata == null || !msg.Metadata.TryGetValue("offer_id", out var offerId)
            || string.IsNullOrWhiteSpace(offerId))
        {
            SetOfferStatus("No offer associated with this message.");
            return;
        }

        var confirmed = await Dialogs.ConfirmAsync(
            "Are you sure you want to accept this transfer offer?",
            "Confirm Accept", "Yes", "No");
        if (!confirmed)
        {
            return;
        }

        // Both buttons are disabled so neither can be pressed again while the request is running.
        AcceptOfferButton.IsEnabled = false;
        RejectOfferButton.IsEnabled = false;
        SetOfferStatus("Processing…");

        try
        {
            var result = await _services.Backend.InvokeAsync<JObject>(
                "respondToTransferOffer",
                new { offerId, accept = true });
            // Prefers the backend's own "message" text and uses a fixed default when the reply has
            // none.
            var message = result?["message"]?.ToString() ?? "Offer accepted.";
            SetOfferStatus(message);
            OfferActionButtons.Visibility = Visibility.Collapsed;
            // Clearing the flag drops the "[Action required]" tag and the decision count when the
            // list is rebuilt.
            msg.ActionRequired = false;
            PopulateList();
        }
        catch (Exception ex)
        {
            SetOfferStatus(ex.Message);
            // On failure the buttons come back so the user can try again.
            AcceptOfferButton.IsEnabled = true;
            RejectOfferButton.IsEnabled = true;
        }
    }

    private async void RejectOfferButton_Click(object sender, RoutedEventArgs e)
    {
        if (_currentDetailIndex < 0 || _currentDetailIndex >= _messages.Count)
        {
            return;
        }

        var msg = _messages[_currentDetailIndex];
        if (msg.Metadata == null || !msg.Metadata.TryGetValue("offer_id", out var offerId)
            || string.IsNullOrWhiteSpace(offerId))
        {
            SetOfferStatus("No offer associated with this message.");
            return;
        }

        var confirmed = await Dialogs.ConfirmAsync(
            "Are you sure you want to reject this transfer offer?",
            "Confirm Reject", "Yes", "No");
        if (!confirmed)
        {
            return;
        }

        AcceptOfferButton.IsEnabled = false;
        RejectOfferButton.IsEnabled = false;
        SetOfferStatus("Processing…");

        try
        {
            var result = await _services.Backend.InvokeAsync<JObject>(
                "respondToTransferOffer",
                new { offerId, accept = false });
            // Same flow as accepting, with accept = false and its own default text.
            var message = result?["message"]?.ToString() ?? "Offer rejected.";
            SetOfferStatus(message);
            OfferActionButtons.Visibility = Visibility.Collapsed;
            msg.ActionRequired = false;
            PopulateList();
        }
        catch (Exception ex)
        {
            SetOfferStatus(ex.Message);
            AcceptOfferButton.IsEnabled = true;
            RejectOfferButton.IsEnabled = true;
        }
    }

    private async void DeleteMessageButton_Click(object sender, RoutedEventArgs e)
    {
        if (_currentDetailIndex < 0 || _currentDetailIndex >= _messages.Count)
        {
            return;
        }

        var msg = _messages[_currentDetailIndex];
        var confirmed = await Dialogs.ConfirmAsync(
            $"Delete \"{msg.Subject}\"? This cannot be undone.", "Confirm Delete", "Yes", "No");
        if (!confirmed)
        {
            return;
        }

        try
        {
            await _services.Backend.InvokeAsync<JObject>("deleteInboxMessage", new { messageId = msg.Id });
            // The local list is changed only after the backend confirms the delete.
            _messages.RemoveAt(_currentDetailIndex);

            if (_messages.Count == 0)
            {
                DetailPanel.Visibility = Visibility.Collapsed;
                ListPanel.Visibility = Visibility.Visible;
                _currentDetailIndex = -1;
                _listIndex = -1;
                PopulateList();
                // Replaces the summary PopulateList has just announced with one that says a
                // message was deleted.
                Announce.SetLiveText(SummaryText, "Message deleted. Inbox is empty, no messages left.");
                OpenMessageButton.IsEnabled = false;
                MessagesList.Focus(FocusState.Programmatic);
            }
            else
            {
                // The open position moves on to the next message: deleting index 1 of 5 keeps
                // index 1 (the old third message), while deleting index 4 of 5 moves back to index
                // 3.
                _currentDetailIndex = Math.Min(_currentDetailIndex, _messages.Count - 1);
                _listIndex = _currentDetailIndex;
                PopulateList();
                ShowDetailMessage(_currentDetailIndex);
                PrevMessageButton.IsEnabled = _currentDetailIndex > 0;
                NextMessageButton.IsEnabled = _currentDetailIndex < _messages.Count - 1;
            }

            if (_services.Session.ActiveDashboard?.Inbox != null)
            {
                // The deleted message may have been unread, so the badge is recounted rather than
                // decremented.
                _services.Session.ActiveDashboard.Inbox.Unread = Math.Max(0, _messages.Count(m => !m.Read));
            }
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private async void MarkAllReadButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Local flags are changed only once the backend call succeeds; on failure the list
            // stays as it was.
            await _services.Backend.InvokeAsync<JObject>("markAllInboxRead");
            foreach (var m in _messages)
            {
                m.Read = true;
            }

            PopulateList();
            Announce.SetLiveText(StatusText, "All messages marked as read.");

            if (_services.Session.ActiveDashboard?.Inbox != null)
            {
                _services.Session.ActiveDashboard.Inbox.Unread = 0;
            }
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private async void DeleteAllMessagesButton_Click(object sender, RoutedEventArgs e)
    {
        // Checked before the dialog so no confirmation is asked for an empty inbox.
        if (_messages.Count == 0)
        {
            Announce.SetLiveText(StatusText, "There are no messages to delete.");
            return;
        }

        var confirmed = await Dialogs.ConfirmAsync(
            $"Delete all {_messages.Count} messages? This cannot be undone.", "Confirm Delete All", "Yes", "No");
        if (!confirmed)
        {
            return;
        }

        try
        {
            await _services.Backend.InvokeAsync<JObject>("deleteAllInboxMessages");
            _messages.Clear();
            _currentDetailIndex = -1;
            _listIndex = -1;
            PopulateList();
            // Overrides PopulateList's summary with the same wording as an empty load.
            Announce.SetLiveText(SummaryText, "Inbox is empty. No messages yet.");
            Announce.SetLiveText(StatusText, "All messages deleted.");
            OpenMessageButton.IsEnabled = false;
            MessagesList.Focus(FocusState.Programmatic);

            if (_services.Session.ActiveDashboard?.Inbox != null)
            {
                _services.Session.ActiveDashboard.Inbox.Unread = 0;
            }
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        // Leaves the view through the shared navigation service; no local state is saved.
        _services.Navigation.GoBack();
    }
}
