namespace JALROVIK.App.Services;

using System.IO;
using Newtonsoft.Json;
using JALROVIK.App.Models;

/// <summary>
/// Holds login state and match-day preferences for the running app. Only the fields copied into
/// PersistedSession survive a restart; ActiveDashboard, PendingStatusMessage and the transfer
/// snapshot live in memory only.
/// </summary>
public sealed class SessionState
{
    private static readonly string SessionFilePath =
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "JALROVIK.Native",
            "session.json");
    private DashboardData? _activeDashboard;

    public bool IsAuthenticated { get; set; }
    public bool IsGuest { get; set; }
    public string Username { get; set; } = string.Empty;
    public bool HasLocalSave { get; set; }
    public int CloudSaveCount { get; set; }

    // Current dashboard — used by management screens so they reflect the real
    // career state without requiring every child VM to independently reload.
    public DashboardData? ActiveDashboard
    {
        get => _activeDashboard;
        set
        {
            _activeDashboard = value;
            // The club's currency drives every money figure formatted app-side.
            var symbol = value?.Club?.CurrencySymbol;
            // A null or blank symbol leaves the previous global symbol in place, so setting the
            // dashboard to null does not reset money formatting.
            if (!string.IsNullOrWhiteSpace(symbol)) Numbers.DefaultSymbol = symbol!;
        }
    }

    // Status message pending from a root-level action (save, AI tick) that needs
    // to surface on the next dashboard render. Consumed on dashboard entry.
    public string? PendingStatusMessage { get; set; }

    // The transfer market page last shown.
    public List<TransferMarketPlayer> TransferMarketSnapshot { get; set; } = new();

    // Match-day narration speed: 3, 10, 22, or 30 seconds per goal.
    // Persisted to disk; default 22 s.
    public int MatchSpeedSeconds { get; set; } = 22;

    // Match-day crowd volume 0–100. Default 35.
    public int CrowdVolume { get; set; } = 35;

    // Consumed-read: returns the message once, then clears.
    public string? TakePendingStatusMessage()
    {
        var message = PendingStatusMessage;
        PendingStatusMessage = null;
        return message;
    }

    /// <summary>
    /// Best-effort: any exception, such as permissions or a full disk, is swallowed so a failed
    /// save never interrupts the caller. The whole file is rewritten each time.
    /// </summary>
    public void Save()
    {
        try
        {
            var dir = Path.GetDirectoryName(SessionFilePath);
            if (!string.IsNullOrWhiteSpace(dir)) Directory.CreateDirectory(dir);
            var data = new PersistedSession
            {
                IsAuthenticated = IsAuthenticated,
                IsGuest         = IsGuest,
                Username        = Username,
                HasLocalSave    = HasLocalSave,
                CloudSaveCount  = CloudSaveCount,
                MatchSpeedSeconds = MatchSpeedSeconds,
                CrowdVolume       = CrowdVolume,
            };
            var json = JsonConvert.SerializeObject(data, Formatting.Indented);
            File.WriteAllText(SessionFilePath, json);
        }
        catch { /* best-effort */ }
    }

    public void Load()
    {
        try
        {
            if (!File.Exists(SessionFilePath)) return;
            var json = File.ReadAllText(SessionFilePath);
            var data = JsonConvert.DeserializeObject<PersistedSession>(json);
            if (data is null) return;
            IsAuthenticated = data.IsAuthenticated;
            IsGuest         = data.IsGuest;
            Username        = data.Username ?? string.Empty;
            HasLocalSave    = data.HasLocalSave;
            CloudSaveCount  = data.CloudSaveCount;
            // A value outside 3, 10, 22 or 30 is ignored and the current in-memory value is kept.
            if (data.MatchSpeedSeconds is 3 or 10 or 22 or 30) MatchSpeedSeconds = data.MatchSpeedSeconds;
            // An out-of-range volume is ignored the same way, e.g. 140 keeps the current value.
            if (data.CrowdVolume is >= 0 and <= 100) CrowdVolume = data.CrowdVolume;
            // Apply the restored crowd volume to the match-day crowd.
            Crowd.Volume = CrowdVolume / 100.0;
        }
        catch { /* corrupt file — start fresh */ }
    }

    /// <summary>
    /// Resets identity fields only. MatchSpeedSeconds and CrowdVolume stay in memory, but their
    /// file is deleted, so they come back as defaults after a restart unless Save runs again.
    /// </summary>
    public void ClearPersisted()
    {
        IsAuthenticated  = false;
        IsGuest          = false;
        Username         = string.Empty;
        HasLocalSave     = false;
        CloudSaveCount   = 0;
        // Goes through the setter; null leaves Numbers.DefaultSymbol unchanged.
        ActiveDashboard  = null;
        try { if (File.Exists(SessionFilePath)) File.Delete(SessionFilePath); } catch { }
    }

    // Private serialisation shape — not a public model so no C# property-name
    // pollution of the app's data namespaces.
    private sealed class PersistedSession
    {
        public bool   IsAuthenticated  { get; set; }
        public bool   IsGuest          { get; set; }
        public string Username         { get; set; } = string.Empty;
        public bool   HasLocalSave     { get; set; }
        public int    CloudSaveCount   { get; set; }
        /// <summary>
        /// These defaults apply when a key is missing from the file, so Load's range checks still
        /// pass.
        /// </summary>
        public int    MatchSpeedSeconds { get; set; } = 22;
        public int    CrowdVolume       { get; set; } = 35;
    }
}
