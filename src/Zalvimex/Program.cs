using Avalonia;
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.Authentication;
using Zalvimex.Helpers;
using Zalvimex.Logging.Helpers;
using Zalvimex.Modbus.Serial;
using Zalvimex.Modbus.Shared.Interfaces.Serial;
using Zalvimex.Platform.Windows;
using Zalvimex.Services;
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Velopack;

namespace Zalvimex
{
	public class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			// Holding the handle for all of Main keeps the mutex owned until the app exits;
			// disposing it releases the mutex and stops the pipe listener.
			using var instance = SingleInstance.TryAcquire();
			if (instance is null)
			{
				// Only the later launch reaches here; it pings the resident instance and exits
				// without starting Avalonia.
				SingleInstance.SignalFirstInstance();
				return;
			}

			// Runs before any window or service setup so Velopack install, update and uninstall
			// hooks can act and exit early.
			VelopackApp.Build().Run();

			void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs args)
			{
				var exceptionMessage = "An unhandled exception occurred: " +
									   ((Exception)args.ExceptionObject).Message + "\n" +
									   ((Exception)args.ExceptionObject).StackTrace;

				// ExceptionObject is cast to Exception; a non-Exception object would throw inside
				// this handler.
				LogHelpers.FatalMessage(typeof(Program).Name, exceptionMessage, nameof(Main));
			}

			AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

			App.Options = new AppStartupOptions
			{
				RegisterPlatformServices = RegisterPlatformServices(),
				IsTrayAvailable = InitializePlatform(),
				StartInBackground = args.Contains("--autostart")
			};

			// A second launch (e.g. from the Start Menu) asks the running instance to come
			// to the foreground instead of silently exiting.
			instance.ListenForShowRequests(() =>
			{
				// The callback arrives on the listener's background thread, so the window call is
				// posted to the UI thread.
				Avalonia.Threading.Dispatcher.UIThread.Post(() => (Application.Current as App)?.ShowMainWindow());
			});

			// Build the application...
			BuildAvaloniaApp()
				// ...and start it with a desktop-class lifetime.
				.StartWithClassicDesktopLifetime(args);
		}

		// X11 window class: "zalvimex" in production, "zalvimex-{env}" in other environments.
		private static string LinuxWindowClass
		{
			get
			{
				var env = EnvHelpers.GetCompiledEnv();
				// A missing environment is treated as production, so unset builds get the plain
				// "zalvimex" class.
				return env is null || env == "production"
					? "zalvimex"
					: $"zalvimex-{env}";
			}
		}

		// Avalonia configuration, don't remove; also used by visual designer.
		public static AppBuilder BuildAvaloniaApp()
		{
			return AppBuilder.Configure<App>()
				.UsePlatformDetect()
				.With(new X11PlatformOptions
				{
					OverlayPopups = true,
					WmClass = LinuxWindowClass // WM_CLASS / _NET_WM_NAME for the X11 window
				})
				.WithApplicationFont()
				.LogToTrace();
		}

		private static bool InitializePlatform()
		{
			using var stream = typeof(Program).Assembly.GetManifestResourceStream(
				"Zalvimex.notification.png");

			// The notification icon stream is disposed when this method returns, so it must be
			// consumed during Initialize.
			WindowsPlatform.Initialize(stream);

			UiPlatform.WindowOpened = window =>
			{
				// Round the window's own OS-drawn corners.
				var handle = window.TryGetPlatformHandle();
				// A window with no platform handle keeps its default corners instead of failing.
				if (handle is not null)
				{
					WindowsPlatform.RoundWindowCorners(handle.Handle);
				}
			};

			// The tray is always reported as available here.
			return true;
		}

		private static Action<IServiceCollection> RegisterPlatformServices()
		{
			return services =>
			{
				// Loopback authorization channel for interactive login.
				services.RegisterLoopbackAuthorizationChannel();

				// Real serial transport for the Modbus stack.
				services.AddSingleton<ISerialLinkFactory, SystemSerialLinkFactory>();

				// Registered as a singleton so the weekly timer and the cached update info are
				// shared by every consumer.
				services.AddSingleton<IZalvimexUpdateService, VelopackUpdateService>();

				services.RegisterWindowsPlatform();
			};
		}
	}

	/// <summary>
	/// Ensures only one Zalvimex instance runs per user: a named mutex,
	/// plus a per-user named pipe that wakes the resident instance up when a later launch
	/// notices it and backs off instead of exiting silently.
	/// </summary>
	internal sealed class SingleInstance : IDisposable
	{
		private const string Name = "zalvimex-single-instance";

		private readonly Mutex _mutex;
		private readonly CancellationTokenSource _stop = new();

		private SingleInstance(Mutex mutex)
		{
			_mutex = mutex;
		}

		private static string MutexName =>
			// "Global\" puts the mutex in the shared namespace, so it is named per user, as the pipe
			// is; off Windows a per-user name is used too.
			OperatingSystem.IsWindows()
				? @"Global\" + $"{Name}-{Environment.UserName}"
				: $"{Name}-{Environment.UserName}";

		private static string PipeName => $"zalvimex-show-window-{Environment.UserName}";

		/// <summary>
		/// Returns the handle if this is the first instance, or null if one is already running.
		/// </summary>
		public static SingleInstance TryAcquire()
		{
			// initiallyOwned is true, so the first instance owns the mutex from creation; a later
			// launch gets isFirstInstance false and owns nothing.
			var mutex = new Mutex(true, MutexName, out var isFirstInstance);
			if (isFirstInstance)
			{
				return new SingleInstance(mutex);
			}

			// The non-owning handle is closed at once so a later launch never holds the name open.
			mutex.Dispose();
			return null;
		}

		/// <summary>
		/// Tells the resident instance to surface its window. Never throws: if no instance
		/// answers the exit is still silent.
		/// </summary>
		public static void SignalFirstInstance()
		{
			try
			{
				using var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out);
				// Waits at most 1000 ms; a resident instance that is busy or gone makes this
				// throw, which is swallowed below.
				client.Connect(1000);
				client.WriteByte(1);
			}
			catch (Exception)
			{
				// Unreachable, busy, or timed out: nothing to surface.
			}
		}

		/// <summary>
		/// Resident instance only: calls <paramref name="onShowRequested"/> (on a background
		/// thread — marshal to the UI thread yourself) each time a later launch pings us.
		/// </summary>
		public void ListenForShowRequests(Action onShowRequested)
		{
			_ = Task.Run(async () =>
			{
				while (!_stop.IsCancellationRequested)
				{
					try
					{
						// One server instance at a time, recreated each loop, so pings are handled
						// one after another; CurrentUserOnly keeps other users' processes from
						// connecting.
						await using var server = new NamedPipeServerStream(
							PipeName,
							PipeDirection.In,
							maxNumberOfServerInstances: 1,
							PipeTransmissionMode.Byte,
							PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);

						await server.WaitForConnectionAsync(_stop.Token);
						// A value of -1 means the client closed without writing, which is not
						// treated as a request.
						if (server.ReadByte() >= 0)
						{
							onShowRequested();
						}
					}
					catch (OperationCanceledException)
					{
						// Cancellation from Dispose ends the loop; any other exception type stops
						// the task unobserved.
						break;
					}
					catch (IOException)
					{
						// Transient pipe hiccup; next iteration recreates the server.
					}
				}
			});
		}

		public void Dispose()
		{
			// Cancel before releasing the mutex so the listener stops. ReleaseMutex must run on
			// the thread that acquired it, which here is Main's thread.
			_stop.Cancel();
			_mutex.ReleaseMutex();
			_mutex.Dispose();
		}
	}
}
