using System;
using System.IO;

namespace JALROVIK.App.Services;

/// <summary>
/// Tiny file logger. Writes to jalrovik-native.log in the application's base directory. No external deps.
/// </summary>
public static class AppLogger
{
    private static readonly string LogPath = Path.Combine(AppContext.BaseDirectory, "jalrovik-native.log");

    public static void Info(string message) => Write("INFO", message);
    /// <summary>
    /// The exception, when given, goes on the line after the message.
    /// </summary>
    public static void Error(string message, Exception? ex = null)
        => Write("ERROR", message + (ex != null ? Environment.NewLine + ex : ""));

    private static void Write(string level, string message)
    {
        try
        {
            // Each call opens, appends to and closes the file; timestamps use local time.
            File.AppendAllText(LogPath, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {level}: {message}{Environment.NewLine}");
        }
        catch { /* logging must never throw */ }
    }
}
