/*
 * Exercises CloudService against a hub process that HubFixture starts once for the whole class and
 * points the service at through JALROVIK_HUB_URL. Each test starts from LoggedOut, then checks
 * accounts, save storage and the messages returned when a call is refused. The login token
 * persists on disk between instances. That is why a new CloudService is already logged in after a
 * login, and why the stale-token test can plant a token by writing the file itself.
 */
using JALROVIK.App.Services;
using Xunit;

namespace JALROVIK.App.Tests;

/// <summary>
/// Shared by every test in CloudServiceTests through IClassFixture, so one hub process serves the
/// class and Dispose ends it after the last test.
/// </summary>
public sealed class HubFixture : IDisposable
{
    public HubFixture()
    {
        Hub = new StandIn("hub.py");
        // CloudService reads the hub's address once, on first use.
        Environment.SetEnvironmentVariable("JALROVIK_HUB_URL", $"http://127.0.0.1:{Hub.Port}/api");
    }

    public StandIn Hub { get; }

    public void Dispose() => Hub.Dispose();
}

public sealed class CloudServiceTests : IClassFixture<HubFixture>
{
    private readonly HubFixture _hub;

    public CloudServiceTests(HubFixture hub) => _hub = hub;

    private static CloudService LoggedOut()
    {
        // A new instance picks up any token an earlier test left on disk, so Logout is needed for
        // every test to begin logged out.
        var cloud = new CloudService();
        cloud.Logout();
        return cloud;
    }

    [Fact]
    public async Task Register_then_log_in_and_keep_the_token()
    {
        var cloud = LoggedOut();
        var (registered, _) = await cloud.RegisterAsync("ana", "ana@example.com", "secret");
        Assert.True(registered);
        cloud.Logout();
        Assert.False(cloud.IsLoggedIn);

        var (ok, message) = await cloud.LoginAsync("ana", "secret");
        Assert.True(ok, message);
        Assert.True(cloud.IsLoggedIn);
        Assert.Equal("ana", cloud.Username);
        Assert.True(new CloudService().IsLoggedIn); // the token is remembered between runs
    }

    [Fact]
    public async Task Saves_upload_list_download_and_delete()
    {
        var cloud = LoggedOut();
        await cloud.RegisterAsync("bo", "bo@example.com", "pw");

        Assert.True((await cloud.UploadSaveAsync("{\"week\":3}", "career")).ok);
        var saves = await cloud.ListSavesAsync();
        Assert.Equal("career", Assert.Single(saves).SaveName);
        Assert.NotEmpty(saves[0].UpdatedAt);
        var (ok, data, _) = await cloud.DownloadSaveAsync("career");
        Assert.True(ok);
        Assert.Equal("{\"week\":3}", data);

        Assert.True((await cloud.DeleteSaveAsync("career")).ok);
        Assert.Empty(await cloud.ListSavesAsync());
        // When no save has that name, the first item is false and the third carries the message.
        var (found, _, missing) = await cloud.DownloadSaveAsync("career");
        Assert.False(found);
        Assert.Equal("No cloud save named 'career'.", missing);
    }

    [Fact]
    public async Task Wrong_password_and_duplicate_account_give_the_hubs_message()
    {
        var cloud = LoggedOut();
        await cloud.RegisterAsync("cy", "cy@example.com", "right");
        cloud.Logout();

        Assert.Equal((false, "Wrong username or password."), await cloud.LoginAsync("cy", "wrong"));
        Assert.Equal((false, "That username is taken."), await cloud.RegisterAsync("cy", "other@example.com", "x"));
        Assert.False(cloud.IsLoggedIn);
    }

    [Fact]
    public async Task Calls_while_logged_out_or_with_an_expired_token_are_refused()
    {
        var cloud = LoggedOut();
        Assert.Equal((false, "Not logged in. Please log in first."), await cloud.UploadSaveAsync("{}"));
        Assert.Equal((false, "", "Not logged in."), await cloud.DownloadSaveAsync());
        Assert.Equal((false, "Not logged in."), await cloud.DeleteSaveAsync("x"));
        Assert.Empty(await cloud.ListSavesAsync());

        // A token the hub does not know, as after the hub forgot the session.
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JALROVIK");
        // The folder must exist before the token file is written; a CloudService built afterwards
        // loads the token and username from it.
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "auth_token.json"), "{\"token\":\"stale\",\"username\":\"dee\"}");
        var stale = new CloudService();
        // The hub does not know this token, so the call is refused with the expired-session
        // message and the service drops its login state.
        Assert.Equal((false, "Session expired. Please log in again."), await stale.UploadSaveAsync("{}"));
        Assert.False(stale.IsLoggedIn);
        // Clears the planted token so it stays out of later tests.
        stale.Logout();
    }
}
