using Microsoft.Extensions.Options;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Authentication.Shared.Models.Events;
using Zalvimex.Business.Businesses;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Business.Shared.Models.Event;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Modbus.Shared.Models.Enums;

namespace Zalvimex.Business.Tests;

/// <summary>The program's own jobs: the compatibility gate and the user configuration.</summary>
[Collection(nameof(Desktop))]
public class SessionTests(Desktop desktop)
{
    [Fact]
    public async Task RefusedVersionIsReportedAsACompatibilityError()
    {
        await desktop.Server.OperatorAsync(HttpMethod.Put, "/operator/compatibility", """[{"Action":"Error","Versions":["0.9.0"]}]""");
        ZalvimexCompatibilityCheckEventArgs? error = null;
        desktop.Get<IZalvimexManager>().OnZalvimexCompatibilityError += (_, e) => error = e;

        var response = await desktop.Get<IZalvimexBusiness>().CheckCompatibility(ZalvimexPlatform.SystemInformation.GetSystemDetails(), "0.9.0");

        Assert.Equal("Error", response.Action);
        Assert.Contains("0.9.0", error!.Message);
        Assert.Equal(desktop.Server.BaseUrl + "/web/compatibility", error.MessageLink);
    }

    [Fact]
    public async Task SavedConfigurationIsStoredByTheGatewayAndLoadedAgain()
    {
        var settings = desktop.Get<IOptionsMonitor<UserSettings>>();
        var file = Path.Combine(ZalvimexPlatform.Paths.ConfigDirectory, ConfigurationsBusiness.UserConfigurationFile);
        var business = desktop.Get<IConfigurationsBusiness>();

        Assert.True(await business.SaveUserConfigurationAsync(new UserSettings { GeneralSettings = { Lang = "es-ES" }, Jobs = { ArchiveJobs = true } }));

        await desktop.Server.ReceivedAsync(Path.Combine("users", desktop.Server.User, "configuration.json"), "\"Lang\":\"es-ES\"");
        for (var i = 0; i < 50 && settings.CurrentValue.GeneralSettings.Lang != "es-ES"; i++)
            await Task.Delay(100);
        Assert.True(settings.CurrentValue.Jobs.ArchiveJobs);
        File.Delete(file);
        await business.LoadUserConfigurationAsync();
        Assert.Contains("\"Lang\":\"es-ES\"", File.ReadAllText(file));

        // A save the gateway fails to store is reported, and the local file stays as it was.
        var stored = Path.Combine(desktop.Server.DataDirectory, "users", desktop.Server.User, "configuration.json");
        File.Delete(stored);
        Directory.CreateDirectory(stored);
        try
        {
            Assert.False(await business.SaveUserConfigurationAsync(new UserSettings { GeneralSettings = { Lang = "en-US" } }));
            Assert.Contains("\"Lang\":\"es-ES\"", File.ReadAllText(file));
        }
        finally
        {
            Directory.Delete(stored);
        }
    }
}

/// <summary>A session the server ended, found by a plugged device: a desktop of its own, whose access tokens live 20 s.</summary>
public class EndedSessionTests
{
    [Fact]
    public async Task DeviceSynchronisationAfterTheServerEndedTheSessionFailsAndLogsOut()
    {
        // Under the client's 30 s margin: the device's first gateway call refreshes the token, which the server refuses.
        var desktop = new Desktop(["--access-token-seconds", "20"]);
        try
        {
            await desktop.InitializeAsync();
            var tokens = desktop.Get<ITokensManager>();
            LogoutEventArgs? logout = null;
            tokens.OnLogoutCompleted += (_, e) => logout = e;
            await desktop.Server.OperatorAsync(HttpMethod.Post, "/operator/sessions/revoke");

            using var device = desktop.Plug("DS02END00000001");

            // An error left unhandled by the worker ends the process before its task completes.
            Assert.Equal("Failed to create device configuration in database.", (await desktop.CompletedAsync("DS02END00000001", BackgroundTaskType.SynchronizeDevice)).Error);
            Assert.True(logout!.SessionExpired);
            Assert.False(tokens.HasSession());
        }
        finally
        {
            await desktop.DisposeAsync();
        }
    }
}
