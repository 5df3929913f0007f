/*
 * Runs a Python backend as a child process and exchanges line-delimited JSON with it over standard
 * input and output. InvokeAsync first calls EnsureStartedAsync, which finds an interpreter through
 * ResolvePython, starts the script and waits for a ready line. It then writes one request line and
 * reads until a line that looks like JSON. A semaphore serialises starting and a lock serialises
 * each request-reply pair, so only one exchange uses the pipes at a time. A timeout or failed
 * start calls Dispose, which kills the process and clears it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using JALROVIK.App.Models;

namespace JALROVIK.App.Services;

public sealed class BackendHostClient : IDisposable
{
    private readonly string _baseDirectory;
    /// <summary>
    /// Held for a whole write-then-read, so one caller can't read the reply meant for another.
    /// </summary>
    private readonly object _sync = new();
    /// <summary>
    /// Lets only one caller at a time check and start the process, so two concurrent first calls
    /// don't launch two backends.
    /// </summary>
    private readonly SemaphoreSlim _startGate = new(1, 1);
    private Process? _process;
    private StreamWriter? _stdin;
    private StreamReader? _stdout;
    /// <summary>
    /// Collects non-blank stderr lines from the current process; it is reset on each start and
    /// appended to startup and timeout errors.
    /// </summary>
    private string _stderrBuffer = string.Empty;
    private readonly string _runtimeRoot;

    public BackendHostClient()
    {
        _baseDirectory = AppContext.BaseDirectory;
        _runtimeRoot = RuntimeExtractor.GetRuntimeRoot();
    }

    /// <summary>
    /// Prefers the interpreter under the runtime root; otherwise asks py -3, python and python3 in
    /// turn for their version and takes the first that exits with code 0. A candidate that can't be
    /// launched, or is still running after three seconds so that reading ExitCode throws, is
    /// skipped. If none answers, plain python is returned anyway.
    /// </summary>
    private string ResolvePython()
    {
        var embedded = Path.Combine(_runtimeRoot, "python", "python.exe");
        if (File.Exists(embedded))
            return embedded;

        foreach (var cmd in new[] { "py", "python", "python3" })
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = cmd,
                    Arguments = cmd == "py" ? "-3 --version" : "--version",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                using var p = Process.Start(psi);
                p?.WaitForExit(3000);
                if (p is not null && p.ExitCode == 0)
                    return cmd;
            }
            catch
            {
            }
        }
        return "python";
    }

    public async Task EnsureStartedAsync()
    {
        if (_process is { HasExited: false } && _stdin is not null && _stdout is not null)
            return;

        var python = ResolvePython();
        var scriptPath = Path.Combine(_runtimeRoot, "backend_host", "app.pyc");
        if (!File.Exists(scriptPath))
            scriptPath = Path.Combine(_runtimeRoot, "backend_host", "app.py");
        if (!File.Exists(scriptPath))
            throw new InvalidOperationException($"Backend not found at {Path.Combine(_runtimeRoot, "backend_host")} (looked for app.pyc and app.py)");

        // The py launcher needs -3 ahead of the script, as in ResolvePython, so for py the
        // arguments become -3 followed by the quoted script path.
        var arguments = Path.GetFileName(python) == "py"
            ? $"-3 \"{scriptPath}\""
            : $"\"{scriptPath}\"";

        var startInfo = new ProcessStartInfo
        {
            FileName = python,
            Arguments = arguments,
            WorkingDirectory = _runtimeRoot,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8,
        };

        // Tears down any previous process before the new one is assigned to the fields.
        Dispose();
        _stderrBuffer = string.Empty;
        _process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
        _process.ErrorDataReceived += (_, args) =>
        {
            if (!string.IsNullOrWhiteSpace(args.Data))
                _stderrBuffer += args.Data + Environment.NewLine;
        };

        if (!_process.Start())
            throw new InvalidOperationException("Failed to start backend host process.");

        _process.BeginErrorReadLine();
        _stdin = _process.StandardInput;
        _stdout = _process.StandardOutput;

        // The backend's first stdout line must contain ready, in any case, within eight seconds;
        // otherwise it is killed and the error carries whatever stderr has collected.
        var readyTask = _stdout.ReadLineAsync();
        var timeout = Task.Delay(TimeSpan.FromSeconds(8));
        var completed = await Task.WhenAny(readyTask, timeout);
        if (completed != readyTask)
        {
            Dispose();
            throw new InvalidOperationException(("Backend host startup timed out." + Environment.NewLine + _stderrBuffer).Trim());
        }

        var readyLine = await readyTask;
        if (string.IsNullOrWhiteSpace(readyLine) || !readyLine.Contains("ready", StringComparison.OrdinalIgnoreCase))
        {
            Dispose();
            throw new InvalidOperationException(("Backend host failed to start." + Environment.NewLine + _stderrBuffer).Trim());
        }
    }

    public async Task<T> InvokeAsync<T>(string action, object? payload = null) where T : new()
    {
        await _startGate.WaitAsync();
        try
        {
            await EnsureStartedAsync();
        }
        finally
        {
            _startGate.Release();
        }

        // Each request is one JSON line with action, a 32-hex-digit request_id and payload; a null
        // payload is sent as an empty object.
        var requestId = Guid.NewGuid().ToString("N");
        var request = new
        {
            action,
            request_id = requestId,
            payload = payload ?? new { }
        };

        var json = JsonConvert.SerializeObject(request);
        string? line = null;

        // The exchange runs off the caller's thread; a backend that never answers is ended so the next call starts it again.
        var exchange = Task.Run(() =>
        {
            lock (_sync)
            {
                _stdin!.WriteLine(json);
                _stdin.Flush();

                line = _stdout!.ReadLine();
                // Lines that don't start with { or [ after leading spaces are skipped; if the
                // stream ends first, line stays null and the no-response error below is thrown.
                while (line is not null)
                {
                    var trimmed = line.TrimStart();
                    if (trimmed.StartsWith("{") || trimmed.StartsWith("["))
                        break;
                    line = _stdout.ReadLine();
                }
            }
        });
        if (await Task.WhenAny(exchange, Task.Delay(TimeSpan.FromMinutes(2))) != exchange)
        {
            Dispose();
            throw new InvalidOperationException(("Backend host did not answer " + action + "." + Environment.NewLine + _stderrBuffer).Trim());
        }
        // Rethrows any exception the worker hit, such as a write to a closed pipe.
        await exchange;

        if (string.IsNullOrWhiteSpace(line))
        {
            var stderrText = string.IsNullOrWhiteSpace(_stderrBuffer) ? string.Empty : Environment.NewLine + _stderrBuffer.Trim();
            throw new InvalidOperationException($"Backend host returned no response.{stderrText}");
        }

        // The envelope's Ok flag chooses between throwing its Error text and converting Data to T;
        // a missing Data, or one that converts to null, yields new T().
        var envelope = JsonConvert.DeserializeObject<BackendEnvelope<JToken>>(line);
        if (envelope is null)
            throw new InvalidOperationException("Failed to parse backend response.");
        if (!envelope.Ok)
            throw new InvalidOperationException(string.IsNullOrWhiteSpace(envelope.Error) ? "Backend request failed." : envelope.Error);

        if (envelope.Data is null)
            return new T();

        var data = envelope.Data.ToObject<T>();
        return data ?? new T();
    }

    public void Dispose()
    {
        try
        {
            // Teardown errors are swallowed; clearing _process afterwards makes the fast-path
            // check in EnsureStartedAsync fail, so the next call starts a new backend.
            _stdin?.Dispose();
            _stdout?.Dispose();
            if (_process is not null && !_process.HasExited)
                _process.Kill(entireProcessTree: true);
            _process?.Dispose();
        }
        catch
        {
        }
        _process = null;
    }
}
