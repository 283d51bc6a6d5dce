/*
 * Starts the program's own App headlessly, once for the whole test assembly, and checks what it
 * shows and says from the start. TestApplication runs before Avalonia builds the App. It points
 * the registry, toasts and browser-log files at a new temporary folder through environment
 * variables, reaches the program's private platform registrations by reflection, and puts them
 * with StandInServer's configuration into App.Options. StartTests polls the App's services until
 * MainWindowViewModel has a current view, then shows a MainWindow on it. SavedLanguageTests saves
 * a Spanish configuration both locally and in the server's user folder, signs in, and compares
 * window text and toast lines with the Spanish resources.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.Business.Businesses;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Tests.Shared;
using Zalvimex.ViewModels;
using Zalvimex.Views;

[assembly: AvaloniaTestApplication(typeof(Zalvimex.UI.Tests.TestApplication))]

namespace Zalvimex.UI.Tests;

/// <summary>
/// The program's App with the program's own platform registrations, headless, against the stand-in
/// server; a fresh registry file, so no refresh token is kept from elsewhere.
/// </summary>
public static class TestApplication
{
    /// <summary>
    /// One server for every test in the assembly, disposed only when the process exits; fixtures
    /// elsewhere read its Configuration, DataDirectory and User.
    /// </summary>
    public static StandInServer Server { get; } = new();

    public static AppBuilder BuildAvaloniaApp()
    {
        // Set before the builder is returned, so the paths are in the environment when the App
        // starts; each run gets its own folder, so nothing saved by an earlier run is found.
        var folder = Directory.CreateTempSubdirectory("zalvimex-ui").FullName;
        Environment.SetEnvironmentVariable("ZALVIMEX_REGISTRY_FILE", Path.Combine(folder, "registry.json"));
        Environment.SetEnvironmentVariable("ZALVIMEX_TOASTS_FILE", Path.Combine(folder, "toasts.jsonl"));
        Environment.SetEnvironmentVariable("ZALVIMEX_BROWSER_LOG", Path.Combine(folder, "browser.log"));
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Server.Dispose();
        Velopack.VelopackApp.Build().Run();

        // RegisterPlatformServices is private and static on Program, so it is reached by
        // reflection and invoked with no arguments; if it is renamed, GetMethod returns null and
        // the Invoke below throws at start.
        var registerPlatformServices = typeof(Program).GetMethod("RegisterPlatformServices", BindingFlags.NonPublic | BindingFlags.Static)!;
        // Assigned before AppBuilder.Configure, so the options are already there when Avalonia
        // constructs App.
        App.Options = new AppStartupOptions
        {
            RegisterPlatformServices = (Action<IServiceCollection>)registerPlatformServices.Invoke(null, null)!,
            ConfigurationOverrides = Server.Configuration,
        };

        // Headless with default options: no display is needed, and windows render only into the
        // visual tree.
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}

public class StartTests
{
    [AvaloniaFact]
    public void Start_SignedOut_ShowsLoginView()
    {
        // The App builds its services and chooses its first view on its own schedule, so the
        // window is created only once a view has been chosen.
        var mainWindowViewModel = WaitForCurrentView();

        var window = new MainWindow { DataContext = mainWindowViewModel };
        window.Show();
        // Drains queued dispatcher work so the view for CurrentViewModel is in the visual tree
        // before it is searched.
        Dispatcher.UIThread.RunJobs();

        Assert.IsType<LoginViewModel>(mainWindowViewModel.CurrentViewModel);
        Assert.Single(window.GetVisualDescendants().OfType<LoginView>());
    }

    /// <summary>
    /// Polls every 50 ms for at most 30 s. It runs dispatcher jobs on each turn because the test
    /// itself holds the UI thread. Services can still be null early on, and the null-conditional
    /// makes that just another turn.
    /// </summary>
    private static MainWindowViewModel WaitForCurrentView()
    {
        var app = (App)Application.Current!;
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (DateTime.UtcNow < deadline)
        {
            Dispatcher.UIThread.RunJobs();
            if (app.Services?.GetService<MainWindowViewModel>() is { CurrentViewModel: not null } viewModel)
                return viewModel;
            Thread.Sleep(50);
        }

        throw new TimeoutException("The program's start did not reach a view");
    }
}

/// <summary>A user whose configuration, saved on this machine and at the gateway, is in Spanish.</summary>
public sealed class SavedSpanishConfiguration : IDisposable
{
    /// <summary>
    /// Only the language is set; the same JSON goes to both places.
    /// </summary>
    private const string Configuration = """{"ZalvimexSettings":{"GeneralSettings":{"Lang":"es-ES"}}}""";
    private readonly string _local = Path.Combine(ZalvimexPlatform.Paths.ConfigDirectory, ConfigurationsBusiness.UserConfigurationFile);
    /// <summary>
    /// The server side lives under the server's data directory, in the folder of the user the
    /// server signs in.
    /// </summary>
    private readonly string _gateway = Path.Combine(TestApplication.Server.DataDirectory, "users", TestApplication.Server.User, "configuration.json");

    public SavedSpanishConfiguration()
    {
        // Creates the user's folder on the server side so the write below can succeed.
        Directory.CreateDirectory(Path.GetDirectoryName(_gateway)!);
        File.WriteAllText(_local, Configuration);
        File.WriteAllText(_gateway, Configuration);
    }

    public void Dispose()
    {
        // Runs after the test class, so later classes start without a saved language.
        File.Delete(_local);
        File.Delete(_gateway);
    }
}

/// <summary>
/// These tests change files shared by the whole process, so they must not run alongside others.
/// </summary>
[CollectionDefinition(nameof(SavedLanguageTests), DisableParallelization = true)]
public sealed class SavedLanguageCollection;

[Collection(nameof(SavedLanguageTests))]
public sealed class SavedLanguageTests(SavedSpanishConfiguration _) : IClassFixture<SavedSpanishConfiguration>
{
    [AvaloniaFact]
    public async Task The_saved_language_is_in_effect_from_the_start_in_the_window_and_the_toasts()
    {
        // Expected texts come from the resources with es-ES, so the test holds whatever the
        // translations say.
        static string Spanish(string key) => Common.Shared.Cultures.Resources.ResourceManager.GetString(key, new CultureInfo("es-ES"))!;
        var toasts = Environment.GetEnvironmentVariable("ZALVIMEX_TOASTS_FILE")!;
        // Signing in is what brings in the saved configuration; the window and the devices view
        // model come back from DevicesScreenTests.
        var (window, _, devices) = await DevicesScreenTests.SignInAsync();
        try
        {
            // A plugged device that finishes synchronising gives both a visible section title and
            // a background-task toast.
            using var device = DevicesScreenTests.Plug("DS02UIL00000002");
            await DevicesScreenTests.WaitSynchronisedAsync(devices, "DS02UIL00000002");

            Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == Spanish("Connected_devices_section_title"));
            // Each toasts-file line is a JSON object whose Texts array holds the toast's strings;
            // any line carrying the Spanish success title passes.
            Assert.Contains(File.ReadLines(toasts), line => JsonNode.Parse(line)!["Texts"]!.AsArray().Any(t => (string?)t == Spanish("AlertUser_BackgroundTaskSuccessTitle")));
        }
        finally
        {
            // Signing out in finally leaves the shared App signed out for the next test, even
            // after a failed assertion.
            await DevicesScreenTests.SignOutAsync(window);
        }
    }
}
