/*
 * Wraps the hub's account and cloud-save endpoints, with every instance sharing one static
 * HttpClient. The constructor reloads a token and username from a JSON file in the roaming
 * application-data folder. Register and login replace them and rewrite that file, and Logout
 * clears both. Save calls send nothing unless a token is held, attach it as a Bearer header, and
 * turn error statuses and exceptions into an ok flag plus a message instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.IO;
using System.Threading.Tasks;

namespace JALROVIK.App.Services;

public sealed class CloudService
{
    // Login and cloud saves are handled by the hosted hub service (JALROVIK_HUB_URL points elsewhere).
    private static readonly string CloudBase = Environment.GetEnvironmentVariable("JALROVIK_HUB_URL") ?? "https://game-hub.example/api";
    /// <summary>
    /// Shared by every instance; a request that runs past 15 seconds throws and ends up in the
    /// callers' catch as a connection error.
    /// </summary>
    private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
    private static readonly string TokenPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JALROVIK", "auth_token.json");
    private string? _token;
    private string? _username;

    /// <summary>
    /// True whenever a non-empty token is held, whether loaded from disk or set by a login; nothing
    /// here checks it with the server first.
    /// </summary>
    public bool IsLoggedIn => !string.IsNullOrEmpty(_token);
    public string Username => _username ?? string.Empty;

    public CloudService()
    {
        LoadToken();
    }

    public async Task<(bool ok, string message)> RegisterAsync(string username, string email, string password)
    {
        try
        {
            var body = JsonConvert.SerializeObject(new { username, email, password });
            var resp = await _http.PostAsync($"{CloudBase}/auth/register",
                new StringContent(body, Encoding.UTF8, "application/json"));
            // The body is parsed as JSON before the status is checked, so a non-JSON reply,
            // successful or not, lands in the catch and is reported as a connection error. On
            // success the token and username fields are taken as given, and a missing field
            // becomes null.
            var json = JObject.Parse(await resp.Content.ReadAsStringAsync());
            if (resp.IsSuccessStatusCode)
            {
                _token = json["token"]?.ToString();
                _username = json["username"]?.ToString();
                SaveToken();
                return (true, $"Account created. Welcome, {_username}.");
            }
            return (false, json["error"]?.ToString() ?? "Registration failed.");
        }
        catch (Exception ex) { return (false, $"Connection error: {ex.Message}"); }
    }

    /// <summary>
    /// Same flow as RegisterAsync, sending only username and password; the server's error field,
    /// when present, becomes the failure message.
    /// </summary>
    public async Task<(bool ok, string message)> LoginAsync(string username, string password)
    {
        try
        {
            var body = JsonConvert.SerializeObject(new { username, password });
            var resp = await _http.PostAsync($"{CloudBase}/auth/login",
                new StringContent(body, Encoding.UTF8, "application/json"));
            var json = JObject.Parse(await resp.Content.ReadAsStringAsync());
            if (resp.IsSuccessStatusCode)
            {
                _token = json["token"]?.ToString();
                _username = json["username"]?.ToString();
                SaveToken();
                return (true, $"Logged in as {_username}.");
            }
            return (false, json["error"]?.ToString() ?? "Login failed.");
        }
        catch (Exception ex) { return (false, $"Connection error: {ex.Message}"); }
    }

    public void Logout()
    {
        _token = null;
        _username = null;
        ClearToken();
    }

    /// <summary>
    /// Posts the save text under its name; the reply body is read only when the status is not a
    /// success.
    /// </summary>
    public async Task<(bool ok, string message)> UploadSaveAsync(string saveData, string saveName = "default")
    {
        if (!IsLoggedIn) return (false, "Not logged in. Please log in first.");
        try
        {
            var body = JsonConvert.SerializeObject(new { save_name = saveName, save_data = saveData });
            var req = new HttpRequestMessage(HttpMethod.Post, $"{CloudBase}/saves/upload")
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json")
            };
            req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _token);
            var resp = await _http.SendAsync(req);
            if (resp.IsSuccessStatusCode)
                return (true, $"Save '{saveName}' uploaded to cloud.");
            else
            {
                var json = JObject.Parse(await resp.Content.ReadAsStringAsync());
                // A 401 drops the in-memory token, so later calls return the not-logged-in result
                // without sending a request; the token file is left as it is.
                if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                { _token = null; return (false, "Session expired. Please log in again."); }
                return (false, json["error"]?.ToString() ?? "Upload failed.");
            }
        }
        catch (Exception ex) { return (false, $"Connection error: {ex.Message}"); }
    }

    public async Task<(bool ok, string saveData, string message)> DownloadSaveAsync(string saveName = "default")
    {
        if (!IsLoggedIn) return (false, "", "Not logged in.");
        try
        {
            // The name is URI-escaped, so a save called slot 1 is requested as save_name=slot%201.
            // A success without save_data still returns ok with an empty string.
            var req = new HttpRequestMessage(HttpMethod.Get, $"{CloudBase}/saves/download?save_name={Uri.EscapeDataString(saveName)}");
            req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _token);
            var resp = await _http.SendAsync(req);
            var json = JObject.Parse(await resp.Content.ReadAsStringAsync());
            if (resp.IsSuccessStatusCode)
                return (true, json["save_data"]?.ToString() ?? "", "Save loaded.");
            return (false, "", json["error"]?.ToString() ?? "Download failed.");
        }
        catch (Exception ex) { return (false, "", $"Connection error: {ex.Message}"); }
    }

    /// <summary>
    /// Every failure, from no token to an error status or bad JSON, gives an empty list, so callers
    /// see no difference between no saves and an error.
    /// </summary>
    public async Task<List<CloudSaveInfo>> ListSavesAsync()
    {
        if (!IsLoggedIn) return [];
        try
        {
            var req = new HttpRequestMessage(HttpMethod.Get, $"{CloudBase}/saves/list");
            req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _token);
            var resp = await _http.SendAsync(req);
            if (resp.IsSuccessStatusCode)
            {
                var json = JObject.Parse(await resp.Content.ReadAsStringAsync());
                return json["saves"]?.ToObject<List<CloudSaveInfo>>() ?? [];
            }
        }
        catch { }
        return [];
    }

    public async Task<(bool ok, string message)> DeleteSaveAsync(string saveName)
    {
        if (!IsLoggedIn) return (false, "Not logged in.");
        try
        {
            // The name travels in a JSON body on the DELETE request; the reply body is never read,
            // so every failure status gives the same message.
            var req = new HttpRequestMessage(HttpMethod.Delete, $"{CloudBase}/saves/delete")
            {
                Content = new StringContent(JsonConvert.SerializeObject(new { save_name = saveName }), Encoding.UTF8, "application/json")
            };
            req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _token);
            var resp = await _http.SendAsync(req);
            return resp.IsSuccessStatusCode ? (true, $"Save '{saveName}' deleted.") : (false, "Delete failed.");
        }
        catch (Exception ex) { return (false, $"Connection error: {ex.Message}"); }
    }

    /// <summary>
    /// Any read or parse error is swallowed, leaving both fields null and the service logged out.
    /// </summary>
    private void LoadToken()
    {
        try
        {
            if (File.Exists(TokenPath))
            {
                var json = JObject.Parse(File.ReadAllText(TokenPath));
                _token = json["token"]?.ToString();
                _username = json["username"]?.ToString();
            }
        }
        catch { }
    }

    /// <summary>
    /// Creates the folder first, since it may not exist on the first login; a failed write is
    /// ignored, so the login still holds for this instance but isn't remembered.
    /// </summary>
    private void SaveToken()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(TokenPath)!);
            File.WriteAllText(TokenPath, JsonConvert.SerializeObject(new { token = _token, username = _username }));
        }
        catch { }
    }

    private void ClearToken()
    {
        try { if (File.Exists(TokenPath)) File.Delete(TokenPath); }
        catch { }
    }
}

/// <summary>
/// One entry from the list endpoint, mapped from the save_name and updated_at fields.
/// </summary>
public class CloudSaveInfo
{
    [JsonProperty("save_name")]
    public string SaveName { get; set; } = string.Empty;
    [JsonProperty("updated_at")]
    public string UpdatedAt { get; set; } = string.Empty;
    /// <summary>
    /// A blank UpdatedAt shows just the name, such as default; otherwise the name is followed by
    /// two spaces, a bar, two spaces, Last saved: and UpdatedAt exactly as sent.
    /// </summary>
    public override string ToString() =>
        string.IsNullOrWhiteSpace(UpdatedAt) ? SaveName : $"{SaveName}  |  Last saved: {UpdatedAt}";
}
