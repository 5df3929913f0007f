using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace JALROVIK.Setup;

internal sealed class InstallOptions
{
    internal InstallOptions(string folder, bool desktopShortcut, bool startMenuShortcut)
    {
        Folder = folder;
        DesktopShortcut = desktopShortcut;
        StartMenuShortcut = startMenuShortcut;
    }

    internal string Folder { get; }
    internal bool DesktopShortcut { get; }
    internal bool StartMenuShortcut { get; }
}

/// <summary>
/// Unpacks the game carried in the installer (the embedded payload.zip), writes its shortcuts and
/// records the install under the user's uninstall entries. Saved careers live under the local
/// application data folders JALROVIK and JALROVIK.Native and are never touched.
/// </summary>
internal sealed class Installer
{
    internal const string GameExecutable = "JALROVIK.App.exe";
    private const string ShortcutName = "Football Director.url";
    private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\FootballDirector";

    internal static string DefaultInstallDirectory =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Football Director");

    internal static string DesktopDirectory { get; set; } =
        Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

    internal static string StartMenuDirectory { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Start Menu", "Programs");

    /// <summary>Where an earlier install went, or null.</summary>
    internal static string? InstalledDirectory()
    {
        using var key = Registry.CurrentUser.OpenSubKey(UninstallKey);
        return key?.GetValue("InstallLocation") as string;
    }

    /// <summary>Bytes of the game this installer carries, unpacked.</summary>
    internal static long PayloadSize()
    {
        using var zip = OpenPayload();
        return zip.Entries.Sum(e => e.Length);
    }

    private static ZipArchive OpenPayload()
    {
        var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip")
            ?? throw new InvalidOperationException("This installer was built without the game.");
        return new ZipArchive(stream, ZipArchiveMode.Read);
    }

    internal void Install(InstallOptions options, Action<double> progress, CancellationToken token)
    {
        string folder = Path.GetFullPath(options.Folder);
        var created = new List<string>();
        try
        {
            using (var zip = OpenPayload())
            {
                long total = Math.Max(1, zip.Entries.Sum(e => e.Length));
                long done = 0;
                CreateDirectory(folder, created);
                foreach (var entry in zip.Entries)
                {
                    token.ThrowIfCancellationRequested();
                    string target = Path.GetFullPath(Path.Combine(folder, entry.FullName));
                    CreateDirectory(Path.GetDirectoryName(target)!, created);
                    if (entry.FullName.EndsWith("/"))
                    {
                        continue;
                    }
                    if (!File.Exists(target)) created.Add(target);
                    entry.ExtractToFile(target, overwrite: true);
                    done += entry.Length;
                    progress((double)done / total);
                }
            }
            token.ThrowIfCancellationRequested();

            string shortcut = "[InternetShortcut]\r\nURL=file:///" + Path.Combine(folder, GameExecutable).Replace('\\', '/') +
                              "\r\nWorkingDirectory=" + folder + "\r\n";
            if (options.DesktopShortcut)
            {
                WriteShortcut(DesktopDirectory, shortcut);
            }
            if (options.StartMenuShortcut)
            {
                WriteShortcut(StartMenuDirectory, shortcut);
            }

            using var key = Registry.CurrentUser.CreateSubKey(UninstallKey);
            key.SetValue("DisplayName", "Football Director");
            key.SetValue("InstallLocation", folder);
            key.SetValue("UninstallString", $"\"{Assembly.GetExecutingAssembly().Location}\" /uninstall");
        }
        catch (OperationCanceledException)
        {
            // Newest first, so each folder is empty by the time it is removed.
            for (int i = created.Count - 1; i >= 0; i--)
            {
                if (File.Exists(created[i])) File.Delete(created[i]);
                else if (Directory.Exists(created[i])) Directory.Delete(created[i], recursive: true);
            }
            throw;
        }
    }

    private static void CreateDirectory(string directory, List<string> created)
    {
        var missing = new Stack<string>();
        for (string? d = directory; d != null && !Directory.Exists(d); d = Path.GetDirectoryName(d))
        {
            missing.Push(d);
        }
        foreach (string d in missing)
        {
            Directory.CreateDirectory(d);
            created.Add(d);
        }
    }

    private static void WriteShortcut(string directory, string contents)
    {
        Directory.CreateDirectory(directory);
        File.WriteAllText(Path.Combine(directory, ShortcutName), contents);
    }

    /// <summary>
    /// Removes the game's files from the folder (null: the recorded one), the folders they leave
    /// empty, the shortcuts and the install record; nothing else, so never the saved careers.
    /// </summary>
    internal static void Uninstall(string? folder)
    {
        folder = Path.GetFullPath(folder ?? InstalledDirectory() ?? throw new InvalidOperationException("Football Director is not installed."));
        var paths = new HashSet<string> { folder };
        using (var zip = OpenPayload())
        {
            foreach (var entry in zip.Entries)
            {
                for (string p = Path.GetFullPath(Path.Combine(folder, entry.FullName)).TrimEnd('/', '\\'); p.Length > folder.Length; p = Path.GetDirectoryName(p)!)
                {
                    paths.Add(p);
                }
            }
        }
        // Longest first, so a folder's files are gone before the folder is looked at.
        foreach (string path in paths.OrderByDescending(p => p.Length))
        {
            if (File.Exists(path)) File.Delete(path);
            else if (Directory.Exists(path) && !Directory.EnumerateFileSystemEntries(path).Any()) Directory.Delete(path);
        }
        foreach (string directory in new[] { DesktopDirectory, StartMenuDirectory })
        {
            string shortcut = Path.Combine(directory, ShortcutName);
            if (File.Exists(shortcut)) File.Delete(shortcut);
        }
        Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, throwOnMissingSubKey: false);
    }
}
