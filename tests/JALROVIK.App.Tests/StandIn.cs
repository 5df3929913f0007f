using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace JALROVIK.App.Tests;

/// <summary>Starts one of the stubs/ stand-ins on 127.0.0.1 at a free port, and ends it.</summary>
public sealed class StandIn : IDisposable
{
    private readonly Process _process;

    public StandIn(string script)
    {
        Port = FreePort();
        _process = Process.Start(new ProcessStartInfo("python3")
        {
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "stubs", script), Port.ToString() },
            RedirectStandardOutput = true,
            UseShellExecute = false,
        })!;
        // Blocks until the stub prints its first line, so no test connects before the port is
        // bound. A stub that exits without printing gives null and fails here.
        if (_process.StandardOutput.ReadLine()?.Contains("listening") != true)
            throw new InvalidOperationException(script + " did not start.");
    }

    public int Port { get; }

    /// <summary>A port on 127.0.0.1 that nothing listens on.</summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // The listener is stopped so the stub can bind the same number. The port is only known to
        // be free at this moment.
        listener.Stop();
        return port;
    }

    /// <summary>How many of this process's descriptors are of a kind ("pipe:", "socket:"), as Linux names them.</summary>
    public static int OpenDescriptors(string kind)
        => new DirectoryInfo("/proc/self/fd").GetFileSystemInfos().Count(f => f.LinkTarget?.StartsWith(kind) == true);

    public void Dispose()
    {
        // Disposing the Process object alone would leave the stub running, so it is killed first.
        _process.Kill();
        _process.Dispose();
    }
}
