using Microsoft.UI.Xaml.Controls;
using Windows.Media.Core;
using Windows.Media.Playback;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace JALROVIK.App.Services;

// --------------------------------------------------------------------------
// Crowd — match ambience.
//
// The bed (a crowd murmur, its density matched to the ground) plus the
// one-shots (a goal roar, a sharp "oh" for a near miss) are plain MediaPlayer
// playback.
// --------------------------------------------------------------------------
public static class Crowd
{
    // Where the sounds live: a Sounds folder beside the executable.
    // A missing file means the cue is silently skipped.
    private static string PathFor(string name)
    {
        // Checked on every call, so a sound file added while the app runs is picked up by the next
        // cue.
        var path = Path.Combine(AppContext.BaseDirectory, "Sounds", name + ".m4a");
        return File.Exists(path) ? path : null;
    }

    // A match should sound like a football ground, not a library. These are
    // the cues it should be reaching for.
    public const string BedSmall  = "crowd_bed_small";   // small ground murmur
    public const string BedMedium = "crowd_bed_medium";  // half-full stadium
    public const string BedLarge  = "crowd_bed_large";   // big, full stadium

    public const string Goal1 = "crowd_goal_1";          // goal roar (three takes,
    public const string Goal2 = "crowd_goal_2";          //  picked at random)
    public const string Goal3 = "crowd_goal_3";
    public const string Ooh1  = "crowd_ooh_1";           // near miss
    public const string Ooh2  = "crowd_ooh_2";
    public const string Groan = "crowd_groan";
    public const string Boo   = "crowd_boo";
    public const string Cheer = "crowd_cheer";
    public const string Applause    = "crowd_applause";
    public const string Chant       = "crowd_chant";
    public const string Whistle     = "referee_whistle";

    /// <summary>
    /// Master level in the range 0 to 1; zero or below makes every cue and the bed stay silent.
    /// </summary>
    public static double Volume { get; set; } = 0.35;

    // The bed sits well under the one-shots, or the crowd would be all you hear.
    private const double BedShare = 0.45;

    private static readonly Random Random = new();

    // One player per sound that is in flight, so a goal roar needn't wait for
    // the last one's tail to fade. Kept small — a crowd isn't a synthesiser.
    private static readonly List<MediaPlayer> OneShots = new();
    /// <summary>
    /// Only one bed at a time; _bedName records which cue it holds, so StartBed can tell a change
    /// of ground from a repeat call.
    /// </summary>
    private static MediaPlayer _bed;
    private static string _bedName;

    // ---------------- One-shots ----------------

    public static void Play(string name)
    {
        if (Volume <= 0) return;
        var path = PathFor(name);
        if (path is null) return;

        try
        {
            MediaPlayer player = null;
            lock (OneShots)
            {
                // A player that has finished or been paused is reused rather than adding another.
                foreach (var p in OneShots)
                    if (p.PlaybackSession.PlaybackState == MediaPlaybackState.None ||
                        p.PlaybackSession.PlaybackState == MediaPlaybackState.Paused)
                    { player = p; break; }
                if (player is null)
                {
                    // With four players all busy, a fifth overlapping cue is dropped, not queued.
                    if (OneShots.Count >= 4) return;   // a game, not a wall of sound
                    player = new MediaPlayer { AudioCategory = MediaPlayerAudioCategory.GameEffects };
                    OneShots.Add(player);
                }
            }
            player.Volume = Volume;
            // Setting a new Source replaces whatever the reused player held before.
            player.Source = MediaSource.CreateFromUri(new Uri(path));
            player.Play();
        }
        catch (Exception ex)
        {
            AppLogger.Error($"Could not play {name}.", ex);
        }
    }

    public static void PlayGoal()
    {
        Play(Random.Next(3) switch { 0 => Goal1, 1 => Goal2, _ => Goal3 });
    }

    public static void PlayNearMiss() => Play(Random.Next(2) == 0 ? Ooh1 : Ooh2);

    // ---------------- The bed ----------------

    // Starts the looping crowd bed sized to the ground.
    public static void StartBed(int stadiumCapacity)
    {
        // Example: a capacity of 30,000 gets the medium bed; 45,000 and up gets the large one.
        var name = stadiumCapacity >= 45000 ? BedLarge
                 : stadiumCapacity >= 18000 ? BedMedium
                 : BedSmall;

        if (Volume <= 0) { StopBed(); return; }
        // Same ground already playing: only the level is updated, so the loop carries on without a
        // restart.
        if (_bed is not null && _bedName == name) { _bed.Volume = Volume * BedShare; return; }

        // Any previous bed is stopped before the new one is built.
        StopBed();
        var path = PathFor(name);
        if (path is null) return;
        try
        {
            _bed = new MediaPlayer
            {
                AudioCategory = MediaPlayerAudioCategory.GameMedia,
                IsLoopingEnabled = true,
                Volume = Volume * BedShare,
                Source = MediaSource.CreateFromUri(new Uri(path)),
            };
            _bedName = name;
            _bed.Play();
        }
        catch (Exception ex)
        {
            AppLogger.Error("Could not start the crowd.", ex);
            // Cleared so a failed start leaves no half-built bed for ApplyVolume or StopBed to
            // touch.
            _bed = null;
            _bedName = null;
        }
    }

    public static void StopBed()
    {
        try { _bed?.Pause(); _bed?.Dispose(); }
        catch (Exception ex) { AppLogger.Error("Could not stop the crowd.", ex); }
        // Cleared even if Pause or Dispose threw, so StartBed always builds a fresh player
        // afterwards.
        _bed = null;
        _bedName = null;
    }

    // Apply a new volume to what's already playing.
    public static void ApplyVolume(double volume)
    {
        Volume = Math.Clamp(volume, 0, 1);
        // Raising the volume again does not restart a stopped bed; StartBed has to be called.
        if (Volume <= 0) StopBed();
        else if (_bed is not null) _bed.Volume = Volume * BedShare;
    }

    // Pick the cue that fits the event. `isOurs` tells our goal (roar)
    // from theirs (groan).
    public static void PlayForEvent(string eventType, bool isOurs)
    {
        // Matching is exact and case-sensitive; an unlisted event type plays nothing.
        switch (eventType)
        {
            case "Goal":
            case "Penalty Scored":
                if (isOurs) PlayGoal(); else Play(Groan);
                break;
            case "Own Goal":
                // An own goal with isOurs set gets the groan, and one with isOurs clear gets the
                // roar.
                if (isOurs) Play(Groan); else PlayGoal();
                break;
            case "Penalty Missed":
            case "Shot Saved":
            case "Shot Wide":
                PlayNearMiss();
                break;
            case "Red Card":
                Play(Boo);
                break;
            case "Kick Off":
            case "Half Time":
            case "Full Time":
                Play(Whistle);
                break;
        }
    }
}
