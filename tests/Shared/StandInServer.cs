// Test fixture: starts the stand-in cloud (stubs/Server, built beside the tests) on a free loopback
// port with a temporary data folder, and kills it on Dispose.
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;

namespace Zalvimex.Tests.Shared;

public sealed class StandInServer : IDisposable
{
    private readonly string[] _arguments;
    private Process? _process;

    /// <param name="arguments">more server options, e.g. "--refuse", "--blacklist", "SN"</param>
    public StandInServer(string user = "tester", params string[] arguments)
    {
        User = user;
        _arguments = arguments;
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        DataDirectory = Directory.CreateTempSubdirectory("zalvimex-server").FullName;
        Start();
    }

    public string User { get; }
    public int Port { get; }
    public string BaseUrl => $"http://127.0.0.1:{Port}";
    public string Authority => BaseUrl + "/oidc";
    public string ClientId => "zalvimex-desktop";
    public string DevicesHubUrl => BaseUrl + "/hubs/devices";
    public string ZalvimexHubUrl => BaseUrl + "/hubs/zalvimex";
    public string DataDirectory { get; }

    /// <summary>The configuration keys the program binds, pointing at this server.</summary>
    public Dictionary<string, string?> Configuration => new()
    {
        ["ServicesSettings:GatewayApiUrl"] = BaseUrl,
        ["AuthenticationSettings:Authority"] = Authority,
        ["AuthenticationSettings:ClientId"] = ClientId,
        ["SignalRSettings:DevicesHubUrl"] = DevicesHubUrl,
        ["SignalRSettings:ZalvimexHubUrl"] = ZalvimexHubUrl,
        ["ZalvimexUpdateSettings:UpdateFeedUrl"] = BaseUrl + "/releases",
    };

    /// <summary>The folder holding Zalvimex.sln, above the test assembly.</summary>
    public static string RepositoryRoot
    {
        get
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (directory != null && !File.Exists(Path.Combine(directory.FullName, "Zalvimex.sln")))
                directory = directory.Parent;
            return directory?.FullName ?? throw new InvalidOperationException("Zalvimex.sln not found above " + AppContext.BaseDirectory);
        }
    }

    /// <summary>Runs an operator route (what the web application does) and returns its answer.</summary>
    public async Task<string> OperatorAsync(HttpMethod method, string path, string? json = null)
    {
        using var client = new HttpClient();
        using var request = new HttpRequestMessage(method, BaseUrl + path);
        if (json != null)
            request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
        using var response = await client.SendAsync(request);
        var body = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"{method} {path}: {(int)response.StatusCode} {body}");
        return body;
    }

    /// <summary>The content of a file the server keeps in its data folder, once it holds <paramref name="text"/>.</summary>
    public async Task<string> ReceivedAsync(string file, string text)
    {
        string path = Path.Combine(DataDirectory, file), content = "";
        for (int i = 0; i < 100 && !content.Contains(text); i++, await Task.Delay(100))
            content = File.Exists(path) ? File.ReadAllText(path) : "";
        Assert.Contains(text, content);
        return content;
    }

    /// <summary>What the desktop reported over the hubs, once <paramref name="until"/> holds.</summary>
    public async Task<JsonNode> HubStateAsync(Func<JsonNode, bool>? until = null)
    {
        var state = JsonNode.Parse(await OperatorAsync(HttpMethod.Get, "/operator/state"))!["hubs"]![User]!;
        for (int i = 0; i < 100 && until?.Invoke(state) == false; i++, await Task.Delay(100))
            state = JsonNode.Parse(await OperatorAsync(HttpMethod.Get, "/operator/state"))!["hubs"]![User]!;
        return state;
    }

    /// <summary>The image the published updates hold: its last byte is not the XOR of the others, which would make it a structured .cln.</summary>
    public static readonly byte[] Firmware = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();

    /// <summary>Publishes an update archive holding <see cref="Firmware"/> as soft.cln; its catalogue link.</summary>
    public async Task<JsonNode> PublishUpdateAsync(string name)
    {
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        using (var entry = archive.CreateEntry("soft.cln").Open())
            entry.Write(Firmware);
        using var client = new HttpClient();
        var response = await client.PostAsync($"{BaseUrl}/operator/updates?name={name}", new ByteArrayContent(zip.ToArray()));
        return JsonNode.Parse(await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync())!;
    }

    /// <summary>Stops the server; Start brings it back on the same port with the same data.</summary>
    public void Stop()
    {
        if (_process is { HasExited: false })
        {
            _process.Kill(true);
            _process.WaitForExit();
        }
        _process?.Dispose();
        _process = null;
    }

    public void Start()
    {
#if DEBUG
        const string configuration = "Debug";
#else
        const string configuration = "Release";
#endif
        var dll = Path.Combine(RepositoryRoot, "stubs", "Server", "bin", configuration, "net10.0", "Server.dll");
        if (!File.Exists(dll))
            throw new FileNotFoundException("Build stubs/Server first", dll);
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var argument in new[] { dll, "--urls", BaseUrl, "--user", User, "--data", DataDirectory }.Concat(_arguments))
            start.ArgumentList.Add(argument);
        var output = new System.Text.StringBuilder();
        _process = Process.Start(start)!;
        _process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        _process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (DateTime.UtcNow < deadline && !_process.HasExited)
        {
            try
            {
                if (client.GetAsync(BaseUrl + "/health").Result.IsSuccessStatusCode)
                    return;
            }
            catch (AggregateException)
            {
            }
            Thread.Sleep(100);
        }
        Stop();
        lock (output)
            throw new InvalidOperationException("The stand-in server did not start: " + output);
    }

    public void Dispose()
    {
        Stop();
        try { Directory.Delete(DataDirectory, true); } catch (IOException) { }
    }
}
