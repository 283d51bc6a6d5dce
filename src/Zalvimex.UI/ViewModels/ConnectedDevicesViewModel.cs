/*
 * Keeps the observable list of connected devices in step with serial-port discovery, device
 * identification and background-task events from the device manager, and reports each change to
 * the backend devices client. Login starts heartbeat and discovery; logout ejects every listed
 * device and stops them again. An entry is first created under its port name as ProtocolId, then
 * filled in with its serial number once identification succeeds, and most later handlers find it
 * by serial number. Background-task completion drives a chain in which each successful step starts
 * the next: ready check, device sync, jobs, graphs, then geolocation. Busy and idle state per
 * device goes through the shared device-activity service.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalvimex.Services;
using Microsoft.Extensions.DependencyInjection;

using Zalvimex.Authentication.Configuration;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Authentication.Shared.Models.Events;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Business.Shared.Models.Event;
using Zalvimex.Common.Shared;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Models;
using Zalvimex.Models.DeviceSettings;
using Zalvimex.Modbus.Shared.Interfaces;
using Zalvimex.Modbus.Shared.Models.Enums;
using Zalvimex.Modbus.Shared.Models.Events;
using Zalvimex.ViewModels.Helpers;
using Zalvimex.Logging.Helpers;

using WebSocketAPI.Client.Shared.Interfaces.Clients;
using WebSocketAPI.Common.Models.DTOs;
using WebSocketAPI.Common.Models.Enums;

namespace Zalvimex.ViewModels
{
	public partial class ConnectedDevicesViewModel : ObservableObject
	{
		public DevicesDisplayPreference Display => DevicesDisplayPreference.Current;

		/// <summary>
		/// UpdateDevice compares the battery level against this value, and the low-battery message
		/// shows it: at 69 the update is refused, at 70 it goes ahead.
		/// </summary>
		public const int MinimumBatteryPercentForDeviceUpdate = 70;

		private readonly ILogger<ConnectedDevicesViewModel> _logger;
		private readonly IServiceProvider _serviceProvider;

		private readonly IStringLocalizer<Resources> _stringLocalizer;
		private readonly IOptionsMonitor<MirelorSettings> _mirelorSettings;

		private readonly ITokensManager _tokensManager;

		private readonly IDevicesDiscoverService _deviceDiscoverService;
		private readonly IDevicesManager _devicesManager;
		private readonly IDevicesBusiness _devicesBusiness;
		private readonly IJobsBusiness _jobsBusiness;
		private readonly IGraphsBusiness _graphsBusiness;
		private readonly IGeolocationsBusiness _geolocationsBusiness;
		private readonly IUpdatesBusiness _updatesBusiness;
		private readonly IDialogService _dialogService;
		private readonly IDeviceActivity _deviceActivity;
		private readonly IDevicesClient _devicesSignalRClient;
		private readonly HeartbeatService _heartbeatService;
		private readonly IGeolocationProvider _geolocationProvider;

		[ObservableProperty]
		public string username = string.Empty;

		/// <summary>
		/// Entries are looked up by ProtocolId or by SerialNumber depending on the event, so both
		/// must stay current when a device moves to another port or changes serial number.
		/// </summary>
		[ObservableProperty]
		public ObservableCollection<Device> devices = new UiObservableCollection<Device>();
		private readonly object _devicesLock = new();

		/// <summary>
		/// Set to false whenever an entry is added, and set back to true only in
		/// RemoveDeviceFromList when the last entry leaves; nothing else recomputes it.
		/// </summary>
		[ObservableProperty]
		public bool isConnectedDeviceListEmpty = true;

		public ConnectedDevicesViewModel(
			ILogger<ConnectedDevicesViewModel> logger,
			IServiceProvider serviceProvider,
			IStringLocalizer<Resources> stringLocalizer,
			IDevicesDiscoverService deviceDiscoverService,
			IDevicesManager devicesManager,
			IDevicesBusiness devicesBusiness,
			IJobsBusiness jobsBusiness,
			IGraphsBusiness graphsBusiness,
			IGeolocationsBusiness geolocationsBusiness,
			IUpdatesBusiness updatesBusiness,
			IDialogService dialogService,
			IDevicesClient devicesSignalRClient,
			HeartbeatService heartbeatService,
			IGeolocationProvider geolocationProvider,
			ITokensManager tokensManager,
			IOptionsMonitor<MirelorSettings> mirelorSettings,
			IDeviceActivity deviceActivity)
		{
			_logger = logger;
			_serviceProvider = serviceProvider;
			_stringLocalizer = stringLocalizer;
			_deviceDiscoverService = deviceDiscoverService;
			_devicesManager = devicesManager;
			_devicesBusiness = devicesBusiness;
			_jobsBusiness = jobsBusiness;
			_graphsBusiness = graphsBusiness;
			_geolocationsBusiness = geolocationsBusiness;
			_updatesBusiness = updatesBusiness;
			_dialogService = dialogService;
			_devicesSignalRClient = devicesSignalRClient;
			_heartbeatService = heartbeatService;
			_geolocationProvider = geolocationProvider;
			_tokensManager = tokensManager;
			_mirelorSettings = mirelorSettings;
			_deviceActivity = deviceActivity;

			// These handlers are attached once for the life of the view model, while the SignalR
			// connection-opened handler is attached on login and detached on logout.
			UiPlatform.Exiting += OnExit;
			_tokensManager.OnLoginCompleted += OnLoginCompleted;
			_tokensManager.OnLogoutCompleted += OnLogoutCompleted;
			_devicesManager.OnDeviceIdentificationStarted += OnDeviceIdentificationStarted;
			_devicesManager.OnDeviceIdentificationCompleted += OnDeviceIdentificationCompletedAsync;
			_devicesManager.OnBackgroundTaskStarted += OnBackgroundTaskStarted;
			_devicesManager.OnBackgroundTaskProgress += OnBackgroundTaskProgress;
			_devicesManager.OnBackgroundTaskCompleted += OnBackgroundTaskCompletedAsync;
			_devicesManager.OnDeviceEjected += OnDeviceEjected;
			_devicesManager.OnDeviceSerialNumberChanged += OnDeviceSerialNumberChanged;
			_devicesManager.OnUpdatesAttachedToDevice += OnUpdateAttachedToDevice;
			_devicesManager.OnDeviceValidityAttachedToDevice += OnDeviceValidityAttachedToDevice;

			_deviceDiscoverService.OnComPortConnected += OnComPortConnectedAsync;
			_deviceDiscoverService.OnComPortDisconnected += OnComPortDisconnected;
		}

		#region Actions
		/// <summary>
		/// True only when the platform registers a QR camera service.
		/// </summary>
		public bool CanAuthenticateDevice => _serviceProvider.GetService<IQrCamera>() != null;

		[RelayCommand]
		public void AuthenticateDevice()
		{
			// The scanner window is opened on the UI thread, and its result comes back through
			// OnQrCodeScanned.
			UiPlatform.Invoke(() =>
			{
				_serviceProvider.GetRequiredService<IWindowService>().ShowQrScan(OnQrCodeScanned);
			});
		}

		public void OnQrCodeScanned(string text)
		{
			string authority = _serviceProvider.GetRequiredService<IOptionsMonitor<AuthenticationSettings>>().CurrentValue.Authority;
			// The return value is ignored; whether the scan is used depends only on link being
			// null.
			DeviceFlowLink.TryParse(text, authority, out DeviceFlowLink? link);

			if (link is null)
			{
				_logger.LogWarning("A scanned QR code is not the approval address of a tool of this realm");
				return;
			}

			// The authorization window shows which signed-in user will approve the request.
			LocalizedString actingAsMessage = _stringLocalizer["DeviceAuth_acting_as", Username];
			_serviceProvider.GetRequiredService<IWindowService>().ShowDeviceAuthorization(link!, (string)actingAsMessage);
		}
		
		[RelayCommand]
		public void OpenDeviceSettings(string protocolId)
		{
			// Looks the device up in the device manager, not in Devices; an unknown id does
			// nothing.
			var device = _devicesManager.GetDeviceByProtocolId(protocolId);

			if (device == null)
			{
				return;
			}

			MainWindowHelpers.ShowDeviceSettingsWindow(_serviceProvider, device.AtDevice.SerialNumber, device.AtDevice.ProtocolId);
		}

		[RelayCommand]
		public void OpenMirelorSeries(string protocolId)
		{
			var device = _devicesManager.GetDeviceByProtocolId(protocolId);

			if (device == null)
			{
				return;
			}

			// Without an attached series the root URL is opened; otherwise the series serial
			// number fills the first placeholder of the series-info template.
			var mirelorUrl = _mirelorSettings.CurrentValue.MirelorRootUrl;
			if(device.Serie != null)
			{
				mirelorUrl = string.Format(_mirelorSettings.CurrentValue.MirelorSeriesInfoUrl, device.Serie.SerialNumber);
			}

			// If no application can open the URL, the error is logged and the user is shown the
			// URL so they can open it by hand.
			try
			{
				UiPlatform.UrlLauncher.Open(mirelorUrl);
			}
			catch (Exception ex)
			{
				LogHelpers.ErrorMessage("Hyperlink_RequestNavigate", $"System does not provide application for: {mirelorUrl}\nException: {ex}");
				NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Error, _stringLocalizer["Warning_NoCompatibleApp_Header"]!, _stringLocalizer["Warning_PleaseUseThisURL", mirelorUrl]!, true);
			}
		}

		[RelayCommand]
		public void OpenMirelorCalibrationRequest(string protocolId)
		{
			var device = _devicesManager.GetDeviceByProtocolId(protocolId);

			if (device == null)
			{
				return;
			}

			// Same fallback as for the series page, but the series serial number fills the
			// calibration-request template.
			var mirelorUrl = _mirelorSettings.CurrentValue.MirelorRootUrl;
			if(device.Serie != null)
			{
				mirelorUrl = string.Format(_mirelorSettings.CurrentValue.MirelorCalibrationRequestUrl, device.Serie.SerialNumber);
			}

			try
			{
				UiPlatform.UrlLauncher.Open(mirelorUrl);
			}
			catch (Exception ex)
			{
				LogHelpers.ErrorMessage("Hyperlink_RequestNavigate", $"System does not provide application for: {mirelorUrl}\nException: {ex}");
				NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Error, _stringLocalizer["Warning_NoCompatibleApp_Header"]!, _stringLocalizer["Warning_PleaseUseThisURL", mirelorUrl]!, true);
			}
		}

		[RelayCommand]
		public async Task EjectDevice(string protocolId)
		{
			// This command only reports the outcome; the entry leaves Devices in OnDeviceEjected.
			if (!await _devicesBusiness.EjectDeviceAsync(protocolId))
			{
				NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Warning, _stringLocalizer["AlertUser_EjectDeviceTitle"]!, _stringLocalizer["AlertUser_EjectDeviceFailed", protocolId]!, true);
				return;
			}

			NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Information, _stringLocalizer["AlertUser_EjectDeviceTitle"]!, _stringLocalizer["AlertUser_EjectDeviceSuccess", protocolId]!, true);
		}

		[RelayCommand]
		public async Task UpdateDevice(string protocolId)
		{
			// Unlike the settings and series commands, this one reads the view model's own list,
			// because it needs AvailableUpdateVersion for the confirmation text.
			Device? device = Devices.FirstOrDefault(d => d.ProtocolId == protocolId);
			if (device == null)
			{
				return;
			}

			string message = _stringLocalizer["AlertUser_ConfirmDeviceUpdateMessage", device.AvailableUpdateVersion!]!;
			// The battery check runs only where an IBatteryLevel service is registered. A null
			// percent does not match the pattern, so an unknown level does not block: 55 is
			// refused, 80 goes on with the close-apps hint added.
			IBatteryLevel? battery = _serviceProvider.GetService<IBatteryLevel>();
			if (battery != null)
			{
				int? percent = battery.GetPercent();
				if (percent is < MinimumBatteryPercentForDeviceUpdate)
				{
					_logger.LogInformation("Update of {ProtocolId} refused: battery at {Percent} %", protocolId, percent);
					await _dialogService.InformAsync(_stringLocalizer["AlertUser_DeviceUpdateLowBattery", MinimumBatteryPercentForDeviceUpdate]!);
					return;
				}
				message += Environment.NewLine + Environment.NewLine + _stringLocalizer["AlertUser_DeviceUpdateCloseApps"]!;
			}

			// If the user declines, nothing is sent to the update service.
			if (!await _dialogService.ConfirmAsync(message))
			{
				return;
			}

			await _updatesBusiness.UpdateDeviceByProtocolIdAsync(protocolId);
		}
		#endregion

		#region Events
		public async void OnExit(object? sender, EventArgs e)
		{
			// Every eject starts here, before the shutdown goes on: each releases its device before
			// its first await. The list is copied, as ejecting removes entries from Devices.
			await Task.WhenAll(Devices.ToList().Select(device => _devicesBusiness.EjectDeviceAsync(device.ProtocolId)));
		}

		private void RemoveDeviceFromList(string protocolId)
		{
			// The device is marked idle by protocol id and, when known, by serial number. Both
			// calls happen before removal, because the serial number is read from the entry while
			// it is still in the list.
			_deviceActivity.SetIdle(protocolId);

			var serialNumber = Devices.FirstOrDefault(d => d.ProtocolId == protocolId)?.SerialNumber;
			if (!string.IsNullOrEmpty(serialNumber))
			{
				_deviceActivity.SetIdleBySerialNumber(serialNumber);
			}

			// Removes the entry that compares equal to a Device carrying only this protocol id.
			Devices.Remove(new Device() { ProtocolId = protocolId});
			if (!Devices.Any())
			{
				IsConnectedDeviceListEmpty = true;
			}
		}

		/// <summary>
		/// Resolves settings for this serial and port on a DeviceSettingsViewModel taken from the
		/// container. Returns true only when the resolved settings exist and are not
		/// DefaultSettings, and returns false when no such view model is registered.
		/// </summary>
		private bool HasDeviceSettings(string? serialNumber, string protocolId)
		{
			var deviceSettingsViewModel = _serviceProvider.GetService<DeviceSettingsViewModel>();
			deviceSettingsViewModel?.ResolveDeviceSettings(serialNumber, protocolId);
			return deviceSettingsViewModel?.DeviceSettings is not null and not DefaultSettings;
		}

		// User Events
		public void OnLoginCompleted(object? sender, LoginEventArgs e)
		{
			// A failed login starts nothing, so discovery and heartbeat stay off.
			if (e.IsSuccess)
			{
				_devicesSignalRClient.OnConnectionOpened += OnSignalRConnectionOpened;
				_heartbeatService.Start();
				_deviceDiscoverService.StartDiscover();
			}
		}

		public async void OnLogoutCompleted(object? sender, LogoutEventArgs e)
		{
			if (e.IsSuccess)
			{
				// Ids are copied first because ejecting can remove entries from Devices during the
				// loop. Each eject is awaited in turn with its own notification, and only then are
				// the SignalR handler, heartbeat and discovery stopped.
				var protocolIds = Devices.Select(d=>d.ProtocolId).ToList();
				foreach (var deviceId in protocolIds)
				{
					await EjectDevice(deviceId);
				}
				_devicesSignalRClient.OnConnectionOpened -= OnSignalRConnectionOpened;
				_heartbeatService.Stop();
				_deviceDiscoverService.StopDiscover();
			}
		}

		private async void OnSignalRConnectionOpened(object? sender, EventArgs e)
		{
			// Each time the connection opens, the full set of connected devices is sent again.
			await _devicesBusiness.SendConnectedDevicesAsync();
		}

		// Device Events
		public async void OnComPortConnectedAsync(object? sender, ComPortEventArgs e)
		{
			_logger.LogDebug("COM port connected {protocolId}", e.comPort);

			// A placeholder entry named after the port is added only when no device has a running
			// task that opts out of disconnect handling. While such a task runs, a device
			// reappearing on a new port is matched by serial number during identification instead
			// of getting a second entry. Identification starts either way.
			if (!Devices.Any(d => d.BackgroundTask is not null && !d.BackgroundTask.ShouldHandleDisconnect()))
			{
				Devices.Add(new Device() { ProtocolId = e.comPort, DisplayName = e.comPort});
				IsConnectedDeviceListEmpty = false;
			}
			await _devicesBusiness.IdentifyDeviceAsync(e.comPort);
		}

		public async void OnComPortDisconnected(object? sender, ComPortEventArgs e)
		{
			_logger.LogDebug("COM port disconnected {protocolId}", e.comPort);
			var device = Devices.FirstOrDefault(d => d.ProtocolId == e.comPort);

			if (device is null)
			{
				return;
			}

			// Disconnects are ignored while the device's task opts out of disconnect handling. The
			// entry stays, so that task's later events still find it by serial number.
			if(device.BackgroundTask?.ShouldHandleDisconnect() == false)
			{
				return;
			}

			// The UI entry goes first, then the business layer drops the device by port.
			RemoveDeviceFromList(e.comPort);
			await _devicesBusiness.RemoveDeviceByProtocolIdAsync(e.comPort);
		}

		public void OnDeviceEjected(object? sender, DeviceEjectedEventArgs e)
		{
			// The event value may be a protocol id or a serial number, so both lookups run. After
			// the first one removes an entry, the second matches only a different entry whose
			// serial number equals the value.
			if (Devices.Any(d => d.ProtocolId == e.ProtocolIdOrSerialNumber))
			{
				RemoveDeviceFromList(e.ProtocolIdOrSerialNumber);
			}

			var device = Devices.FirstOrDefault(d => d.SerialNumber == e.ProtocolIdOrSerialNumber);
			if (device != null)
			{
				RemoveDeviceFromList(device.ProtocolId);
			}
		}

		public void OnDeviceIdentificationStarted(object? sender, IdentificationEventArgs e)
		{
			_logger.LogDebug("Device Identification started for {protocolId}", e.ProtocolId);
		}

		public async void OnDeviceIdentificationCompletedAsync(object? sender, IdentificationEventArgs e)
		{
			_logger.LogDebug("Device Identification {status} for {protocolId}",
				e.IsSuccess ? "success" : "failed", e.ProtocolId);

			// On failure or an empty serial number, the backend is still told a device connected,
			// using the protocol id as its serial number. The placeholder entry stays in the list
			// under its port name.
			if (!e.IsSuccess || string.IsNullOrEmpty(e.SerialNumber))
			{
				await _devicesSignalRClient.DeviceConnected(new DeviceDTO { SerialNumber = e.ProtocolId }, DeviceConnectionModes.Zalvimex);
				return;
			}

			// A device already known by serial number, reconnected on another port, gets the new
			// protocol id. If its task opts out of disconnect handling, the handler stops so that
			// task carries on. Otherwise the readiness check runs, and the code falls through to
			// the protocol-id lookup below, which now finds the same entry.
			var device = Devices.FirstOrDefault(d => d.SerialNumber == e.SerialNumber);
			if (device is not null)
			{
				device.ProtocolId = e.ProtocolId;
				if (device.BackgroundTask?.ShouldHandleDisconnect() == false)
				{
					return;
				}
				await _devicesBusiness.CheckDeviceReadyAsync(e.SerialNumber!);
			}

			// The placeholder from OnComPortConnectedAsync is filled with the serial number. If no
			// placeholder was added because another task was running, a new entry is created here.
			device = Devices.FirstOrDefault(d => d.ProtocolId == e.ProtocolId);
			if (device is not null)
			{
				device.SerialNumber = e.SerialNumber!;
				device.DisplayName = e.SerialNumber!;
				device.HasSettings = HasDeviceSettings(e.SerialNumber, e.ProtocolId);
			}
			else
			{
				Devices.Add(new Device
				{
					ProtocolId = e.ProtocolId,
					SerialNumber = e.SerialNumber!,
					DisplayName = e.SerialNumber!,
					HasSettings = HasDeviceSettings(e.SerialNumber, e.ProtocolId)
				});
				IsConnectedDeviceListEmpty = false;
			}

			// Notify the backend API and check the need for an update
			await _devicesSignalRClient.DeviceConnected(new DeviceDTO { SerialNumber = e.SerialNumber }, DeviceConnectionModes.Zalvimex);
			await _devicesBusiness.CheckDeviceReadyAsync(e.SerialNumber!);
		}

		public async void OnBackgroundTaskStarted(object? sender, BackgroundTaskProgressDataEventArgs e)
		{
			Device? device = Devices.FirstOrDefault(d => d.SerialNumber == e.SerialNumber);
			if (device == null)
			{
				return;
			}

			// Each start replaces the BackgroundTask instance. OnBackgroundTaskCompletedAsync
			// compares instances to tell whether a follow-up task has already started.
			device.BackgroundTask = new BackgroundTask
			{
				Type = e.BackgroundTaskType,
				HandleDisconnect = e.HandleDisconnect,
				InProgress = true,
				Percent = e.ProgressPercent,
				AdditionalData = e.ProgressAdditionalInformation ?? string.Empty
			};
			_deviceActivity.SetBusy(device.ProtocolId, device.SerialNumber);

			// The backend always receives 0 percent at start, whatever progress the event carries.
			await _devicesSignalRClient.DeviceTaskStared(new DeviceDTO { SerialNumber = device.SerialNumber }, new DeviceTaskDTO
			{
				Name = e.BackgroundTaskType.ToString(),
				Percent = 0,
				AdditionalInformation = e.ProgressAdditionalInformation
			});
		}

		public async void OnBackgroundTaskProgress(object? sender, BackgroundTaskProgressDataEventArgs e)
		{
			Device? device = Devices.FirstOrDefault(d => d.SerialNumber == e.SerialNumber);
			if (device == null)
			{
				return;
			}
			_deviceActivity.SetBusy(device.ProtocolId, device.SerialNumber);

			// Expects the BackgroundTask set by OnBackgroundTaskStarted. Local values always
			// update, but the backend hears only of increases: 40 to 55 is sent, 55 to 55 or 55 to
			// 50 is not.
			var oldPercent = device.BackgroundTask!.Percent;
			device.BackgroundTask.Percent = e.ProgressPercent;
			device.BackgroundTask.AdditionalData = e.ProgressAdditionalInformation ?? string.Empty;

			if (oldPercent < e.ProgressPercent)
			{
				await _devicesSignalRClient.DeviceTaskProgressChanged(new DeviceDTO { SerialNumber = device.SerialNumber }, new DeviceTaskDTO
				{
					Name = e.BackgroundTaskType.ToString(),
					Percent = e.ProgressPercent,
					AdditionalInformation = e.ProgressAdditionalInformation
				});
			}

			// Progress messages flagged for the user appear as an information notice with an empty
			// title.
			if (e.NotifyUser)
			{
				NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Information,
					"",
					e.ProgressAdditionalInformation ?? string.Empty,
					true);
			}
		}


		public async void OnBackgroundTaskCompletedAsync(object? sender, BackgroundTaskProgressDataEventArgs e)
		{
			var device = Devices.FirstOrDefault(d => d.SerialNumber == e.SerialNumber);
			if (device == null)
			{
				return;
			}

			var task = device.BackgroundTask!;
			// A failed task never counts as followed. A successful task in HasNextTask's range
			// stays InProgress and busy while its continuation starts the next task, so the device
			// does not briefly show as idle between chain steps.
			var followedByAnotherTask = string.IsNullOrEmpty(e.Error) && HasNextTask(e.BackgroundTaskType);

			// A completed task without another to follow goes idle immediately.
			// Otherwise the busy/idle pair is applied by the follow-up task's start/finish.
			if (!followedByAnotherTask)
			{
				task.InProgress = false;
				task.Percent = e.ProgressPercent;
				task.AdditionalData = e.ProgressAdditionalInformation ?? string.Empty;
				_deviceActivity.SetIdleBySerialNumber(device.SerialNumber);
			}

			try
			{
				// The finally block still clears a task that was followed but whose follow-up
				// never started, including when the continuation throws.
				await ContinueAfterBackgroundTaskAsync(device, e);
			}
			finally
			{
				// A follow-up task replaces the BackgroundTask instance as soon as it starts,
				// so only touch the instance that ends here.
				if (followedByAnotherTask && device.BackgroundTask == task)
				{
					task.InProgress = false;
					_deviceActivity.SetIdleBySerialNumber(device.SerialNumber);
				}
			}
		}

		public static bool HasNextTask(BackgroundTaskType type)
		{
			// Relies on the declared order of BackgroundTaskType: every value from CheckReadyStatus
			// to ChangeSerialNumber, inclusive, counts as followed by another task. Reordering or
			// inserting enum members changes which tasks keep the device busy after they complete.
			return type >= BackgroundTaskType.CheckReadyStatus && type <= BackgroundTaskType.ChangeSerialNumber;
		}

		private async Task ContinueAfterBackgroundTaskAsync(Device device, BackgroundTaskProgressDataEventArgs e)
		{
			// Completion is reported to the backend before any follow-up starts, and success means
			// only that Error is empty.
			await _devicesSignalRClient.DeviceTaskCompleted(new DeviceDTO { SerialNumber = device.SerialNumber }, new DeviceTaskDTO
			{
				Name = e.BackgroundTaskType.ToString(),
				Percent = e.ProgressPercent,
				AdditionalInformation = e.ProgressAdditionalInformation,
				IsSuccess = string.IsNullOrEmpty(e.Error),
				Error = e.Error,
				Success = e.SuccessMessage
			});

			// Each task type matches at most one branch. Ready check leads to device sync, device
			// sync to jobs, jobs to graphs, and graphs to geolocation; update, restart and serial
			// change loop back into device sync.
			if (string.IsNullOrEmpty(e.Error))
			{
				if (!string.IsNullOrEmpty(e.SuccessMessage))
				{
					NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Information,
						_stringLocalizer["AlertUser_BackgroundTaskSuccessTitle"]!,
						e.SuccessMessage,
						true);
				}

				if (e.BackgroundTaskType == BackgroundTaskType.CheckReadyStatus)
				{
					await _devicesBusiness.SynchronizeDeviceAsync(e.SerialNumber);
				}

				if (e.BackgroundTaskType == BackgroundTaskType.SynchronizeDevice)
				{
					SetVersions(e.SerialNumber);
					// Versions are copied from the manager's device before the series fetch, and
					// jobs sync starts only after the series result is stored.
					device.IsSeriesFetched = await _devicesBusiness.RetrieveSeriesRelatedToDevice(e.SerialNumber);
					await _jobsBusiness.SynchronizeJobsAsync(e.SerialNumber);
				}

				if (e.BackgroundTaskType == BackgroundTaskType.SynchronizeJobs)
				{
					await _graphsBusiness.SynchronizeGraphsAsync(e.SerialNumber);
				}

				if (e.BackgroundTaskType == BackgroundTaskType.SynchronizeGraphs)
				{
					await SendDeviceGeolocationAsync(e.SerialNumber);
				}

				if (e.BackgroundTaskType is BackgroundTaskType.UpdateDevice or BackgroundTaskType.RestartInApplicationMode)
				{
					await _devicesBusiness.SynchronizeDeviceAsync(e.SerialNumber);
				}

				if (e.BackgroundTaskType == BackgroundTaskType.ChangeSerialNumber)
				{
					await _devicesBusiness.SynchronizeDeviceAsync(e.SerialNumber);
					await _devicesBusiness.SendConnectedDevicesAsync();
				}
			}
			else
			{
				NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Error,
					_stringLocalizer["AlertUser_BackgroundTaskFailedTitle"]!,
					e.Error,
					true);

				// A failed task on a device that is no longer connected removes it from the list
				// and the business layer. If a graphs sync failed on a still-connected device,
				// geolocation is sent anyway so the chain's last step still runs.
				if (!await _devicesBusiness.IsConnected(device.SerialNumber))
				{
					RemoveDeviceFromList(device.ProtocolId);
					await _devicesBusiness.RemoveDeviceBySerialNumberAsync(device.SerialNumber);
				}
				else if (e.BackgroundTaskType == BackgroundTaskType.SynchronizeGraphs)
				{
					await SendDeviceGeolocationAsync(e.SerialNumber);
				}
			}
		}

		private async Task SendDeviceGeolocationAsync(string serialNumber)
		{
			// When no position is available, nothing is sent. Longitude is passed before latitude.
			var position = await _geolocationProvider.GetPositionAsync();
			if (position.HasValue)
			{
				await _geolocationsBusiness.SendGeolocationAsync(serialNumber, position.Value.Longitude, position.Value.Latitude);
			}
		}

		private void SetVersions(string serialNumber)
		{
			// Both lookups must succeed; otherwise the entry's versions stay unchanged.
			var atDevice = _devicesManager.GetDeviceBySerialNumber(serialNumber)?.AtDevice;
			if (atDevice is null)
				return;

			var device = Devices.FirstOrDefault(d => d.SerialNumber == serialNumber);
			if (device is null)
				return;

			device.SoftwareVersion = atDevice.SoftwareVersion;
			device.DatabaseVersion = atDevice.FirstDatabaseVersion;

			// When a second database version exists, it is added in brackets: "2.0" and "2.1" give
			// "2.0 (2.1)".
			if (atDevice.GetOtherDatabaseVersion(out string databaseVersion))
			{
				device.DatabaseVersion += " (" + databaseVersion + ")";
			}
		}

		public async void OnDeviceSerialNumberChanged(object? sender, DeviceSerialNumberChangedEventArgs e)
		{
			var device = Devices.FirstOrDefault(d => d.SerialNumber == e.OldSerialNumber);
			if (device is null)
			{
				return;
			}

			device.SerialNumber = e.NewSerialNumber;
			device.DisplayName = e.NewSerialNumber;
			// Series data belonged to the old serial number, so it is marked as not fetched.
			device.IsSeriesFetched = false;

			// The backend learns the new serial number is connected and the old identity is
			// disconnected, using the protocol id when known and the old serial otherwise. A
			// device sync then runs under the new serial number.
			var identifier = string.IsNullOrEmpty(e.ProtocolId) ? e.OldSerialNumber : e.ProtocolId;

			await _devicesSignalRClient.DeviceConnected(new DeviceDTO { SerialNumber = e.NewSerialNumber}, DeviceConnectionModes.Zalvimex);
			await _devicesSignalRClient.DeviceDisconnected(new DeviceDTO { SerialNumber = identifier });
			await _devicesBusiness.SynchronizeDeviceAsync(e.NewSerialNumber);
		}

		public async void OnUpdateAttachedToDevice(object? sender, UpdateAttachedToDeviceEventArgs e)
		{
			var device = Devices.FirstOrDefault(d => d.SerialNumber == e.SerialNumber);
			if (device is null)
			{
				return;
			}

			if (e.Updates.Any())
			{
				device.IsUpdateAvailable = true;
				// Names have ".zip" removed and duplicates dropped: "fw.zip", "fw.zip", "db.zip"
				// become "fw, db", which UpdateDevice shows in its confirmation message.
				device.AvailableUpdateVersion = string.Join(", ", e.Updates.Select(u => u.UpdateInfos.Name.Replace(".zip", "")).Distinct());
				NotificationHelpers.ShowNotification(NotificationHelpers.NotificationTypes.Warning,
					_stringLocalizer["AlertUser_UpdateAvailableTitle"]!,
					_stringLocalizer["AlertUser_UpdateAvailableMessage"]!,
					true);

				await _devicesSignalRClient.DeviceUpdatesAvailable(
					new DeviceDTO { SerialNumber =  e.SerialNumber },
					e.Updates.Select(u =>
					{
						return new DeviceUpdateDTO
						{
							Name = u.UpdateInfos.Name,
							Version = u.UpdateInfos.Version,
							MediaLink = u.MediaLink,
							Hash = u.UpdateInfos.Hash
						};
					}).ToList());
			}
			else
			{
				// An empty update list clears the flag and the version text, so the update action
				// no longer applies.
				device.IsUpdateAvailable = false;
				device.AvailableUpdateVersion = string.Empty;
			}
		}

		public void OnDeviceValidityAttachedToDevice(object? sender, DeviceValidityAttachedToDeviceEventArgs e)
		{
			var device = Devices.FirstOrDefault(d => d.SerialNumber == e.SerialNumber);
			if (device is null)
			{
				return;
			}
			// Each event replaces the whole validity object rather than updating its fields.
			device.DeviceValidity = new DeviceValidity { Status = e.Status, DaysBeforeInvalidCalibration = e.DaysBeforeInvalidCalibration };
		}
		#endregion
	}
}
