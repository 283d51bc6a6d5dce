using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Common.Shared.Interfaces;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using Velopack;
using Velopack.Sources;

namespace Zalvimex.Services
{
	public class VelopackUpdateService : IZalvimexUpdateService
	{
		private readonly ILogger<VelopackUpdateService> _logger;
		private readonly IProxyClient _proxyClient;
		private Timer _checkUpdateTimer;
		private readonly UpdateManager _updateManager;
		private UpdateInfo _updateInfo;

		public VelopackUpdateService(
			ILogger<VelopackUpdateService> logger,
			IProxyClient proxyClient,
			IOptionsMonitor<ZalvimexUpdateSettings> settings)
		{
			_logger = logger;
			_proxyClient = proxyClient;
			var downloader = new ExtendedHttpClientFileDownloader(_proxyClient);
			// The feed URL is read once here; later changes to the monitored settings do not reach
			// this manager.
			var source = new SimpleWebSource(settings.CurrentValue.UpdateFeedUrl, downloader);
			_updateManager = new UpdateManager(source);

			// 7 days is 604,800,000 ms, within the timer's interval limit.
			_checkUpdateTimer = new Timer(TimeSpan.FromDays(7).TotalMilliseconds);
			_checkUpdateTimer.Elapsed += OnTimedEvent;
			// AutoReset repeats the check every 7 days until Stop is called.
			_checkUpdateTimer.AutoReset = true;
		}

		/// <summary>
		/// Custom HttpClient handler with proxy support for installations behind corporate proxies
		/// </summary>
		public class ExtendedHttpClientFileDownloader : HttpClientFileDownloader
		{
			/// <summary>
			/// Proxy client that provides centralized proxy configuration
			/// </summary>
			private readonly IProxyClient _proxyClient;

			/// <summary>
			/// Constructor that accepts any proxy client implementation
			/// Allows for dependency injection and easier testing
			/// </summary>
			/// <param name="proxyClient">Proxy client instance (can be any IProxyClient implementation)</param>
			public ExtendedHttpClientFileDownloader(IProxyClient proxyClient)
			{
				_proxyClient = proxyClient;
			}

			/// <summary>
			/// Creates HttpClientHandler with proxy configuration and download-friendly settings
			/// This method is called by Velopack when creating HTTP clients for downloads
			/// </summary>
			/// <returns>Configured HttpClientHandler with proxy and download optimizations</returns>
			protected override HttpClientHandler CreateHttpClientHandler()
			{
				// Use the proxy client to create the base handler
				var handler = (HttpClientHandler)_proxyClient.CreateHttpClientHandler();

				// Enable automatic redirects for download URLs
				handler.AllowAutoRedirect = true;

				// Set reasonable redirect limit to prevent infinite redirect loops
				handler.MaxAutomaticRedirections = 10;

				// Enable compression for faster downloads
				handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

				return handler;
			}
		}
		public event EventHandler<ZalvimexUpdateEventArgs> OnNewUpdateAvailable;
		public event EventHandler<ZalvimexUpdateEventArgs> OnNoUpdateAvailable;
		public void Start()
		{
			if (!_checkUpdateTimer.Enabled)
			{
				_checkUpdateTimer.Start();
			}
		}

		public void Stop()
		{
			if (_checkUpdateTimer.Enabled)
			{
				_checkUpdateTimer.Stop();
			}
		}

		/// <summary>
		/// Does nothing unless a check found and stored an update; ApplyUpdatesAndRestart then
		/// exits and restarts the process.
		/// </summary>
		public Task UpdateAsync()
		{
			if (_updateInfo is not null)
			{
				_updateManager.ApplyUpdatesAndRestart(_updateInfo);
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// async void: exceptions would escape to the timer thread, which is why CheckUpdateAsync
		/// catches everything.
		/// </summary>
		private async void OnTimedEvent(Object source, ElapsedEventArgs e)
		{
			await CheckUpdateAsync();
		}

		public async Task CheckUpdateAsync()
		{
			// Running from an uninstalled build skips checking and raises neither event.
			if (!_updateManager.IsInstalled)
			{
				_logger.LogInformation("Zalvimex is not installed, no updates check");
				return;
			}
			try
			{
				// Overwritten on every check, so a later null result clears any update pending for
				// UpdateAsync.
				_updateInfo = await _updateManager.CheckForUpdatesAsync();
				if (_updateInfo is null)
				{
					_logger.LogInformation($"Zalvimex is up to date: {_updateManager.CurrentVersion}");
					OnNoUpdateAvailable?.Invoke(this, new ZalvimexUpdateEventArgs());
					return;
				}

				// Periodic checks stop once an update is found; they resume only when Start is
				// called again.
				Stop();

				_logger.LogInformation(
					$"Zalvimex update available: {_updateInfo.TargetFullRelease.Version}");

				// The download finishes before subscribers are told, so UpdateAsync can apply at
				// once.
				await _updateManager.DownloadUpdatesAsync(_updateInfo);

				OnNewUpdateAvailable?.Invoke(this,
					new ZalvimexUpdateEventArgs { Version = _updateInfo.TargetFullRelease.Version.ToString() });
			}
			catch (Exception ex)
			{
				// Failures are only logged; neither event fires and the timer keeps its current
				// state.
				_logger.LogError(ex, ex.Message);
			}
		}

		public string GetCurrentBinaryVersionInUse()
		{
			return _updateManager.CurrentVersion?.ToString() ?? "Unknown";
		}
	}
}
