using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JALROVIK.App.Services;

public sealed class MultiplayerEvent
{
    public string Type { get; set; } = string.Empty;
    public JObject Payload { get; set; } = new();
    public string Message { get; set; } = string.Empty;
}

/// <summary>
/// Client of the multiplayer relay: one JSON object per line over TCP. The relay keeps the
/// rooms and passes messages between host and guest; what it sends is queued for PollEvent.
/// Its address is "host:port" from JALROVIK_RELAY, else the hosted relay.
/// </summary>
public sealed class MultiplayerService
{
    private const string DefaultRelay = "relay.game-hub.example:7780";
    private readonly ConcurrentQueue<MultiplayerEvent> _events = new();
    /// <summary>
    /// The client and writer are both null when there is no connection; SendAsync throws then.
    /// </summary>
    private TcpClient? _client;
    private StreamWriter? _writer;

    public bool IsConnected { get; private set; }
    public string? RoomCode { get; private set; }
    public string? Role { get; private set; }
    public string? OpponentClub { get; private set; }
    public bool RoomReady { get; private set; }
    public string Status { get; private set; } = "Not connected.";

    public Task CreateRoomAsync(string club, string country)
        => ConnectAsync("host", new { type = "create_room", club, country });

    public Task JoinRoomAsync(string code, string club, string country)
        => ConnectAsync("guest", new { type = "join_room", code, club, country });

    public Task StartMatchAsync(object payload) => SendAsync(new { type = "start_match", payload });

    public Task SendMatchResultAsync(int homeGoals, int awayGoals, object payload)
    {
        var data = JObject.FromObject(payload);
        // Written over any home_score or away_score keys already in the payload.
        data["home_score"] = homeGoals;
        data["away_score"] = awayGoals;
        return SendAsync(new { type = "match_result", payload = data });
    }

    /// <summary>
    /// Returns null when the queue is empty; the caller polls and nothing is pushed to it.
    /// </summary>
    public MultiplayerEvent? PollEvent() => _events.TryDequeue(out var ev) ? ev : null;

    public void Disconnect()
    {
        // _client is cleared before disposing, so the read loop of the old connection sees it is
        // stale and does not tear down a newer one.
        var client = _client;
        _client = null;
        _writer = null;
        client?.Dispose();
        IsConnected = false;
        RoomCode = null;
        Role = null;
        OpponentClub = null;
        RoomReady = false;
        Status = "Not connected.";
    }

    private async Task ConnectAsync(string role, object hello)
    {
        // Any earlier connection is dropped first, so there is only ever one reader whose messages
        // change the room state.
        Disconnect();
        var address = Environment.GetEnvironmentVariable("JALROVIK_RELAY") ?? DefaultRelay;
        // Split at the last colon. A value without a colon, or with a port that isn't a number,
        // throws here.
        var colon = address.LastIndexOf(':');
        var client = new TcpClient();
        try
        {
            await client.ConnectAsync(address[..colon], int.Parse(address[(colon + 1)..]));
        }
        catch
        {
            // A failed connect leaves every field as Disconnect set it, with no socket left open.
            client.Dispose();
            throw;
        }
        var stream = client.GetStream();
        _client = client;
        // AutoFlush makes each line go out as soon as it is written.
        _writer = new StreamWriter(stream) { AutoFlush = true };
        IsConnected = true;
        Role = role;
        Status = "Connected to the relay.";
        // The reader is handed this client, so it can later tell whether it still owns the
        // connection.
        _ = Task.Run(() => ReadAsync(client, new StreamReader(stream)));
        // The hello goes out only once the reader is running, so the relay's reply is read as soon
        // as it arrives.
        await SendAsync(hello);
    }

    private async Task SendAsync(object message)
    {
        var writer = _writer ?? throw new InvalidOperationException("Not connected.");
        await writer.WriteLineAsync(JsonConvert.SerializeObject(message));
    }

    private async Task ReadAsync(TcpClient client, StreamReader reader)
    {
        try
        {
            string? line;
            while ((line = await reader.ReadLineAsync()) is not null)
            {
                var message = JObject.Parse(line);
                var ev = new MultiplayerEvent
                {
                    Type = message.Value<string>("type") ?? string.Empty,
                    Payload = message["payload"] as JObject ?? new JObject(),
                    Message = message.Value<string>("message") ?? string.Empty,
                };
                // Only the current connection updates the room state; a stale reader's events are
                // still queued.
                if (client == _client) Apply(message, ev);
                _events.Enqueue(ev);
            }
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException or JsonException)
        {
            // Only I/O, disposal and bad-JSON failures are caught; a clean close from the relay
            // ends the loop without an error.
            AppLogger.Error("Multiplayer connection ended", ex);
        }
        // If the connection was replaced or closed on purpose, no disconnect event is raised.
        if (client != _client) return; // Disconnect() was called
        Disconnect();
        // Set after Disconnect, which would otherwise reset it to "Not connected.".
        Status = "Connection to server lost.";
        _events.Enqueue(new MultiplayerEvent { Type = "disconnect" });
    }

    private void Apply(JObject message, MultiplayerEvent ev)
    {
        switch (ev.Type)
        {
            case "room_created":
                RoomCode = message.Value<string>("code");
                Status = $"Room {RoomCode} created. Waiting for an opponent.";
                break;
            case "room_joined":
                RoomCode = message.Value<string>("code");
                Status = $"Joined room {RoomCode}.";
                break;
            case "room_ready":
                RoomReady = true;
                OpponentClub = message.Value<string>("opponent_club");
                Status = $"Playing against {OpponentClub}.";
                break;
            case "peer_left":
                RoomReady = false;
                OpponentClub = null;
                Status = "Your opponent has left.";
                break;
            case "error":
                Status = ev.Message;
                break;
        }
    }
}
