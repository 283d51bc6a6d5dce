using log4net;
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Logging.Appenders;
using Zalvimex.Logging.Helpers;
using Zalvimex.Tests.Shared;

namespace Zalvimex.Services.Tests;

/// <summary>Logging (019) as App.BuildHost configures it: the log file and the entries streamed to the gateway.</summary>
public class LoggingTests
{
    [Fact]
    public async Task Log_entries_go_to_the_log_file_and_reach_the_gateway_in_a_batch()
    {
        using var server = new StandInServer();
        string logs = Directory.CreateTempSubdirectory().FullName;
        LogHelpers.ConfigureLog4Net(logs);
        // The access token is read through the provider each time it is asked for, so entries use
        // whichever token the host's ITokensManager currently holds.
        using var desktop = Desktop.Start(server, services => services.RegisterLogging(sp => new LogApiAppenderSettings
        {
            EndpointUri = new Uri($"{server.BaseUrl}/api/logentries"),
            AppVersion = "1.0.0",
            Environment = "local",
            InstallationId = "ouid",
            AccessTokenProvider = () => sp.GetRequiredService<ITokensManager>().GetCurrentAccessToken(),
            FlushInterval = TimeSpan.FromSeconds(1)
        }));
        LogHelpers.ConfigureLogger(desktop, true);
        // Set before logging so that every entry carries the user in its JSON, which the batch
        // assert checks.
        LogHelpers.SetGlobalContext(LogHelpers.GlobalContextKeys.USER, "someone");

        for (int i = 0; i < 3; i++)
            LogHelpers.WarningMessage("Tests", $"entry {i}");

        // Waits for the third entry, then keeps only the line that holds it. That same line must
        // also contain the first entry and the global user, which proves the warnings were sent
        // together.
        string batch = (await server.ReceivedAsync("logentries.jsonl", "entry 2")).Split('\n').First(l => l.Contains("entry 2"));
        Assert.Contains("entry 0", batch);
        Assert.Contains("\"user\":\"someone\"", batch);
        string file = LogHelpers.GetLogFileName();
        // Closes the appenders before the file is read, so the last entries are written out; the
        // file name is taken before this call.
        LogManager.Shutdown();
        Assert.Equal(Path.Combine(logs, "Zalvimex.log"), file);
        Assert.Contains("entry 1", File.ReadAllText(file));
    }
}
