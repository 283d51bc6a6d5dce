using System.Reflection;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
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
    public static StandInServer Server { get; } = new();

    public static AppBuilder BuildAvaloniaApp()
    {
        var folder = Directory.CreateTempSubdirectory("zalvimex-ui").FullName;
        Environment.SetEnvironmentVariable("ZALVIMEX_REGISTRY_FILE", Path.Combine(folder, "registry.json"));
        Environment.SetEnvironmentVariable("ZALVIMEX_TOASTS_FILE", Path.Combine(folder, "toasts.jsonl"));
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Server.Dispose();
        Velopack.VelopackApp.Build().Run();

        var registerPlatformServices = typeof(Program).GetMethod("RegisterPlatformServices", BindingFlags.NonPublic | BindingFlags.Static)!;
        App.Options = new AppStartupOptions
        {
            RegisterPlatformServices = (Action<IServiceCollection>)registerPlatformServices.Invoke(null, null)!,
            ConfigurationOverrides = Server.Configuration,
        };

        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}

public class StartTests
{
    [AvaloniaFact]
    public void Start_SignedOut_ShowsLoginView()
    {
        var mainWindowViewModel = WaitForCurrentView();

        var window = new MainWindow { DataContext = mainWindowViewModel };
        window.Show();
        Dispatcher.UIThread.RunJobs();

        Assert.IsType<LoginViewModel>(mainWindowViewModel.CurrentViewModel);
        Assert.Single(window.GetVisualDescendants().OfType<LoginView>());
    }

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
