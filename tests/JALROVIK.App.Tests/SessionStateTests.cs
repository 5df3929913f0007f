/*
 * Round-trips SessionState through session.json in local application data and checks the ranges
 * Load enforces. The tests share that file and Crowd.Volume, and the session collection keeps them
 * from running in parallel with others in that collection.
 */
using JALROVIK.App.Services;
using Newtonsoft.Json;
using Xunit;

namespace JALROVIK.App.Tests;

[Collection("session")]
public sealed class SessionStateTests
{
    private static readonly string SessionFile = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JALROVIK.Native", "session.json");

    [Fact]
    public void A_saved_session_is_restored_with_its_speed_and_crowd_volume()
    {
        new SessionState { IsAuthenticated = true, Username = "ana", HasLocalSave = true, MatchSpeedSeconds = 3, CrowdVolume = 80 }.Save();

        var restored = new SessionState();
        restored.Load();

        Assert.True(restored.IsAuthenticated);
        Assert.Equal("ana", restored.Username);
        Assert.True(restored.HasLocalSave);
        Assert.Equal(3, restored.MatchSpeedSeconds);
        Assert.Equal(80, restored.CrowdVolume);
        // Load also applies the volume to Crowd on a 0 to 1 scale, so 80 becomes 0.8.
        Assert.Equal(0.8, Crowd.Volume);
    }

    [Fact]
    public void Speeds_and_volumes_out_of_range_are_refused()
    {
        // Writes the file directly with a speed of 7 and a volume of 101. Load keeps the username
        // but puts 22 and 35 in place of those two values.
        File.WriteAllText(SessionFile, JsonConvert.SerializeObject(new { Username = "bo", MatchSpeedSeconds = 7, CrowdVolume = 101 }));

        var restored = new SessionState();
        restored.Load();

        Assert.Equal("bo", restored.Username);
        Assert.Equal(22, restored.MatchSpeedSeconds);
        Assert.Equal(35, restored.CrowdVolume);
    }

    [Fact]
    public void ClearPersisted_forgets_the_session()
    {
        var session = new SessionState { IsGuest = true, Username = "Guest" };
        session.Save();
        // After ClearPersisted, a new instance's Load finds nothing to restore, so IsGuest stays
        // false and Username stays empty.
        session.ClearPersisted();

        var restored = new SessionState();
        restored.Load();
        Assert.False(restored.IsGuest);
        Assert.Equal(string.Empty, restored.Username);
    }
}
