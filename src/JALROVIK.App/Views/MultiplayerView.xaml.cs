/*
 * Runs a two-player match screen. The user hosts or joins a room on the multiplayer service, and a
 * UI timer polls that service for events. A match is then played back minute by minute. The host
 * builds the match locally, sends it to the opponent and animates it. The guest rebuilds the same
 * match from the match_result payload and animates it through the same PlayMatchRealTime routine.
 * Three flags are shared across the handlers: they gate the buttons, drop events on the side that
 * built the match, and let disconnect, back or peer loss stop playback. Commentary collects in a
 * StringBuilder and reaches the screen only through FlushCommentary, while announcements go to a
 * separate live text.
 */
using System.Text;
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json.Linq;

namespace JALROVIK.App.Views;

public partial class MultiplayerView : UserControl
{
    private readonly AppServices _services;
    private readonly StringBuilder _commentary = new();
    private readonly DispatcherTimer _pollTimer;
    /// <summary>
    /// Blocks Host, Join and Play while a match is underway. Playback clears it when it ends
    /// normally; peer loss, a lost connection and Disconnect clear it earlier.
    /// </summary>
    private volatile bool _matchInProgress;
    /// <summary>
    /// True while PlayMatchRealTime runs. Clearing it from any handler makes the playback loop stop
    /// at its next check, which is how Disconnect, Back, Unloaded and peer loss cancel a match.
    /// </summary>
    private volatile bool _matchPlaybackRunning;
    /// <summary>
    /// Set on the side that built the match, so any start_match or match_result event polled while
    /// it is set is skipped instead of being played a second time.
    /// </summary>
    private bool _iAmTheGenerator;

    public MultiplayerView(AppServices services)
    {
        InitializeComponent();
        _services = services;
        // Polls every 400 ms, and each tick drains up to 50 queued events.
        _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
        _pollTimer.Tick += PollTimer_Tick;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        var dash = _services.Session.ActiveDashboard;
        if (dash?.Club != null)
        {
            ClubInfoText.Text = $"Your club: {dash.Club.Name} ({dash.Club.Country ?? "Unknown"})";
        }
        else
        {
            ClubInfoText.Text = "Load a game first to use your club, or play as a generic team.";
        }
        UpdateUI();
        // Polling runs only while the view is loaded, because Unloaded and Back both stop the
        // timer.
        _pollTimer.Start();
        RoomCodeTextBox.Focus(FocusState.Programmatic);
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        _pollTimer.Stop();
        // Ends any running playback at its next check instead of letting it keep writing to an
        // unloaded view.
        _matchPlaybackRunning = false;
    }

    private void PollTimer_Tick(object? sender, object? e)
    {
        var mp = _services.Multiplayer;
        bool hadEvent = false;
        // The cap of 50 limits how long one tick holds the UI thread; any events left over are
        // taken on the next tick.
        for (int iterations = 0; iterations < 50; iterations++)
        {
            var ev = mp.PollEvent();
            if (ev == null)
                break;

            hadEvent = true;

            switch (ev.Type)
            {
                case "room_created":
                    AppendLine($"Room created! Code: {mp.RoomCode}");
                    AppendLine("Share this code with your friend.");
                    Announce($"Room created. Your code is {mp.RoomCode}. Share this code with your opponent.");
                    break;
                case "room_joined":
                    AppendLine($"Joined room {mp.RoomCode}. Waiting for opponent...");
                    Announce($"Joined room {mp.RoomCode}. Waiting for opponent to connect.");
                    break;
                case "room_ready":
                    AppendLine("Both players connected!");
                    // Role is compared with "host", and any other value is treated as the guest.
                    if (mp.Role == "host")
                        AppendLine("You are the host. Press Play Match to start!");
                    else
                        AppendLine("Waiting for the host to start the match...");
                    string oppClub = mp.OpponentClub ?? "your opponent";
                    string roleLine = mp.Role == "host"
                        ? "You are the host. Press Play Match to start."
                        : "Waiting for the host to start the match.";
                    Announce($"Both players connected! You are playing against {oppClub}. {roleLine}");
                    break;
                case "peer_left":
                    AppendLine("Your opponent has disconnected.");
                    // Resetting all three flags stops running playback at its next check and lets
                    // UpdateUI re-enable Host and Join when the connection state allows.
                    _matchInProgress = false;
                    _matchPlaybackRunning = false;
                    _iAmTheGenerator = false;
                    Announce("Your opponent has disconnected.");
                    break;
                case "disconnect":
                    AppendLine("Connection to server lost.");
                    _matchInProgress = false;
                    _matchPlaybackRunning = false;
                    _iAmTheGenerator = false;
                    Announce("Connection to server lost.");
                    break;
                case "start_match":
                    // The host has already logged its own start in PlayMatchButton_Click.
                    if (_iAmTheGenerator) break;
                    AppendLine("The host has started the match. Loading...");
                    Announce("The host has started the match. Loading match data.");
                    break;
                case "match_result":
                    // Dropped on the side that generated the match or while a match is already
                    // animating; otherwise the payload is turned into a match and played.
                    if (_iAmTheGenerator || _matchPlaybackRunning) break;
                    HandleMatchDataFromServer(ev.Payload);
                    break;
                case "error":
                    AppendLine($"Error: {ev.Message}");
                    Announce($"Error: {ev.Message}");
                    break;
            }
        }

        // Commentary is redrawn only when an event arrived, but UpdateUI runs on every tick so the
        // status and buttons follow the service state.
        if (hadEvent) FlushCommentary();
        UpdateUI();
    }

    private void UpdateUI()
    {
        var mp = _services.Multiplayer;

        if (mp.IsConnected)
        {
            string roleDesc = mp.Role == "host" ? "Hosting" : "Joined";
            ConnectionText.Text = $"Connected. {roleDesc}. Room: {mp.RoomCode ?? "..."}." + (mp.OpponentClub != null ? $" Opponent: {mp.OpponentClub}." : "");
        }
        else
        {
            ConnectionText.Text = "Not connected.";
        }

        Services.Announce.SetLiveText(StatusText, mp.Status);

        // Fills the room code box, for example after hosting, but only when it is blank, so text
        // the user typed is never overwritten.
        if (!string.IsNullOrEmpty(mp.RoomCode) && string.IsNullOrWhiteSpace(RoomCodeTextBox.Text))
            RoomCodeTextBox.Text = mp.RoomCode;

        // Play is offered only to the host, once the room is ready and no match is being generated
        // or played.
        bool canPlay = mp.RoomReady && mp.Role == "host" && !_matchInProgress && !_matchPlaybackRunning;
        PlayMatchButton.Visibility = canPlay ? Visibility.Visible : Visibility.Collapsed;
        PlayMatchButton.IsEnabled = canPlay;

        // Host and Join also stay usable while connected but still without a room code and with
        // the room not ready.
        bool notConnected = !mp.IsConnected || (mp.RoomCode == null && !mp.RoomReady);
        HostButton.IsEnabled = notConnected && !_matchInProgress;
        JoinButton.IsEnabled = notConnected && !_matchInProgress;
        DisconnectButton.IsEnabled = mp.IsConnected;
    }

    private async void HostButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Disabled before the await to stop repeat clicks; UpdateUI in finally works out the
            // real enabled state again.
            HostButton.IsEnabled = false;
            AppendLine("Connecting to multiplayer server...");
            FlushCommentary();
            // Country falls back to "England" when no club is loaded, and the club name falls back
            // through GetMyClubName.
            await _services.Multiplayer.CreateRoomAsync(GetMyClubName(), _services.Session.ActiveDashboard?.Club?.Country ?? "England");
            // The code itself arrives later through polling, as a room_created event.
            AppendLine("Waiting for room code from server...");
        }
        catch (Exception ex)
        {
            AppendLine($"Could not connect: {ex.Message}");
            AppendLine("Tip: Check your internet connection. The multiplayer relay server must be online.");
        }
        finally
        {
            FlushCommentary();
            UpdateUI();
        }
    }

    private async void JoinButton_Click(object sender, RoutedEventArgs e)
    {
        // Trimmed and upper-cased before it is sent, so a code typed in lower case is sent in
        // upper case.
        string code = RoomCodeTextBox.Text.Trim().ToUpper();
        if (string.IsNullOrWhiteSpace(code))
        {
            Services.Announce.SetLiveText(StatusText, "Enter a room code.");
            RoomCodeTextBox.Focus(FocusState.Programmatic);
            return;
        }

        try
        {
            JoinButton.IsEnabled = false;
            AppendLine($"Connecting to join room {code}...");
            FlushCommentary();
            await _services.Multiplayer.JoinRoomAsync(code, GetMyClubName(), _services.Session.ActiveDashboard?.Club?.Country ?? "England");
            AppendLine($"Waiting for host to confirm room {code}...");
        }
        catch (Exception ex)
        {
            AppendLine($"Could not join: {ex.Message}");
            AppendLine("Tip: Make sure the room code is correct and the host is connected.");
        }
        finally
        {
            FlushCommentary();
            UpdateUI();
        }
    }

    private async void PlayMatchButton_Click(object sender, RoutedEventArgs e)
    {
        // Guards against double clicks and against starting while a received match is still
        // animating.
        if (_matchInProgress || _matchPlaybackRunning) return;
        _matchInProgress = true;
        // Set before any await, so events polled while sending are ignored on this side.
        _iAmTheGenerator = true;
        PlayMatchButton.IsEnabled = false;
        PlayMatchButton.Visibility = Visibility.Collapsed;

        var mp = _services.Multiplayer;
        string homeClub = GetMyClubName();
        string awayClub = mp.OpponentClub ?? "Opponent";

        _commentary.Clear();
        FlushCommentary();
        AppendLine($"Generating: {homeClub} vs {awayClub}...");
        FlushCommentary();

        // The match is built entirely here before anything is sent, so the host still plays it if
        // sending fails, because the catch only logs the error.
        var engine = new MultiplayerMatchEngine();
        var match = engine.GenerateMatch(homeClub, awayClub);

        try
        {
            await mp.StartMatchAsync(new { host_club = homeClub, guest_club = awayClub });
            // Events are sent with short keys (m, t, tm, p, a, c), and HandleMatchDataFromServer
            // reads these first, then the long names.
            var events = match.Events.Select(ev => new
            {
                m = ev.Minute,
                t = ev.Type,
                tm = ev.Team,
                p = ev.Player,
                a = ev.Assist,
                c = ev.Commentary
            }).ToList();
            // The scores go as separate arguments, while the payload carries the club names and
            // the event list.
            await mp.SendMatchResultAsync(match.HomeGoals, match.AwayGoals, new
            {
                host_club = homeClub,
                guest_club = awayClub,
                events = events
            });
            AppendLine("Sent to opponent. Match starting!");
        }
        catch (Exception ex)
        {
            AppendLine($"Could not send to opponent: {ex.Message}");
        }

        FlushCommentary();
        await PlayMatchRealTime(match);
        // Cleared only after playback has finished or been cut short.
        _iAmTheGenerator = false;
    }

    /// <summary>
    /// Shows the score from goal events rather than from HomeGoals or AwayGoals. Each wait is
    /// scaled to the minute gap between events, and the flag is checked again after every wait so a
    /// cancel takes effect quickly.
    /// </summary>
    private async Task PlayMatchRealTime(MultiplayerMatchResult match)
    {
        _matchPlaybackRunning = true;
        ScoreText.Visibility = Visibility.Visible;
        MinuteText.Visibility = Visibility.Visible;

        int hg = 0, ag = 0;
        ScoreText.Text = $"{match.HomeClub}  0 - 0  {match.AwayClub}";
        Announce($"Match started: {match.HomeClub} versus {match.AwayClub}. Kick-off!");

        _commentary.Clear();
        FlushCommentary();
        int lastMin = 0;

        foreach (var ev in match.Events)
        {
            if (!_matchPlaybackRunning) break;

            // For example, a gap of 3 minutes waits 2100 ms, while a gap of 10 is capped at 3500
            // ms. Events in the same minute, or with a lower minute, play with no wait.
            int gap = ev.Minute - lastMin;
            if (gap > 0)
            {
                int delayMs = Math.Min(gap * 700, 3500);
                MinuteText.Text = $"{ev.Minute}'";
                await Task.Delay(delayMs);
            }
            lastMin = ev.Minute;
            // Checked again because a cancel may have happened during the delay.
            if (!_matchPlaybackRunning) break;

            if (ev.Type == "goal")
            {
                // A goal counts for home only when Team equals HomeClub exactly; any other team
                // name counts for away.
                if (ev.Team == match.HomeClub) hg++; else ag++;
                ScoreText.Text = $"{match.HomeClub}  {hg} - {ag}  {match.AwayClub}";
                Announce($"Goal! {ev.Commentary} Score: {match.HomeClub} {hg}, {match.AwayClub} {ag}.");
            }

            string line = ev.Type switch
            {
                "kickoff" => $"KICK OFF!  {ev.Commentary}",
                "halftime" => $"\n--- HALF TIME  {match.HomeClub} {hg} - {ag} {match.AwayClub} ---\n",
                "fulltime" => $"\n--- FULL TIME  {match.HomeClub} {hg} - {ag} {match.AwayClub} ---",
                "goal" => $"{ev.Minute}'  GOAL!  {ev.Commentary}",
                "red_card" => $"{ev.Minute}'  RED CARD!  {ev.Commentary}",
                "yellow_card" => $"{ev.Minute}'  Yellow card.  {ev.Commentary}",
                _ => $"{ev.Minute}'  {ev.Commentary}"
            };

            AppendLine(line);
            FlushCommentary();

            // Adds an extra pause after the event: 2.5 s at half time and 1.8 s after a goal.
            if (ev.Type == "halftime")
            {
                Announce($"Half time. {match.HomeClub} {hg}, {match.AwayClub} {ag}.");
                await Task.Delay(2500);
            }
            else if (ev.Type == "goal")
            {
                await Task.Delay(1800);
            }
        }

        if (!_matchPlaybackRunning) return; // cut short: whoever stopped it has already reset the match

        MinuteText.Text = "Full Time";
        AppendLine("");
        AppendLine($"FINAL:  {match.HomeClub}  {hg} - {ag}  {match.AwayClub}");
        FlushCommentary();

        string finalAnnounce = hg > ag
            ? $"Full time. {match.HomeClub} wins. Final score: {match.HomeClub} {hg}, {match.AwayClub} {ag}."
            : ag > hg
                ? $"Full time. {match.AwayClub} wins. Final score: {match.HomeClub} {hg}, {match.AwayClub} {ag}."
                : $"Full time. It's a draw. Final score: {match.HomeClub} {hg}, {match.AwayClub} {ag}.";
        Announce(finalAnnounce);

        // Only a natural end reaches this point, and clearing both flags brings the Play button
        // back for the host.
        _matchInProgress = false;
        _matchPlaybackRunning = false;
        UpdateUI();
    }

    /// <summary>Guest (non-host) received match data from the server. Animate in real-time.</summary>
    private async void HandleMatchDataFromServer(JObject payload)
    {
        if (_matchPlaybackRunning) return; // already animating

        // Missing club names become Home and Away, and missing scores become 0.
        string home = payload["host_club"]?.ToString() ?? "Home";
        string away = payload["guest_club"]?.ToString() ?? "Away";
        int homeScore = payload["home_score"]?.Value<int>() ?? 0;
        int awayScore = payload["away_score"]?.Value<int>() ?? 0;

        // Parse events if available
        var eventsArray = payload["events"] as JArray;
        if (eventsArray == null || eventsArray.Count == 0)
        {
            // Fallback: no events — show the final score only
            AppendLine($"Match Result: {home} {homeScore} - {awayScore} {away}");
            ScoreText.Text = $"{home}  {homeScore} - {awayScore}  {away}";
            ScoreText.Visibility = Visibility.Visible;
            FlushCommentary();
            return;
        }

        // Animate the events in real time (same as host)
        var events = new List<MultiplayerMatchEvent>();
        foreach (var ev in eventsArray)
        {
            events.Add(new MultiplayerMatchEvent
            {
                Minute = ev["m"]?.Value<int>() ?? ev["minute"]?.Value<int>() ?? 0,
                Type = ev["t"]?.ToString() ?? ev["type"]?.ToString() ?? "",
                Team = ev["tm"]?.ToString() ?? ev["team"]?.ToString() ?? "",
                Player = ev["p"]?.ToString() ?? ev["player"]?.ToString() ?? "",
                Assist = ev["a"]?.ToString() ?? ev["assist"]?.ToString() ?? "",
                Commentary = ev["c"]?.ToString() ?? ev["commentary"]?.ToString() ?? ""
            });
        }

        // The received scores are stored here, but playback shows the score counted from goal
        // events.
        var match = new MultiplayerMatchResult
        {
            HomeClub = home,
            AwayClub = away,
            HomeGoals = homeScore,
            AwayGoals = awayScore,
            Events = events
        };

        // The guest sets this flag itself so Host and Join stay disabled until playback ends.
        _matchInProgress = true;
        AppendLine($"Match starting: {home} vs {away}!");
        FlushCommentary();
        await PlayMatchRealTime(match);
    }

    private void DisconnectButton_Click(object sender, RoutedEventArgs e)
    {
        // Flags are cleared first so a running playback exits at its next check without writing a
        // final score.
        _matchPlaybackRunning = false;
        _matchInProgress = false;
        _iAmTheGenerator = false;
        _services.Multiplayer.Disconnect();
        // The whole log is replaced with a single line.
        _commentary.Clear();
        _commentary.Append("Disconnected.");
        FlushCommentary();
        RoomCodeTextBox.Text = "";
        ScoreText.Visibility = Visibility.Collapsed;
        MinuteText.Visibility = Visibility.Collapsed;
        UpdateUI();
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        // Stops playback and polling before leaving; the connection itself is not closed here.
        _matchPlaybackRunning = false;
        _pollTimer.Stop();
        _services.Navigation.GoBack();
    }

    private string GetMyClubName() => _services.Session.ActiveDashboard?.Club?.Name ?? "My Team";

    private void AppendLine(string text)
    {
        // A newline is added only between entries, so the log never starts with a blank line.
        if (_commentary.Length > 0) _commentary.AppendLine();
        _commentary.Append(text);
        // Past 20000 characters only the last 15000 are kept. For example, 20010 characters drop
        // the oldest 5010, which may cut a line part-way.
        if (_commentary.Length > 20000)
        {
            string t = _commentary.ToString();
            _commentary.Clear();
            _commentary.Append(t[^15000..]);
        }
    }

    private void FlushCommentary()
    {
        Services.Announce.SetLiveText(CommentaryText, _commentary.ToString());
        // Scrolls to the bottom so the newest commentary stays in view.
        LogScroller.ChangeView(null, LogScroller.ScrollableHeight, null);
    }

    private void Announce(string text)
    {
        // Clearing first means that two identical announcements in a row still change the text.
        Services.Announce.SetLiveText(AnnouncerText, string.Empty);
        Services.Announce.SetLiveText(AnnouncerText, text);
    }
}
