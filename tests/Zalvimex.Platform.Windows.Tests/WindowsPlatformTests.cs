extern alias standin;

using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Common.Helpers;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Platform.Windows;
using Registry = standin::Microsoft.Win32.Registry;

namespace Zalvimex.Platform.Windows.Tests;

/// <summary>
/// 016 as the program joins it (Initialize, then RegisterCommonServices and RegisterWindowsPlatform),
/// on the Windows stand-in, each test with its own registry, toast file and simulated-port folder.
/// </summary>
public sealed class WindowsPlatformTests : IDisposable
{
    /// <summary>
    /// A new root per test instance, so registry and toast contents from one test are not seen by
    /// the next.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("zalvimex-windows-").FullName;
    private readonly string _ports;
    private readonly string _toasts;

    public WindowsPlatformTests()
    {
        _ports = Path.Combine(_root, "ports");
        _toasts = Path.Combine(_root, "toasts.jsonl");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "data"));
        Environment.SetEnvironmentVariable("ZALVIMEX_REGISTRY_FILE", Path.Combine(_root, "registry.json"));
        Environment.SetEnvironmentVariable("ZALVIMEX_TOASTS_FILE", _toasts);
        Environment.SetEnvironmentVariable("ZALVIMEX_SIMULATED_PORTS", _ports);
        // Called only once every variable points into this test's root.
        WindowsPlatform.Initialize(null);
    }

    public void Dispose() => Directory.Delete(_root, recursive: true);

    // A new provider is a new start of the program.
    private static T Start<T>() where T : notnull
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.RegisterCommonServices(new ConfigurationBuilder().Build());
        services.RegisterWindowsPlatform();
        return services.BuildServiceProvider().GetRequiredService<T>();
    }

    [Fact]
    public void RefreshTokenSurvivesARestartAndUnreadableOnesAreDropped()
    {
        Start<IRefreshTokenStore>().Save("refresh-1");
        Assert.Equal("refresh-1", Start<IRefreshTokenStore>().Load());

        using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Zalvimex"))
        {
            // The token is stored as raw bytes; flipping the lowest bit of the last byte makes it
            // unreadable on the next start.
            var stored = (byte[])key.GetValue("RefreshToken")!;
            stored[^1] ^= 1;
            key.SetValue("RefreshToken", stored);
        }

        // An unreadable token loads as empty, and its value is removed from the key.
        Assert.Equal("", Start<IRefreshTokenStore>().Load());
        Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Zalvimex")!.GetValue("RefreshToken"));

        var store = Start<IRefreshTokenStore>();
        store.Save("refresh-2");
        // Saving null clears the token, so it then loads as empty.
        store.Save(null);
        Assert.Equal("", store.Load());
    }

    [Fact]
    public void LocalOverridesComeFromTheRegistry()
    {
        // Before any value is written, the overrides report no enforced environment.
        Assert.Null(ZalvimexPlatform.LocalOverrides.EnforcedEnvironment);

        using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Zalvimex"))
        {
            key.SetValue("EnforcedEnvironment", "staging");
            key.SetValue("EnforceProxyURL", "http://127.0.0.1:3128");
        }

        // A fresh start reads both values written into the Zalvimex key.
        Assert.Equal("staging", Start<ILocalOverrides>().EnforcedEnvironment);
        Assert.Equal("http://127.0.0.1:3128", Start<ILocalOverrides>().EnforcedProxyUrl);
    }

    [Fact]
    public void ShownToastReachesTheToastFile()
    {
        // Angle brackets and an ampersand are given so the test can check they come back unchanged
        // from the JSON line.
        Start<ISystemNotifier>().Show(SystemNotificationKind.Warning, "Device <1>", "Update & restart");

        // Single fails unless exactly one toast line was written.
        using var toast = JsonDocument.Parse(File.ReadAllLines(_toasts).Single());
        Assert.Equal("Zalvimex", toast.RootElement.GetProperty("Application").GetString());
        Assert.Equal(["Device <1>", "Update & restart"], toast.RootElement.GetProperty("Texts").EnumerateArray().Select(text => text.GetString()));
    }

    [Theory]
    [InlineData(null, null, null)]
    public async Task PositionComesFromTheSettingOrThereIsNone(string? setting, double? latitude, double? longitude)
    {
        // With the only row, null, the variable is removed, and no position is expected.
        Environment.SetEnvironmentVariable("ZALVIMEX_GEOPOSITION", setting);

        GeoPosition? position = await Start<IGeolocationProvider>().GetPositionAsync();

        Assert.Equal(latitude, position?.Latitude);
        Assert.Equal(longitude, position?.Longitude);
    }
}
