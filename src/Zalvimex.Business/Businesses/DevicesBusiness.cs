/*
 * Tracks physical devices reached over Modbus AT protocol connections and keeps a shared devices
 * manager and a SignalR devices client in step with them. IdentifyDeviceAsync opens a protocol,
 * runs the recognition services in priority order, and either registers a new device, attaches the
 * protocol to a device already known by serial number, or registers an unidentified one.
 * SynchronizeDeviceAsync hands SendConnectedAsync to the device as a callback, which reports
 * statistics to the gateway, turns the returned updates and validity dates into device formats,
 * stores them in the manager and passes them back through the callback. Most other methods look a
 * device up by protocol ID first, then by serial number, and forward a single command to it or
 * announce its removal to clients.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Zalvimex.Modbus.Shared.Interfaces.AtProtocol;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Business.Models;
using Zalvimex.Modbus.Shared.Models.DTOs.DeviceValidityAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.IdentificationAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.UpdateAvailableAtInterface;
using Zalvimex.Services.Shared.Interfaces;
using Zalvimex.Services.Shared.Models.Requests.SeriesService;
using Zalvimex.Business.Shared.Models;
using Zalvimex.Services.Shared.Models.BaseService;
using UpdateAPI.Domain.Models.DTOs;
using WebSocketAPI.Client.Shared.Interfaces.Clients;
using WebSocketAPI.Common.Models.Enums;
using WebSocketAPI.Common.Models.DTOs;
using DeviceUpdateDTO = UpdateAPI.Domain.Models.DTOs.DeviceUpdateDTO;

namespace Zalvimex.Business.Businesses;

public class DevicesBusiness : IDevicesBusiness
{
    private readonly ILogger<DevicesBusiness> _logger;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Delegate that builds an AT device from a key; it is called with a serial number for
    /// recognised devices and with the socket device ID for unrecognised ones.
    /// </summary>
    private readonly AtDeviceServiceResolver _deviceServiceResolver;
    private readonly IDevicesManager _devicesManager;
    private readonly IGatewayService _gatewayService;
    /// <summary>
    /// Every registered recognition service; IdentifyDeviceAsync tries them in ascending Priority
    /// order until one succeeds.
    /// </summary>
    private readonly IEnumerable<IAtDeviceRecognitionService> _deviceRecognitionServices;
    /// <summary>
    /// Receives connection, disconnection, task progress and update notifications meant for
    /// connected clients.
    /// </summary>
    private readonly IDevicesClient _devicesSignalRClient;

    public DevicesBusiness(ILogger<DevicesBusiness> logger, IServiceProvider serviceProvider
        , AtDeviceServiceResolver deviceServiceResolver, IDevicesManager devicesManager, IGatewayService gatewayService, IEnumerable<IAtDeviceRecognitionService> deviceRecognitionServices, IDevicesClient devicesSignalRClient)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _deviceServiceResolver = deviceServiceResolver;
        _devicesManager = devicesManager;
        _gatewayService = gatewayService;
        _deviceRecognitionServices = deviceRecognitionServices;
        _devicesSignalRClient = devicesSignalRClient;
    }

    /// <summary>
    /// Registers a device with no identification, keyed by the protocol's socket device ID, so a
    /// connection that no recognition service claimed is still tracked and can later be ejected by
    /// protocol ID.
    /// </summary>
    private async Task CreateEmptyDevice(IModbusAtProtocol protocol)
    {
        IAtDevice atDevice = _deviceServiceResolver(protocol.GetSocketDeviceID());
        await atDevice.ConnectToAsync(protocol);
        _devicesManager.AddDevice(new Device(atDevice));
    }

    /// <summary>
    /// When the serial number is already known, the protocol is connected to the existing device
    /// instead of creating a duplicate. For a new device, identification is registered before
    /// connecting, so the device already carries its serial number when it joins the manager.
    /// </summary>
    private async Task CreateNewDeviceOrAttachProtocolToExistingOneAsync(string serialNumber, DeviceInformationDTO deviceInformation, IModbusAtProtocol protocol)
    {
        IDevice? device = _devicesManager.GetDeviceBySerialNumber(serialNumber);

        if (device == null)
        {
            IAtDevice atDevice = _deviceServiceResolver(serialNumber);
            atDevice.RegisterIdentification(serialNumber, deviceInformation);
            await atDevice.ConnectToAsync(protocol);
            _devicesManager.AddDevice(new Device(atDevice));
        }
        else
        {
            await device.AtDevice.ConnectToAsync(protocol);
        }
    }

    /// <summary>
    /// Contains no awaits and runs synchronously; an unknown serial number is logged and reported
    /// as not connected.
    /// </summary>
    public async Task<bool> IsConnected(string serialNumber)
    {
        IDevice? device = _devicesManager.GetDeviceBySerialNumber(serialNumber);
        if (device == null)
        {
            _logger.LogCritical("Failed to retrieve device '{serialNumber}' to check if connected", serialNumber);
            return false;
        }
        return device.AtDevice.IsConnected();
    }

    /// <summary>
    /// Each return path follows DeviceIdentificationStarted with exactly one
    /// DeviceIdentificationCompleted call, passing an empty serial number and false on every
    /// failure.
    /// </summary>
    public async Task IdentifyDeviceAsync(string protocolId)
    {
        _devicesManager.DeviceIdentificationStarted(protocolId);
        IModbusAtProtocol? protocol = _serviceProvider.GetService<IModbusAtProtocol>();

        if (protocol == null)
        {
            _devicesManager.DeviceIdentificationCompleted(protocolId, string.Empty, false);
            _logger.LogCritical("Cannot find service for modbus protocol");
            return;
        }

        protocol.ConnectProtocol(protocolId);
        bool identified = false;

        // Lower Priority values are tried first, and the break after the first successful Identify
        // means later services never see the protocol.
        foreach (IAtDeviceRecognitionService deviceRecognitionService in _deviceRecognitionServices.OrderBy(r => r.Priority))
        {
            // Checked before each attempt, so a link that drops mid-identification ends as a
            // failure and creates no device at all.
            if (!protocol.IsConnected())
            {
                _devicesManager.DeviceIdentificationCompleted(protocolId, string.Empty, false);
                return;
            }

            if (deviceRecognitionService.Identify(protocol))
            {
                identified = true;
                await CreateNewDeviceOrAttachProtocolToExistingOneAsync(deviceRecognitionService.SerialNumber, deviceRecognitionService.DeviceInformation, protocol!);
                break;
            }
        }

        if (!identified)
        {
            // An unrecognised but still connected device is registered anyway, yet identification
            // is reported as failed.
            await CreateEmptyDevice(protocol!);
            _devicesManager.DeviceIdentificationCompleted(protocolId, string.Empty, false);
        }
        else
        {
            // The serial number is read back through the protocol ID, so when the protocol was
            // attached to an existing device, that device's stored serial number is the one
            // reported.
            IDevice? device = _devicesManager.GetDeviceByProtocolId(protocolId);
            if (device == null)
            {
                _devicesManager.DeviceIdentificationCompleted(protocolId, string.Empty, false);
            }
            else
            {
                _devicesManager.DeviceIdentificationCompleted(protocolId, device.AtDevice.SerialNumber, true);
            }
        }
    }

    public async Task CheckDeviceReadyAsync(string serialNumber)
    {
        IDevice? device = _devicesManager.GetDeviceBySerialNumber(serialNumber);
        if (device == null)
        {
            _logger.LogCritical("Failed to retrieve device '{serialNumber}' to put zalvimex mode", serialNumber);
            return;
        }
        // An unknown serial number is only logged; nothing is sent to the device.
        await device.AtDevice.CheckReadyDeviceAsync();
    }

    public async Task SynchronizeDeviceAsync(string serialNumber)
    {
        IDevice? device = _devicesManager.GetDeviceBySerialNumber(serialNumber);

        if (device == null)
        {
            _logger.LogCritical("Failed to retrieve device '{serialNumber}' to synchronize", serialNumber);
            return;
        }

        // The device's synchronisation tool decides when to invoke SendConnectedAsync and supplies
        // the notifyDevice action that receives the results.
        await device.AtDevice.SynchronizeToolAsync(SendConnectedAsync);
    }

    /// <summary>
    /// Returns the gateway call status and its error message; when the device is missing, it
    /// returns false with its own message and contacts no gateway.
    /// </summary>
    private async Task<(bool success, string errorMessage)> SendConnectedAsync(string serialNumber, Action<UpdatesAvailableDto?, DateValidityDto?> notifyDevice)
    {
        IDevice? device = _devicesManager.GetDeviceBySerialNumber(serialNumber);
        if (device == null)
        {
            _logger.LogCritical("Failed to retrieve device '{serialNumber}' to send connected to Mirelor", serialNumber);
            return (false, $"Failed to retrieve device '{serialNumber}' to send connected to Mirelor");
        }

        // Null software or database versions are sent as empty strings, and exactly two audit
        // entries are posted: in-charge duration and uptime.
        GenericCallResult<SeriesConnectedOutputData?> result
            = await _gatewayService.PostConnectDeviceAsync(new SeriesConnectedPostData()
            {
                SerialNumber = device.AtDevice.SerialNumber!,
                SoftwareVersion = device.AtDevice.SoftwareVersion ?? String.Empty,
                DatabaseVersion = device.AtDevice.FirstDatabaseVersion ?? String.Empty,
                DevicesAudits = new List<DeviceStatistics>(2)
                {
                    new DeviceStatistics()
                    {
                        AuditDataKind = AuditDataKind.IN_CHARGE_DURATION,
                        DataValue = device.AtDevice.DeviceStatistics.fOnDuration,
                    },
                    new DeviceStatistics()
                    {
                        AuditDataKind = AuditDataKind.UPTIME,
                        DataValue = device.AtDevice.DeviceStatistics.fUptime,
                    }
                }
            });

        // Updates, validity and the notifyDevice call are handled only on success with data;
        // otherwise the device is not notified, but the gateway status is still returned.
        if (result.IsSuccess() && result.data != null)
        {
            UpdatesAvailableDto? updates = null;

            List<DeviceUpdateDTO> availableUpdates = result.data.DeviceUpdates;
            if (availableUpdates != null && availableUpdates.Any())
            {
                // An update matches only when its RequestedVersion equals the device's current
                // version exactly; an empty current version skips the lookup.
                DeviceUpdateDTO? softwareUpdate = string.IsNullOrEmpty(device.AtDevice.SoftwareVersion)
                    ? null
                    : availableUpdates.FirstOrDefault(o => o.RequestedVersion == device.AtDevice.SoftwareVersion);

                DeviceUpdateDTO? databaseUpdate = string.IsNullOrEmpty(device.AtDevice.FirstDatabaseVersion)
                    ? null
                    : availableUpdates.FirstOrDefault(o => o.RequestedVersion == device.AtDevice.FirstDatabaseVersion);

                updates = GetLatestUpdateAvailable(device.AtDevice.SoftwareVersion, softwareUpdate?.UpdateInfos, device.AtDevice.FirstDatabaseVersion, databaseUpdate?.UpdateInfos);
            }

            // Attaches an empty list when the gateway sends none, so the manager is given a list
            // even when no updates are listed.
            _devicesManager.AttachUpdatesToDevice(serialNumber, availableUpdates ?? new List<DeviceUpdateDTO>());

            DateValidityDto? dateValidity = null;
            if (result.data.DeviceValidity != null)
            {
                _devicesManager.AttachDeviceValidityToDevice(serialNumber, result.data.DeviceValidity);
                dateValidity = GetValidityDates(result.data.DeviceValidity);
            }

            // Either argument may be null: no matching update, or no validity sent.
            notifyDevice(updates, dateValidity);
        }

        return (result.IsSuccess(), result.GetErrorStatusMessage());
    }

    private DateValidityDto GetValidityDates(OwnedDeviceValidityDTO deviceValidity)
    {
        // When the status is None, every field becomes zero whatever the date holds; otherwise,
        // for example, 2025-03-07 gives fYear 2025, fMonth 3 and fDay 7.
        Func<CalibrationStatus, DateTime, DateDto> convertDate = (status, deviceDate) => new DateDto()
        {
            fYear = Convert.ToUInt16(status != CalibrationStatus.None ? deviceDate.Year : 0),
            fMonth = Convert.ToByte(status != CalibrationStatus.None ? deviceDate.Month : 0),
            fDay = Convert.ToByte(status != CalibrationStatus.None ? deviceDate.Day : 0)
        };

        return new DateValidityDto()
        {
            EndOfValidityDate = convertDate(deviceValidity.Status, deviceValidity.EndOfValidityDate),
            SoftWarningDate = convertDate(deviceValidity.Status, deviceValidity.SoftWarningDate),
            UrgentWarningDate = convertDate(deviceValidity.Status, deviceValidity.UrgentWarningDate),
        };
    }

    private UpdatesAvailableDto? GetLatestUpdateAvailable(string? currentDeviceSwVersion, UpdateDetailsDTO? softwareUpdateUpdateInfos, string? currentDeviceDbVersion,
        UpdateDetailsDTO? databaseUpdateUpdateInfos)
    {
        // Returns null only when neither a software nor a database update matched; if just one
        // matched, the other field comes out as 0 through the conversion below.
        if (softwareUpdateUpdateInfos == null && databaseUpdateUpdateInfos == null)
        {
            return null;
        }

        return new UpdatesAvailableDto()
        {
            lastDbVersion = ConvertMirelorVersionToDeviceCompatibleFormat(currentDeviceDbVersion, databaseUpdateUpdateInfos),
            lastSwVersion = ConvertMirelorVersionToDeviceCompatibleFormat(currentDeviceSwVersion, softwareUpdateUpdateInfos)
        };
    }

    /// <summary>
    /// Returns 0 when there is no update or the version fails to parse, 9999 when the update's
    /// platform prefix does not match the current version, and otherwise an encoded number built
    /// from major, minor and build.
    /// </summary>
    private uint ConvertMirelorVersionToDeviceCompatibleFormat(string? currentVersion, UpdateDetailsDTO? newProposedVersion)
    {
        // Version structure: if the user can do something about it (major+minor+patch),
        // we take that into account, if it has no impact other than debug capacities, we skip it (build) for now.

        if (newProposedVersion == null)
        {
            return 0;
        }

        if (!string.IsNullOrEmpty(currentVersion))
        {
            // The platform tag is the four characters that follow the first slash in the update
            // name; a name without a slash is compared whole.
            string currentDownloadedVersionType = newProposedVersion.Name;
            int slashIndex = currentDownloadedVersionType.IndexOf('/');
            if (slashIndex >= 0)
            {
                currentDownloadedVersionType = currentDownloadedVersionType.Substring(slashIndex + 1, 4);
            }

            // Hide update if platforms are different
            if (!currentVersion.StartsWith(currentDownloadedVersionType))
            {
                // A current version that does not start with the update's tag gets 9999 instead of
                // a real version number.
                return 9999;
            }
        }

        try
        {
            Version suggestedVersion = new Version(newProposedVersion.Version);
            // A parsed string with only major and minor reports Build as -1, which Math.Max clamps
            // to 0; revision is dropped. A string that Version cannot parse, such as a single
            // number, throws and is caught below.
            Version deviceVersion = new Version(Math.Max(suggestedVersion.Major, 0), Math.Max(suggestedVersion.Minor, 0), Math.Max(suggestedVersion.Build, 0));

            string buildNumber = deviceVersion.Major.ToString("D") + deviceVersion.Minor.ToString("D2") + deviceVersion.Build.ToString("D2");
            return UInt32.Parse(buildNumber);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Exception raised during version update management : {version}, {message}", newProposedVersion.Version, e.Message);
            return 0;
        }
    }

    // Can accept serial number or protocol id (on non identified device)
    public async Task<bool> EjectDeviceAsync(string protocolIdOrSerialNumber)
    {
        // An unknown ID is still reported as ejected and disconnected using the raw string, and
        // the method returns false.
        IDevice? device = GetDeviceFromProtocolIdOrSerialNumber(protocolIdOrSerialNumber);
        if (device == null)
        {
            _devicesManager.DeviceEjected(protocolIdOrSerialNumber);
            await _devicesSignalRClient.DeviceDisconnected(new DeviceDTO()
            {
                SerialNumber = protocolIdOrSerialNumber
            });

            return false;
        }

        // A device running a background task stays registered, no notification is sent, and the
        // result is false.
        if (device.IsBackgroundTaskRunning())
        {
            // Device is running a task, preventing it's ejection
            return false;
        }

        string protocolId = device.AtDevice.ProtocolId;
        // The device is removed from the manager before Eject, so it is gone whether or not Eject
        // succeeds.
        _devicesManager.RemoveDeviceByProtocolId(protocolId);

        bool ejected = device.Eject();
        // Clients know unidentified devices by protocol ID, so that ID is used when the serial
        // number is empty.
        string serialNumberOrProtocolId = !string.IsNullOrEmpty(device.AtDevice.SerialNumber) ? device.AtDevice.SerialNumber : protocolId;

        await _devicesSignalRClient.DeviceDisconnected(new DeviceDTO()
        {
            SerialNumber = serialNumberOrProtocolId
        });

        // The ejection is reported under the protocol ID, while clients were told the serial
        // number when there is one.
        _devicesManager.DeviceEjected(protocolId);

        return ejected;
    }

    /// <summary>
    /// The protocol ID is tried first, so a string matching both kinds of key resolves to the
    /// device with that protocol ID.
    /// </summary>
    private IDevice? GetDeviceFromProtocolIdOrSerialNumber(string protocolIdOrSerialNumber)
    {
        IDevice? device = _devicesManager.GetDeviceByProtocolId(protocolIdOrSerialNumber);
        if (device == null)
        {
            device = _devicesManager.GetDeviceBySerialNumber(protocolIdOrSerialNumber);
        }

        return device;
    }

    public async Task RemoveDeviceByProtocolIdAsync(string protocolId)
    {
        // Unlike EjectDeviceAsync, this does not check for a background task or call Eject.
        // Clients are notified with the protocol ID even when no device matches.
        IDevice? device = _devicesManager.GetDeviceByProtocolId(protocolId);
        if (device == null)
        {
            await _devicesSignalRClient.DeviceDisconnected(new DeviceDTO()
            {
                SerialNumber = protocolId
            });

            return;
        }

        // Clients get the serial number when known, otherwise the protocol ID, matching the key
        // they received when the device connected.
        string serialNumber = !string.IsNullOrEmpty(device.AtDevice.SerialNumber) ? device.AtDevice.SerialNumber : device.AtDevice.ProtocolId;
        await _devicesSignalRClient.DeviceDisconnected(new DeviceDTO()
        {
            SerialNumber = serialNumber
        });

        _devicesManager.RemoveDeviceByProtocolId(protocolId);
    }

    public async Task RemoveDeviceBySerialNumberAsync(string serialNumber)
    {
        // An unknown serial number sends no notification, unlike the protocol ID variant.
        IDevice? device = _devicesManager.GetDeviceBySerialNumber(serialNumber);
        if (device == null)
        {
            return;
        }

        await _devicesSignalRClient.DeviceDisconnected(new DeviceDTO()
        {
            SerialNumber = serialNumber
        });

        _devicesManager.RemoveDeviceBySerialNumber(serialNumber);
    }

    /// <summary>
    /// Returns true only when the gateway call succeeded with a non-null series, which is then
    /// attached to the device.
    /// </summary>
    public async Task<bool> RetrieveSeriesRelatedToDevice(string serialNumber)
    {
        Serie? serie = await GetSerieBySnAsync(serialNumber);
        if (serie == null)
        {
            return false;
        }

        _devicesManager.AttachSerieToDevice(serialNumber, serie);
        return true;
    }

    private async Task<Serie?> GetSerieBySnAsync(string serialNumber)
    {
        // Failures are logged and return null; a successful call can also return null data, which
        // the caller treats the same way.
        GenericCallResult<Serie> result = await _gatewayService.GetSerieAsync(serialNumber);
        if (!result.IsSuccess())
        {
            _logger.LogError("Failed to get serie related to '{serialNumber}'", serialNumber);
            return null;
        }

        return result.data;
    }

    /// <summary>
    /// Replays the full state of each connected device to clients: the connection, the task
    /// progress if a task is running, and the list of updates.
    /// </summary>
    public async Task SendConnectedDevicesAsync()
    {
        IEnumerable<IDevice> devices = _devicesManager.GetConnectedDevices();
        foreach (IDevice device in devices)
        {
            // Uses the same serial number or protocol ID fallback as the disconnection messages,
            // so clients see one key per device.
            string serialNumber = !string.IsNullOrEmpty(device.AtDevice.SerialNumber) ? device.AtDevice.SerialNumber : device.AtDevice.ProtocolId;

            await _devicesSignalRClient.DeviceConnected(new DeviceDTO()
            {
                SerialNumber = serialNumber
            }, DeviceConnectionModes.Zalvimex);

            if (device.IsBackgroundTaskRunning())
            {
                await _devicesSignalRClient.DeviceTaskProgressChanged(new DeviceDTO()
                {
                    SerialNumber = serialNumber
                }, new DeviceTaskDTO()
                {
                    Name = device.BackgroundTask!.TaskType.ToString(),
                    Percent = device.BackgroundTask.Percent,
                    AdditionalInformation = device.BackgroundTask.AdditionalData,
                });
            }

            // Maps each stored update to the websocket DTO: name, version and hash come from
            // UpdateInfos and the media link from the update itself. A device with no updates gets
            // an empty list.
            await _devicesSignalRClient.DeviceUpdatesAvailable(new DeviceDTO()
            {
                SerialNumber = serialNumber
            }, (device.AvailableUpdates == null ? new List<WebSocketAPI.Common.Models.DTOs.DeviceUpdateDTO>() : device.AvailableUpdates.Select(u => new WebSocketAPI.Common.Models.DTOs.DeviceUpdateDTO()
            {
                Name = u.UpdateInfos.Name,
                Version = u.UpdateInfos.Version,
                MediaLink = u.MediaLink,
                Hash = u.UpdateInfos.Hash
            }).ToList()));
        }
    }

    public async Task ChangeSerialNumberAsync(string protocolIdOrSerialNumber, string newSerialNumber)
    {
        // Same lookup order as GetDeviceFromProtocolIdOrSerialNumber: protocol ID first, then
        // serial number.
        IDevice? device = _devicesManager.GetDeviceByProtocolId(protocolIdOrSerialNumber);
        if (device == null)
        {
            device = _devicesManager.GetDeviceBySerialNumber(protocolIdOrSerialNumber);
        }

        if (device == null)
        {
            // A missing device is only logged as a warning; the caller gets no error.
            _logger.LogWarning("Failed to retrieve conencted device {0} to change its serial number", protocolIdOrSerialNumber);
            return;
        }

        await device.AtDevice.ChangeSerialNumberToolAsync(newSerialNumber);
    }

    public async Task ExecuteRawModbusCommandAsync(string protocolIdOrSerialNumber, string rawCommand)
    {
        // Looks up by protocol ID first, then by serial number, so unidentified devices can also
        // receive the command.
        IDevice? device = _devicesManager.GetDeviceByProtocolId(protocolIdOrSerialNumber);
        if (device == null)
        {
            device = _devicesManager.GetDeviceBySerialNumber(protocolIdOrSerialNumber);
        }

        if (device == null)
        {
            _logger.LogWarning("Failed to retrieve conencted device {0} to execute raw modbus command", protocolIdOrSerialNumber);
            return;
        }

        // The raw command string is passed to the device unchanged.
        await device.AtDevice.ExecuteRawCommandAsync(rawCommand);
    }

    public async Task RestartInBootModeAsync(string protocolIdOrSerialNumber, int timeoutMs)
    {
        // Uses the same two-step lookup; a missing device only logs a warning.
        IDevice? device = _devicesManager.GetDeviceByProtocolId(protocolIdOrSerialNumber);
        if (device == null)
        {
            device = _devicesManager.GetDeviceBySerialNumber(protocolIdOrSerialNumber);
        }

        if (device == null)
        {
            _logger.LogWarning("Failed to find connected device {id} to restart in boot mode", protocolIdOrSerialNumber);
            return;
        }

        // timeoutMs is forwarded unchanged to the device's restart.
        await device.AtDevice.RestartInBootMode(timeoutMs);
    }

    public async Task RestartInApplicationModeAsync(string protocolIdOrSerialNumber, int timeoutMs)
    {
        // Uses the same two-step lookup as the boot mode restart, including the warning when no
        // device matches.
        IDevice? device = _devicesManager.GetDeviceByProtocolId(protocolIdOrSerialNumber);
        if (device == null)
        {
            device = _devicesManager.GetDeviceBySerialNumber(protocolIdOrSerialNumber);
        }

        if (device == null)
        {
            _logger.LogWarning("Failed to find connected device {id} to restart in application mode", protocolIdOrSerialNumber);
            return;
        }

        // timeoutMs is forwarded unchanged to the device's restart.
        await device.AtDevice.RestartInApplicationMode(timeoutMs);
    }
}
