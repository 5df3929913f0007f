namespace JALROVIK.App.Services;

public sealed class MultiplayerMatchEvent
{
    public int Minute { get; set; }
    public string Type { get; set; } = string.Empty;
    public string Team { get; set; } = string.Empty;
    public string Player { get; set; } = string.Empty;
    public string Assist { get; set; } = string.Empty;
    public string Commentary { get; set; } = string.Empty;
}

public sealed class MultiplayerMatchResult
{
    public string HomeClub { get; set; } = string.Empty;
    public string AwayClub { get; set; } = string.Empty;
    public int HomeGoals { get; set; }
    public int AwayGoals { get; set; }
    public List<MultiplayerMatchEvent> Events { get; set; } = new();
}

/// <summary>
/// Plays a multiplayer match on the host's machine: a random result told as minute-by-minute
/// events, from kick-off through half time to full time. The guest is sent the same events.
/// </summary>
public sealed class MultiplayerMatchEngine
{
    private static readonly string[] FirstNames = { "James", "Luca", "Mateo", "Noah", "Kofi", "Erik", "Rui", "Sami", "Tom", "Ivan" };
    private static readonly string[] LastNames = { "Walker", "Rossi", "Silva", "Berg", "Mensah", "Novak", "Costa", "Larsen", "Hughes", "Duarte" };

    private readonly Random _random = new();

    public MultiplayerMatchResult GenerateMatch(string homeClub, string awayClub)
    {
        // Goal counts are drawn first, and exactly one goal event is then made per goal, so the
        // events always add up to the score.
        var result = new MultiplayerMatchResult
        {
            HomeClub = homeClub,
            AwayClub = awayClub,
            // The home side is a little more likely to score.
            HomeGoals = Goals(1.5),
            AwayGoals = Goals(1.1),
        };

        var events = new List<MultiplayerMatchEvent>();
        for (int i = 0; i < result.HomeGoals; i++) events.Add(Goal(homeClub));
        for (int i = 0; i < result.AwayGoals; i++) events.Add(Goal(awayClub));
        // Next's upper bound is exclusive: 4 to 8 chances, 0 to 4 bookings, and a red card one
        // match in 8.
        for (int i = _random.Next(4, 9); i > 0; i--)
        {
            var team = Team(homeClub, awayClub);
            var player = Name();
            events.Add(Event("chance", team, player, $"{player} goes close for {team}, but it is wide."));
        }
        for (int i = _random.Next(0, 5); i > 0; i--)
        {
            var team = Team(homeClub, awayClub);
            var player = Name();
            events.Add(Event("yellow_card", team, player, $"{player} of {team} is booked."));
        }
        if (_random.Next(8) == 0)
        {
            var team = Team(homeClub, awayClub);
            var player = Name();
            events.Add(Event("red_card", team, player, $"{player} of {team} is sent off!"));
        }
        // Half time goes in before sorting, so it falls between minute 44 and minute 46.
        events.Add(new MultiplayerMatchEvent { Minute = 45, Type = "halftime", Commentary = "Half time." });

        result.Events.Add(new MultiplayerMatchEvent { Minute = 0, Type = "kickoff", Commentary = $"{homeClub} get us under way against {awayClub}." });
        // OrderBy is stable, so events in the same minute keep their insertion order, goals first.
        result.Events.AddRange(events.OrderBy(e => e.Minute));
        // Kick-off and full time sit outside the sort, so they always open and close the list.
        result.Events.Add(new MultiplayerMatchEvent { Minute = 90, Type = "fulltime", Commentary = "The referee blows for full time." });
        return result;
    }

    // Poisson-distributed goals around the given average.
    private int Goals(double average)
    {
        int goals = 0;
        // Uniform draws are multiplied until the product drops to e^-average or below; the number
        // of draws before that is the goal count. For 1.5 the limit is about 0.223.
        for (double p = _random.NextDouble(), limit = Math.Exp(-average); p > limit; p *= _random.NextDouble()) goals++;
        return goals;
    }

    private MultiplayerMatchEvent Goal(string team)
    {
        var scorer = Name();
        var assist = Name();
        return new MultiplayerMatchEvent
        {
            Minute = Minute(), Type = "goal", Team = team, Player = scorer, Assist = assist,
            Commentary = $"{scorer} scores for {team}, set up by {assist}.",
        };
    }

    private MultiplayerMatchEvent Event(string type, string team, string player, string commentary)
        => new() { Minute = Minute(), Type = type, Team = team, Player = player, Commentary = commentary };

    // Any minute of play but 45, which belongs to the half-time whistle.
    private int Minute()
    {
        // Next(1, 89) gives 1 to 88. Values from 45 up move one higher, so minutes run 1–44 and
        // 46–89, and 45 and 90 never appear.
        var minute = _random.Next(1, 89);
        return minute >= 45 ? minute + 1 : minute;
    }

    private string Team(string home, string away) => _random.Next(2) == 0 ? home : away;

    /// <summary>
    /// First and last names are drawn separately, so a scorer and the assist can come out with the
    /// same name.
    /// </summary>
    private string Name() => $"{FirstNames[_random.Next(FirstNames.Length)]} {LastNames[_random.Next(LastNames.Length)]}";
}
