/*
 * Checks the offline match generator, then the online room flow between two MultiplayerService
 * clients through a relay process started per test. The clients are event-driven: the test awaits
 * each action, then polls for the event the relay's reply produces. The order is host creates,
 * guest joins, both see room_ready, then the host sends the start and the result. The last test
 * aims at a port nothing listens on and counts this process's open sockets, so a failed connect
 * must not leave one behind.
 */
using System.Net.Sockets;
using JALROVIK.App.Services;
using Xunit;

namespace JALROVIK.App.Tests;

public sealed class MultiplayerTests
{
    [Fact]
    public void Generated_matches_keep_the_rules_the_view_relies_on()
    {
        var engine = new MultiplayerMatchEngine();
        // Generation is random, so 300 runs give the invariants many chances to fail.
        for (var i = 0; i < 300; i++)
        {
            var match = engine.GenerateMatch("Home FC", "Away FC");
            var events = match.Events;
            Assert.Equal("kickoff", events[0].Type);
            Assert.Equal("fulltime", events[^1].Type);
            Assert.Single(events, e => e.Type == "halftime");
            // Order() sorts the minutes, and the sorted sequence equals the original only if the
            // events are already in non-decreasing minute order.
            Assert.Equal(events.Select(e => e.Minute).Order(), events.Select(e => e.Minute));
            Assert.Equal(match.HomeGoals, events.Count(e => e.Type == "goal" && e.Team == "Home FC"));
            Assert.Equal(match.AwayGoals, events.Count(e => e.Type == "goal" && e.Team == "Away FC"));
            Assert.All(events, e => Assert.NotEmpty(e.Commentary));
        }
    }

    /// <summary>
    /// Events of other types are skipped at once. Only a null poll, meaning nothing is queued,
    /// waits 50 ms, so an empty queue gives up after about 5 seconds.
    /// </summary>
    private static async Task<MultiplayerEvent> NextAsync(MultiplayerService client, string type)
    {
        for (var i = 0; i < 100; i++)
        {
            var ev = client.PollEvent();
            if (ev?.Type == type) return ev;
            if (ev is null) await Task.Delay(50);
        }
        throw new TimeoutException("No " + type + " event.");
    }

    [Fact]
    public async Task Host_and_guest_meet_in_a_room_and_the_guest_gets_the_match()
    {
        using var relay = new StandIn("relay.py");
        Environment.SetEnvironmentVariable("JALROVIK_RELAY", $"127.0.0.1:{relay.Port}");
        var host = new MultiplayerService();
        var guest = new MultiplayerService();

        await host.CreateRoomAsync("Host United", "England");
        await NextAsync(host, "room_created");
        Assert.Equal("host", host.Role);
        // The guest joins with the code the host received along with room_created.
        await guest.JoinRoomAsync(host.RoomCode!, "Guest City", "Spain");
        await NextAsync(guest, "room_joined");
        await NextAsync(host, "room_ready");
        await NextAsync(guest, "room_ready");
        Assert.Equal("Guest City", host.OpponentClub);
        Assert.Equal("Host United", guest.OpponentClub);
        Assert.True(host.RoomReady && guest.RoomReady);

        await host.StartMatchAsync(new { host_club = "Host United", guest_club = "Guest City" });
        // The guest reads these 2 and 1 back under home_score and away_score, and the events array
        // arrives intact.
        await host.SendMatchResultAsync(2, 1, new { host_club = "Host United", guest_club = "Guest City", events = new[] { new { m = 0, t = "kickoff" } } });
        await NextAsync(guest, "start_match");
        var result = await NextAsync(guest, "match_result");
        Assert.Equal(2, (int)result.Payload["home_score"]!);
        Assert.Equal(1, (int)result.Payload["away_score"]!);
        Assert.Equal("kickoff", (string)result.Payload["events"]![0]!["t"]!);

        guest.Disconnect();
        // When the guest disconnects, the relay tells the host, which clears RoomReady.
        await NextAsync(host, "peer_left");
        Assert.False(host.RoomReady);
        Assert.False(guest.IsConnected);
        host.Disconnect();
    }

    [Fact]
    public async Task Joining_an_unknown_room_gives_an_error_event()
    {
        using var relay = new StandIn("relay.py");
        Environment.SetEnvironmentVariable("JALROVIK_RELAY", $"127.0.0.1:{relay.Port}");
        var guest = new MultiplayerService();

        await guest.JoinRoomAsync("NOPE1", "Guest City", "Spain");

        var error = await NextAsync(guest, "error");
        Assert.Equal("Room NOPE1 was not found or is full.", error.Message);
        Assert.Null(guest.RoomCode);
        guest.Disconnect();
    }

    [Fact]
    public async Task A_refused_connection_leaves_no_socket_open()
    {
        // FreePort stops its listener before returning, so every connect to this port is refused.
        Environment.SetEnvironmentVariable("JALROVIK_RELAY", $"127.0.0.1:{StandIn.FreePort()}");
        var before = StandIn.OpenDescriptors("socket:");

        for (var i = 0; i < 40; i++)
            await Assert.ThrowsAnyAsync<SocketException>(() => new MultiplayerService().CreateRoomAsync("Host United", "England"));

        // If each of the 40 attempts left its socket open, the count would rise by at least 40,
        // and a margin under 20 catches that.
        Assert.True(StandIn.OpenDescriptors("socket:") - before < 20);
    }
}
