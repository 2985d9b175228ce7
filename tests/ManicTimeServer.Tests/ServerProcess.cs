using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ManicTimeServer.Tests;

/// <summary>
/// Runs the real server program (README start command) in a temp folder with its own settings file and a free port.
/// </summary>
public sealed class ServerProcess : IDisposable
{
    private readonly Process _process;
    private readonly StringBuilder _output = new();

    private ServerProcess(string dir, Process process, string url)
    {
        Dir = dir;
        _process = process;
        Url = url;
        Client = new HttpClient { BaseAddress = new Uri(url) };
    }

    public string Dir { get; }

    public string Url { get; }

    public HttpClient Client { get; }

    public string Output { get { lock (_output) return _output.ToString(); } }

    public string Log => File.ReadAllText(Path.Combine(Dir, "Logs", "ManicTimeServer.log"));

    public static string WriteSettings(JObject settings, string? dir = null)
    {
        dir ??= Directory.CreateTempSubdirectory("mts").FullName;
        File.WriteAllText(Path.Combine(dir, "settings.json"), settings.ToString());
        return dir;
    }

    public static ServerProcess Start(JObject settings, params string[] args)
    {
        return StartIn(Prepare(settings), args);
    }

    /// <summary>
    /// A temp folder with a settings file that listens on a free port.
    /// </summary>
    public static string Prepare(JObject settings)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        settings["url"] ??= $"http://127.0.0.1:{port}";
        return WriteSettings(settings);
    }

    public static ServerProcess StartIn(string dir, params string[] args)
    {
        var settings = JObject.Parse(File.ReadAllText(Path.Combine(dir, "settings.json")));
        var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ManicTimeServer.dll"));
        startInfo.ArgumentList.Add("--settings");
        startInfo.ArgumentList.Add(Path.Combine(dir, "settings.json"));
        foreach (var arg in args)
        {
            startInfo.ArgumentList.Add(arg);
        }

        var server = new ServerProcess(dir, new Process { StartInfo = startInfo }, (string)settings["url"]!);
        server._process.OutputDataReceived += (_, e) => { lock (server._output) server._output.AppendLine(e.Data); };
        server._process.ErrorDataReceived += (_, e) => { lock (server._output) server._output.AppendLine(e.Data); };
        server._process.Start();
        server._process.BeginOutputReadLine();
        server._process.BeginErrorReadLine();
        server.WaitFor(o => o.Contains("Listening on") || server._process.HasExited);
        return server;
    }

    public void WaitFor(Func<string, bool> condition)
    {
        var stopwatch = Stopwatch.StartNew();
        while (!condition(Output))
        {
            if (stopwatch.Elapsed > TimeSpan.FromSeconds(60))
            {
                throw new TimeoutException("Server output: " + Output);
            }

            Thread.Sleep(50);
        }
    }

    public bool HasExited => _process.HasExited;

    public int Stop()
    {
        if (!_process.HasExited)
        {
            Process.Start("kill", ["-TERM", _process.Id.ToString()])!.WaitForExit();
            if (!_process.WaitForExit(TimeSpan.FromSeconds(60)))
            {
                _process.Kill();
            }
        }

        _process.WaitForExit();
        return _process.ExitCode;
    }

    public void Dispose()
    {
        Stop();
        Client.Dispose();
        _process.Dispose();
    }
}

public static class ServerProcessExtensions
{
    public static async Task<HttpResponseMessage> PostTokenAsync(this ServerProcess server, string username, string password, string grantType = "password")
    {
        return await server.Client.PostAsync("/api/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = grantType, ["username"] = username, ["password"] = password
        }));
    }

    public static async Task<HttpClient> SignInAsync(this ServerProcess server, string username, string password)
    {
        var response = await server.PostTokenAsync(username, password);
        var token = (string)JObject.Parse(await response.Content.ReadAsStringAsync())["token"]!;
        var client = new HttpClient { BaseAddress = server.Client.BaseAddress };
        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        return client;
    }
}
