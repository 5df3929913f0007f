using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JALROVIK.App.Tests;

// The client starts the stand-in from the runtime extracted out of this assembly's resources, as the app does.
[Collection("backend")]
public sealed class BackendHostClientTests
{
    /// <summary>
    /// Takes over the first club of the first English division. The empty packId asks for no
    /// particular pack.
    /// </summary>
    private static async Task<DashboardData> NewCareerAsync(BackendHostClient backend)
    {
        var clubs = await backend.InvokeAsync<ClubsResponse>("getClubs", new { country = "England", packId = "" });
        var club = clubs.Divisions[0].Clubs[0].Name;
        var response = await backend.InvokeAsync<CreateClubResponse>("takeOverClub",
            new TakeOverClubRequest { Country = "England", ClubName = club });
        Assert.Equal(club, response.Dashboard.Club.Name);
        return response.Dashboard;
    }

    [Fact]
    public async Task A_created_club_advances_a_week_and_is_saved_and_loaded_again()
    {
        // Kept outside the using block so a second client, started after the first is disposed,
        // can be checked against it.
        DashboardData after;
        using (var backend = new BackendHostClient())
        {
            var created = await backend.InvokeAsync<CreateClubResponse>("createClub",
                new CreateClubRequest { ClubName = "Test Rovers", Country = "Spain", StadiumName = "Rovers Park" });
            Assert.Equal("Test Rovers", created.Dashboard.Club.Name);
            Assert.Equal("€", created.Dashboard.Club.CurrencySymbol);
            Assert.Equal(1, created.Dashboard.League.Week);

            var advanced = await backend.InvokeAsync<JObject>("advanceWeek");
            after = advanced["dashboard"]!.ToObject<DashboardData>()!;
            Assert.Equal(2, after.League.Week);
            Assert.NotEqual(created.Dashboard.CurrentDate, after.CurrentDate);
            var table = await backend.InvokeAsync<LeagueTableResponse>("getLeagueTable");
            // One week advanced means the player's club has played exactly one match.
            Assert.Equal(1, table.Rows.Single(r => r.IsPlayerClub).Played);

            await backend.InvokeAsync<JObject>("saveGame");
            Assert.True((await backend.InvokeAsync<BootstrapData>("bootstrap")).Menu.HasLocalSave);
        }

        // A fresh client, so the career has to come from the save rather than from the earlier
        // backend.
        using var again = new BackendHostClient();
        var loaded = await again.InvokeAsync<DashboardResponse>("loadCurrentGame");
        Assert.Equal("Test Rovers", loaded.Dashboard.Club.Name);
        Assert.Equal(after.League.Week, loaded.Dashboard.League.Week);
        Assert.Equal(after.Club.Budget, loaded.Dashboard.Club.Budget);
    }

    [Fact]
    public async Task A_season_played_to_its_end_gives_a_summary_and_a_new_season()
    {
        using var backend = new BackendHostClient();
        var dashboard = await NewCareerAsync(backend);

        var firstHalf = await backend.InvokeAsync<PlayFirstHalfResponse>("playFirstHalf");
        Assert.Contains(firstHalf.Events, e => e.Type == "Half Time");
        // The first benched player replaces the last one on the pitch at half time.
        var bench = firstHalf.Squad.First(p => !p.OnPitch);
        var tired = firstHalf.Squad.Last(p => p.OnPitch);
        var result = await backend.InvokeAsync<PlayMatchDayResponse>("playSecondHalf", new PlaySecondHalfRequest
        {
            Substitutions = { new HalftimeSubstitution { PlayerOutId = tired.Id, PlayerInId = bench.Id } },
        });
        Assert.Equal(result.Match.HomeGoals, result.Match.Events.Count(e => e.Type == "Goal" && e.Team == result.Match.HomeTeam));
        // Half the clubs' matches are played per round, minus the player's own. With 20 clubs, 9
        // other results name the league.
        Assert.Equal(dashboard.League.ClubCount / 2 - 1, result.OtherResults.Count(r => r.StartsWith(dashboard.League.Name)));
        // Once the match is played, no fixture remains that week.
        Assert.False((await backend.InvokeAsync<MatchDayResponse>("getMatchDay")).HasFixture);

        while (dashboard.League.Week <= dashboard.League.TotalWeeks)
            dashboard = (await backend.InvokeAsync<JObject>("advanceWeek"))["dashboard"]!.ToObject<DashboardData>()!;

        await backend.InvokeAsync<object>("triggerSeasonEnd");
        var summary = await backend.InvokeAsync<JObject>("getSeasonSummary");
        var table = (JArray)summary["leagueTable"]!;
        Assert.Equal(dashboard.League.ClubCount, table.Count);
        // Each club meets every other twice, so 20 clubs give 38 matches played.
        Assert.Equal((dashboard.League.ClubCount - 1) * 2, table.Single(r => (bool)r["isPlayerClub"]!)["played"]!.Value<int>());

        await backend.InvokeAsync<JObject>("startNewSeason");
        var next = await backend.InvokeAsync<DashboardData>("getDashboard");
        Assert.Equal(1, next.League.Week);
        Assert.Equal("2027/28", next.League.Season);
    }

    [Fact]
    public async Task An_offer_for_a_listed_player_reaches_the_inbox_and_accepting_it_sells_him()
    {
        using var backend = new BackendHostClient();
        await NewCareerAsync(backend);
        var squad = await backend.InvokeAsync<SquadResponse>("getSquad");
        var seller = squad.Players.Last();
        await backend.InvokeAsync<JObject>("listPlayerForSale", new { playerId = seller.Id, askingPrice = 100000, listingType = "sale" });

        InboxMessage? offer = null;
        // An offer may take several weeks to arrive, so up to ten weeks are advanced.
        for (var week = 0; week < 10 && offer is null; week++)
        {
            await backend.InvokeAsync<JObject>("advanceWeek");
            offer = (await backend.InvokeAsync<InboxResponse>("getInbox")).Messages.FirstOrDefault(m => m.ActionRequired);
        }
        Assert.NotNull(offer);

        await backend.InvokeAsync<JObject>("respondToTransferOffer", new { offerId = offer!.Metadata!["offer_id"], accept = true });
        Assert.DoesNotContain((await backend.InvokeAsync<SquadResponse>("getSquad")).Players, p => p.Id == seller.Id);
        // Accepting the same offer twice is refused once the player has gone.
        var again = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            backend.InvokeAsync<JObject>("respondToTransferOffer", new { offerId = offer.Metadata["offer_id"], accept = true }));
        Assert.Equal("That offer is no longer open.", again.Message);

        await backend.InvokeAsync<JObject>("deleteAllInboxMessages");
        Assert.Empty((await backend.InvokeAsync<InboxResponse>("getInbox")).Messages);
    }

    [Fact]
    public async Task A_bid_contract_and_completion_sign_a_market_player()
    {
        using var backend = new BackendHostClient();
        var dashboard = await NewCareerAsync(backend);
        var market = await backend.InvokeAsync<TransferMarketResponse>("getTransferMarket", new { playerType = "Transfer", paymentMax = dashboard.Club.TransferBudget });
        var target = market.Players.First();

        // A bid of 1 is refused, with the asking price returned as the counter-offer.
        var low = await backend.InvokeAsync<JObject>("submitTransferBid", new { playerId = target.PlayerId, amount = 1 });
        Assert.False(low["accepted"]!.Value<bool>());
        Assert.Equal(target.AskingPrice, low["counterOffer"]!.Value<int>());

        await backend.InvokeAsync<JObject>("submitTransferBid", new { playerId = target.PlayerId, amount = target.AskingPrice });
        var terms = await backend.InvokeAsync<JObject>("negotiateContract", new { playerId = target.PlayerId, wage = target.DesiredWage, years = 3, role = "Rotation" });
        Assert.Equal("accepted", terms["outcome"]!.ToString());
        var done = await backend.InvokeAsync<JObject>("finalizeTransfer", new { playerId = target.PlayerId, sellingClubId = target.ClubId });
        Assert.True(done["success"]!.Value<bool>());

        Assert.Contains((await backend.InvokeAsync<SquadResponse>("getSquad")).Players, p => p.Id == target.PlayerId);
        var finance = await backend.InvokeAsync<FinanceResponse>("getFinances");
        Assert.Equal(target.AskingPrice, finance.SeasonTransfers.BoughtSpend);
    }

    [Fact]
    public async Task A_facility_upgrade_and_ticket_price_are_read_back()
    {
        using var backend = new BackendHostClient();
        await NewCareerAsync(backend);
        var before = await backend.InvokeAsync<InfrastructureResponse>("getInfrastructure");

        await backend.InvokeAsync<InfrastructureUpgradeResponse>("upgradeInfrastructure", new { type = "clubShop" });
        await backend.InvokeAsync<object>("setTicketPrice", new { price = 42 });

        var after = await backend.InvokeAsync<InfrastructureResponse>("getInfrastructure");
        Assert.Equal(before.Commercial.ClubShop.NextLevel, after.Commercial.ClubShop.CurrentLevel);
        Assert.Equal(before.Club.Balance - before.Commercial.ClubShop.Cost, after.Club.Balance);
        Assert.Equal(42, after.Club.TicketPrice);
    }

    [Fact]
    public async Task A_refused_request_surfaces_as_the_backends_message()
    {
        using var backend = new BackendHostClient();
        await NewCareerAsync(backend);

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            backend.InvokeAsync<JObject>("getPlayerDetail", new { id = "nobody" }));
        Assert.Equal("No player with id nobody.", error.Message);
        var unknown = await Assert.ThrowsAsync<InvalidOperationException>(() => backend.InvokeAsync<JObject>("noSuchAction"));
        Assert.Contains("noSuchAction", unknown.Message);
    }

    [Fact]
    public async Task A_missing_backend_says_where_it_looked()
    {
        // The folder is moved rather than deleted, and the finally block puts it back for the
        // tests that follow.
        var folder = Path.Combine(RuntimeExtractor.GetRuntimeRoot(), "backend_host");
        var aside = folder + ".aside";
        Directory.Move(folder, aside);
        try
        {
            using var backend = new BackendHostClient();
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => backend.InvokeAsync<JObject>("bootstrap"));
            Assert.StartsWith("Backend not found at " + folder, error.Message);
        }
        finally
        {
            Directory.Move(aside, folder);
        }
    }

    [Fact]
    public async Task Calls_made_while_the_backend_starts_wait_for_it_and_a_backend_that_never_got_ready_is_not_reused()
    {
        // Two calls on a fresh client both wait for the one backend start instead of each starting
        // their own.
        using (var backend = new BackendHostClient())
            await Task.WhenAll(backend.InvokeAsync<BootstrapData>("bootstrap"), backend.InvokeAsync<BootstrapData>("bootstrap"));

        var script = Path.Combine(RuntimeExtractor.GetRuntimeRoot(), "backend_host", "app.py");
        var real = File.ReadAllText(script);
        using var slow = new BackendHostClient();
        // A script that never prints ready makes startup time out.
        File.WriteAllText(script, "import time\ntime.sleep(60)\n");
        try
        {
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => slow.InvokeAsync<JObject>("bootstrap"));
            Assert.StartsWith("Backend host startup timed out.", error.Message);
        }
        finally
        {
            File.WriteAllText(script, real);
        }
        // With the script restored, the same client starts a new backend instead of reusing the
        // one that timed out.
        await slow.InvokeAsync<BootstrapData>("bootstrap");
    }

    [Fact]
    public async Task A_backend_that_exited_is_released_when_the_next_call_starts_it_again()
    {
        var script = Path.Combine(RuntimeExtractor.GetRuntimeRoot(), "backend_host", "app.py");
        var real = File.ReadAllText(script);
        using var backend = new BackendHostClient();
        // This backend reports ready and exits at once, so every later call finds it gone.
        File.WriteAllText(script, "print('ready', flush=True)\n");
        try
        {
            // The first start also opens the runtime's own pipes; the pause lets each backend exit, so every later call starts one again.
            await Assert.ThrowsAnyAsync<Exception>(() => backend.InvokeAsync<JObject>("bootstrap"));
            var before = StandIn.OpenDescriptors("pipe:");
            for (var i = 0; i < 10; i++)
            {
                await Task.Delay(200);
                await Assert.ThrowsAnyAsync<Exception>(() => backend.InvokeAsync<JObject>("bootstrap"));
            }
            // Ten restarts that each leaked two pipes would add 20, so staying under 15 means the
            // pipes of exited backends are closed.
            Assert.True(StandIn.OpenDescriptors("pipe:") - before < 15);
        }
        finally
        {
            File.WriteAllText(script, real);
        }
        await backend.InvokeAsync<BootstrapData>("bootstrap");
    }
}
