using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using JALROVIK.App.Models;
using JALROVIK.App.Services;

namespace JALROVIK.App.Views;

public partial class MatchDayView : UserControl
{
    private readonly AppServices _services;
    // First-half result held until the user finishes with the halftime
    // substitutions screen and it calls back with the confirmed changes.
    private PlayFirstHalfResponse? _firstHalfResult;
    private PlayMatchDayResponse? _matchResult;
    private DispatcherTimer? _liveTimer;
    private readonly List<MatchEventItem> _pendingEvents = new();
    private readonly ObservableCollection<string> _revealedEvents = new();
    private Phase _phase = Phase.PreMatch;
    // True once the pre-match fixture screen has been loaded. A later Loaded
    // event only refreshes the handover message - a reload would re-enable
    // the fixture and reset phase mid-flow.
    private bool _preMatchLoaded;

    private enum Phase { PreMatch, FirstHalfLive, SecondHalfLive, YourResult, CupDraw, OtherResults, Done }

    public MatchDayView(AppServices services)
    {
        _services = services;
        InitializeComponent();
    }

    /// <summary>
    /// The pending status message is taken on every Loaded event, even when only the handover is
    /// refreshed, so it is shown at most once.
    /// </summary>
    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        string? handover = _services.Session.TakePendingStatusMessage();
        if (_preMatchLoaded)
        {
            // Only the handover message needs refreshing; re-running the
            // whole loader would reset the screen. Also guards against a
            // second Loaded event (e.g. a notice dialog closing) reloading
            // mid-match and resetting phase back to pre-match.
            if (handover != null) Announce.SetLiveText(StatusText, handover);
            return;
        }

        _preMatchLoaded = true;
        await LoadPreMatch();
        // The handover is announced after LoadPreMatch because that method clears StatusText on
        // success, which would wipe a message set earlier.
        if (handover != null) Announce.SetLiveText(StatusText, handover);
        KickOffButton.Focus(FocusState.Programmatic);
    }

    private async Task LoadPreMatch()
    {
        // UpdateButtons re-enables Kick Off here, so the no-fixture and error paths below must
        // disable it after this call, never before.
        _phase = Phase.PreMatch;
        UpdateButtons();

        try
        {
            MatchDayResponse fixture = await _services.Backend.InvokeAsync<MatchDayResponse>("getMatchDay");

            if (!fixture.HasFixture)
            {
                FixtureText.Text = string.IsNullOrWhiteSpace(fixture.Message) ? "No fixture scheduled this week." : fixture.Message;
                VenueText.Text = string.Empty; // the message above already covers it
                KickOffButton.IsEnabled = false;
                ContentList.ItemsSource = new[] { "No match available. Use Continue in the home screen to advance the season." };
                return;
            }

            FixtureText.Text = $"{fixture.HomeTeam}  vs  {fixture.AwayTeam}";
            string cap = fixture.StadiumCapacity > 0
                ? $"  |  Capacity: {fixture.StadiumCapacity}"
                  + $"  |  Est. Attendance: {fixture.ExpectedAttendance}"
                  + $"  |  Ticket Price: {fixture.TicketPrice}"
                : string.Empty;
            VenueText.Text = $"{fixture.Competition}  |  {fixture.Stage}  |  Week {fixture.Week}  |  {fixture.Venue}{cap}";

            // Pre-match preview shown on the selection list (up-down browseable).
            var previewItems = new List<string>
            {
                "Competition: " + fixture.Competition,
                "Round: " + fixture.Stage,
                "Opponents: " + (fixture.Venue == "Home" ? fixture.AwayTeam : fixture.HomeTeam),
                "Venue: " + (fixture.Venue == "Home" ? "Home" : "Away")
            };
            if (fixture.Week > 0) previewItems.Add($"Week: {fixture.Week}");
            if (fixture.StadiumCapacity > 0)
            {
                bool atHome = fixture.Venue == "Home";
                previewItems.Add($"{(atHome ? "Stadium capacity" : "Away ground capacity")}: {fixture.StadiumCapacity}");
                previewItems.Add($"Estimated attendance: {fixture.ExpectedAttendance}");
                previewItems.Add($"{(atHome ? "Ticket price" : "Away ground ticket price")}: {fixture.TicketPrice}");
            }
            previewItems.Add(fixture.SelectedCount < 11
                ? $"Squad incomplete: only {fixture.SelectedCount} players selected"
                : $"Squad ready: {fixture.SelectedCount} players selected");

            ContentList.ItemsSource = previewItems;
            if (previewItems.Count > 0) ListHelpers.SelectIndexSafe(ContentList, 0);
            Announce.SetLiveText(StatusText, string.Empty);
        }
        catch (Exception ex)
        {
            FixtureText.Text = "Could not load match day data.";
            Announce.SetLiveText(StatusText, ex.Message);
            KickOffButton.IsEnabled = false;
        }
    }

    private async void KickOffButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Kick Off is disabled before the await so a second press cannot request playFirstHalf
            // twice. The catch turns it back on.
            KickOffButton.IsEnabled = false;
            Announce.SetLiveText(StatusText, "Kick off! First half in progress...");

            _firstHalfResult = await _services.Backend.InvokeAsync<PlayFirstHalfResponse>("playFirstHalf");

            // The phase only changes once the first half has arrived. On failure the screen stays
            // in PreMatch.
            _phase = Phase.FirstHalfLive;
            UpdateButtons();
            Crowd.StartBed(CrowdSize());
            Crowd.Play(Crowd.Whistle); // kick off whistle
            StartLiveCommentary(_firstHalfResult.Events, PauseForHalftime);
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
            KickOffButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Reveals one queued event per tick and calls onComplete one tick after the last reveal. The
    /// first event shows at once, so 5 events at 2 seconds each finish after 10 seconds.
    /// </summary>
    private void StartLiveCommentary(List<MatchEventItem> events, Action onComplete)
    {
        ContentList.Visibility = Visibility.Visible;
        Announce.SetLiveText(LiveEventText, string.Empty); // clear stale event text

        // Queue events for revealing
        _pendingEvents.Clear();
        _revealedEvents.Clear();
        // An empty batch gets one placeholder line, so the user always hears something before
        // onComplete runs.
        _pendingEvents.AddRange(events.Count > 0 ? events : new List<MatchEventItem>
        {
            new MatchEventItem { Commentary = "No notable events." }
        });

        ContentList.ItemsSource = _revealedEvents;

        var interval = TimeSpan.FromSeconds(_services.Session.MatchSpeedSeconds);
        _liveTimer = new DispatcherTimer { Interval = interval };
        // The tick that finds the queue empty stops and drops the timer before calling onComplete.
        // After that, Skip sees a null timer and does nothing.
        _liveTimer.Tick += (_, _) =>
        {
            if (_pendingEvents.Count == 0)
            {
                _liveTimer?.Stop();
                _liveTimer = null;
                onComplete();
                return;
            }
            RevealNextEvent();
        };
        _liveTimer.Start();

        // Reveal the first event immediately
        RevealNextEvent();
    }

    /// <summary>
    /// This is a case-insensitive substring test, so any team name containing the club's name
    /// counts as ours. It returns false when either name is blank.
    /// </summary>
    private bool IsOurs(string? team)
    {
        string? ours = _services.Session.ActiveDashboard?.Club?.Name;
        return !string.IsNullOrWhiteSpace(ours)
            && !string.IsNullOrWhiteSpace(team)
            && team.Contains(ours, StringComparison.OrdinalIgnoreCase);
    }

    // Crowd bed: roar scales with attendance (fallback for pre-match).
    private int CrowdSize() => _matchResult?.Match?.Attendance > 0 ? _matchResult.Match.Attendance : 20000;

    private void RevealNextEvent()
    {
        if (_pendingEvents.Count == 0) return;

        // The head is read before RemoveAt so the item's type and team are still available for the
        // crowd sound.
        MatchEventItem next = _pendingEvents[0];
        string eventText = next.Summary;
        _pendingEvents.RemoveAt(0);

        // Crowd SFX for the event, depending on whether it was ours.
        Crowd.PlayForEvent(next.Type, IsOurs(next.Team));

        // Only advance the list selection (and therefore the screen reader) when
        // the selection is already at the bottom - i.e. the user is following the
        // live feed - or when nothing is selected yet. Otherwise, if they have
        // scrolled up to review an earlier event, leave that selection safely put
        // while still revealing + announcing the new one below.
        bool followLatest =
            _revealedEvents.Count == 0
            || ContentList.SelectedIndex < 0
            || ContentList.SelectedIndex == _revealedEvents.Count - 1;

        _revealedEvents.Add(eventText);

        // followLatest must be decided before the Add above. Afterwards the count is one higher
        // and the "at bottom" test would never match.
        if (followLatest && _revealedEvents.Count > 0)
        {
            int newest = _revealedEvents.Count - 1;
            ListHelpers.SelectIndexSafe(ContentList, newest);
            ListHelpers.ScrollIndexIntoView(ContentList, newest);
        }

        // Announce the event for screen readers: clear first to ensure repeat announcements
        Announce.SetLiveText(LiveEventText, string.Empty);
        Announce.SetLiveText(LiveEventText, eventText);

        ContentList.Focus(FocusState.Programmatic);
    }

    private void PauseForHalftime()
    {
        // Returns early when the first half never arrived. Both the tick completion and Skip can
        // call this.
        if (_firstHalfResult == null) return;

        // Update display to halftime score
        var r = _firstHalfResult;
        FixtureText.Text = $"Half Time:  {r.HomeTeam}  {r.HomeGoals} – {r.AwayGoals}  {r.AwayTeam}";
        VenueText.Text = $"{r.Competition}  |  {r.Stage}  |  {r.Venue}";
        Announce.SetLiveText(StatusText, "Half time! You can now make substitutions.");
        // Crowd noise dies at the half; whistle for the interval
        Crowd.StopBed();
        Crowd.Play(Crowd.Whistle);

        // Announce halftime state for screen readers & users
        Announce.SetLiveText(LiveEventText, string.Empty);
        Announce.SetLiveText(LiveEventText, $"Half time. {r.HomeTeam} {r.HomeGoals}, {r.AwayTeam} {r.AwayGoals}. Opening the substitutions screen.");

        // Hand control to the dedicated halftime substitutions screen. We regain
        // control through the callback once the user confirms their changes.
        var substitutionsView = new HalftimeSubstitutionsView(_services, _firstHalfResult, OnHalftimeSubstitutionsConfirmed);
        _services.Navigation.Navigate(substitutionsView, true);
    }

    private async void OnHalftimeSubstitutionsConfirmed(List<HalftimeSubstitution> subs)
    {
        // The phase moves to SecondHalfLive before the request. If the request fails, Skip stays
        // visible but does nothing because no timer exists.
        _phase = Phase.SecondHalfLive;
        UpdateButtons();
        Announce.SetLiveText(StatusText, "Second half in progress...");

        try
        {
            _matchResult = await _services.Backend.InvokeAsync<PlayMatchDayResponse>("playSecondHalf", new PlaySecondHalfRequest { Substitutions = subs });
            // The dashboard is refreshed from the result before commentary starts, so IsOurs and
            // later screens read the post-match club.
            _services.Session.ActiveDashboard = _matchResult.Dashboard;

            var match = _matchResult.Match;
            FixtureText.Text = $"{match.HomeTeam}  vs  {match.AwayTeam}  –  Second Half";
            VenueText.Text = $"{match.Competition}  |  {match.Stage}  |  {match.Venue}";
            Announce.SetLiveText(StatusText, "Second half in progress. Events will appear as they happen. Press Skip to Full Result at any time.");

            // Re-starting ContentList with an empty _revealedEvents and the
            // fresh 2H batch is what clears the first half's events off
            // screen - intentional.
            var events = match.Events.Where(ev => ev.Minute >= 46).ToList();
            if (events.Count == 0)
                events.Add(new MatchEventItem { Commentary = "No notable second half events." });

            Crowd.StartBed(CrowdSize());
            Crowd.Play(Crowd.Whistle); // second half restarts with a whistle
            StartLiveCommentary(events, FinishSecondHalfCommentary);
        }
        catch (Exception ex)
        {
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private void FinishSecondHalfCommentary()
    {
        // Full time: whistle, and the crowd's verdict on a win or a loss.
        Crowd.StopBed();
        Crowd.Play(Crowd.Whistle);
        var m = _matchResult?.Match;
        if (m != null)
        {
            // When the home side is not recognised as ours, we are taken to be away. That includes
            // a blank club name. A draw plays neither applause nor groan.
            int ourGoals = IsOurs(m.HomeTeam) ? m.HomeGoals : m.AwayGoals;
            int theirGoals = IsOurs(m.HomeTeam) ? m.AwayGoals : m.HomeGoals;
            if (ourGoals > theirGoals) Crowd.Play(Crowd.Applause);
            else if (ourGoals < theirGoals) Crowd.Play(Crowd.Groan);
        }

        _phase = Phase.YourResult;
        UpdateButtons();
        ShowYourResult();
    }

    private void SkipLiveButton_Click(object sender, RoutedEventArgs e)
    {
        if (_liveTimer == null) return; // the second half's events have not arrived yet
        _liveTimer?.Stop();
        _liveTimer = null;

        // Dump all remaining events into the revealed list
        foreach (var item in _pendingEvents)
            _revealedEvents.Add(item.Summary);

        _pendingEvents.Clear();

        // The current phase decides where Skip lands: the halftime substitutions screen or the
        // full result.
        if (_phase == Phase.FirstHalfLive)
            PauseForHalftime();
        else
            FinishSecondHalfCommentary();
    }

    private void ShowYourResult()
    {
        if (_matchResult == null) return;
        ContentList.Visibility = Visibility.Visible;

        var match = _matchResult.Match;
        FixtureText.Text = $"Full Time:  {match.ScoreLine}";
        // A StoppageTime of 4 gives "94 minutes played (90+4)". Zero or less adds nothing.
        string extraText = match.StoppageTime > 0
            ? $"  |  {90 + match.StoppageTime} minutes played (90+{match.StoppageTime})"
            : string.Empty;
        VenueText.Text = $"{match.Competition}  |  {match.Venue}  |  Attendance: {match.Attendance}{extraText}";

        var eventDescriptions = match.Events.Count > 0
            ? match.Events.Select(ev => ev.Summary).ToList()
            : new List<string> { "No notable events in this match." };

        ContentList.ItemsSource = eventDescriptions;
        Announce.SetLiveText(LiveEventText, string.Empty); // clear before announcing result
        Announce.SetLiveText(LiveEventText, $"Full time: {match.ScoreLine}. Press Continue to see other results.");
        Announce.SetLiveText(StatusText, "Match complete. Press Continue to see other results.");

        ListHelpers.SelectAndFocusIndex(ContentList, 0);
    }

    private void ShowOtherResults()
    {
        if (_matchResult == null) return;
        Announce.SetLiveText(LiveEventText, string.Empty);
        FixtureText.Text = "Other Results This Week";
        VenueText.Text = string.Empty;

        var items = _matchResult.OtherResults.Count > 0
            ? _matchResult.OtherResults.ToList()
            : new List<string> { "No other results this week." };

        ContentList.ItemsSource = items;
        Announce.SetLiveText(StatusText, "Press Continue to return to the home screen.");
        ListHelpers.SelectAndFocusIndex(ContentList, 0);
    }

    private void ShowCupDraw()
    {
        if (_matchResult == null) return;
        FixtureText.Text = "Cup Draw Update";
        VenueText.Text = string.Empty;

        // The list is flat: each draw's name line is followed by its fixtures. For example, one
        // draw with 2 fixtures gives 3 entries.
        var items = new List<string>();
        foreach (var draw in _matchResult.CupDraws)
        {
            items.Add($"{draw.Name}:");
            items.AddRange(draw.Draw);
        }
        if (items.Count == 0) items.Add("No cup draw updates this week.");

        ContentList.ItemsSource = items;

        // Find the entry that mentions the player's club so it is what gets
        // announced on load. Falls back to the first entry when the club is
        // not in this round's draw.
        string? playerClubName = _matchResult.Dashboard.Club.Name;
        int lead = 0;
        bool foundClub = false;
        if (!string.IsNullOrEmpty(playerClubName))
        {
            int idx = items.FindIndex(item =>
                !string.IsNullOrEmpty(item)
                && item.Contains(playerClubName, StringComparison.OrdinalIgnoreCase));
            if (idx >= 0) { lead = idx; foundClub = true; }
        }

        // items[lead] is always valid here because items is never empty after the fallback above.
        Announce.SetLiveText(StatusText, foundClub
            ? $"Cup draw. {items[lead]}. Press Continue to see other results."
            : "Cup draw. Your club is not in this round. Press Continue to see other results.");

        ListHelpers.SelectAndFocusIndex(ContentList, lead);
    }

    private void ContinueButton_Click(object sender, RoutedEventArgs e)
    {
        // The flow is YourResult, then CupDraw (only when draws exist), then OtherResults, then
        // Done. Continue does nothing in any other phase.
        switch (_phase)
        {
            case Phase.YourResult:
                // Cup draws this week get their own page first; otherwise
                // straight to other results.
                if (_matchResult?.CupDraws?.Count > 0)
                {
                    _phase = Phase.CupDraw;
                    UpdateButtons();
                    ShowCupDraw();
                }
                else
                {
                    _phase = Phase.OtherResults;
                    UpdateButtons();
                    ShowOtherResults();
                }
                break;
            case Phase.CupDraw:
                _phase = Phase.OtherResults;
                UpdateButtons();
                ShowOtherResults();
                break;
            case Phase.OtherResults:
                _phase = Phase.Done;
                // ResetAndNavigate replaces the stack, so Back cannot return to a finished match.
                _services.Navigation.ResetAndNavigate(new MainGameMenuView(_services));
                break;
        }
    }

    private void UpdateButtons()
    {
        switch (_phase)
        {
            case Phase.PreMatch:
                KickOffButton.Visibility = Visibility.Visible;
                KickOffButton.IsEnabled = true;
                ContinueButton.Visibility = Visibility.Collapsed;
                SkipLiveButton.Visibility = Visibility.Collapsed;
                break;
            case Phase.FirstHalfLive:
            case Phase.SecondHalfLive:
                KickOffButton.Visibility = Visibility.Collapsed;
                ContinueButton.Visibility = Visibility.Collapsed;
                SkipLiveButton.Visibility = Visibility.Visible;
                SkipLiveButton.Content = _phase == Phase.FirstHalfLive ? "Skip to Half Time" : "Skip to Full Result";
                break;
            case Phase.YourResult:
            case Phase.CupDraw:
            case Phase.OtherResults:
                KickOffButton.Visibility = Visibility.Collapsed;
                ContinueButton.Visibility = Visibility.Visible;
                SkipLiveButton.Visibility = Visibility.Collapsed;
                break;
        }
    }

    private void ContentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        // Commentary and crowd audio are stopped before leaving so neither carries on while this
        // view is off screen.
        _liveTimer?.Stop();
        Crowd.StopBed();
        _services.Navigation.GoBack();
    }
}
