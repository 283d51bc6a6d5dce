/*
 * Runs firmware and database updates on devices found by protocol id or serial number, and records
 * each outcome in a remote update history. The public update methods require a connected user,
 * then hand the device two callbacks: DownloadUpdateFilesAsync to fetch files and
 * SendUpdateHistoryLine to report each result. Files come either from one update chosen by the
 * caller or from the list the gateway returns for the device's current versions. Each file is
 * streamed to disk, checked against its expected hash, and deleted on any failure.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Business.Shared.Models;
using Zalvimex.Common.Shared;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Modbus.Shared.Models.Updates;
using Zalvimex.Services.Shared.Interfaces;
using Zalvimex.Services.Shared.Models.BaseService;
using UpdateAPI.Domain.Models.DTOs;

namespace Zalvimex.Business.Businesses;

public class UpdatesBusiness : IUpdatesBusiness
{
    private readonly ILogger<UpdatesBusiness> _logger;
    private readonly IUsersManager _usersManager;
    /// <summary>
    /// Appended to every history detail message so that each record shows which application version
    /// ran the update.
    /// </summary>
    private readonly string _currentZalvimexVersion;
    private readonly IStringLocalizer<Resources> _stringLocalizer;
    private readonly IDevicesManager _devicesManager;
    /// <summary>
    /// Gateway client used for two things: posting history lines and asking which updates apply to
    /// a device.
    /// </summary>
    private readonly IGatewayService _updatesService;

    public UpdatesBusiness(ILogger<UpdatesBusiness> logger, IDevicesManager devicesManager,
        IGatewayService updatesService, IStringLocalizer<Resources> stringLocalizer,
        IUsersManager usersManager, string currentZalvimexVersion)
    {
        _logger = logger;
        _devicesManager = devicesManager;
        _updatesService = updatesService;
        _stringLocalizer = stringLocalizer;
        _usersManager = usersManager;
        _currentZalvimexVersion = currentZalvimexVersion;
    }

    public async Task UpdateDeviceByProtocolIdAsync(string protocolId)
    {
        // Fails with NullReferenceException when no user is connected, before any device lookup,
        // because every history line needs a username.
        string usernameConnected = await _usersManager.GetConnectedUserNameAsync() ?? throw new NullReferenceException("Cannot proceed to an update without user connected");
        IDevice? device = _devicesManager.GetDeviceByProtocolId(protocolId);
        if (device is null) return;

        // Passing null as the specific file makes the download callback ask the gateway for every
        // applicable update instead of fetching a single one.
        await device.AtDevice.UpdateDeviceAsync(new(DownloadUpdateFilesAsync),
            (updateFile, localSerialNumber, isSuccess, error) => SendUpdateHistoryLine(usernameConnected, updateFile, localSerialNumber, isSuccess, error),
            null);
    }

    public async Task UpdateDeviceBySnAsync(string serialNumber)
    {
        string usernameConnected = await _usersManager.GetConnectedUserNameAsync() ?? throw new NullReferenceException("Cannot proceed to an update without user connected");
        IDevice? device = _devicesManager.GetDeviceBySerialNumber(serialNumber);
        if (device is null) return;
        // Returns without doing anything while the device is busy with a background task, so two
        // updates never start on it at once.
        if (device.IsBackgroundTaskRunning()) return;

        await device.AtDevice.UpdateDeviceAsync(new(DownloadUpdateFilesAsync),
            (updateFile, localSerialNumber, isSuccess, error) => SendUpdateHistoryLine(usernameConnected, updateFile, localSerialNumber, isSuccess, error),
            null);
    }

    public async Task UpdateDeviceBySnAsync(string serialNumber, DeviceUpdateDTO update)
    {
        string usernameConnected = await _usersManager.GetConnectedUserNameAsync() ?? throw new NullReferenceException("Cannot proceed to an update without user connected");
        IDevice? device = _devicesManager.GetDeviceBySerialNumber(serialNumber);
        if (device is null) return;
        if (device.IsBackgroundTaskRunning()) return;

        // The package name is the text after the last '/', and its third character selects the
        // update type. For example, "pkg/ABDx" gives "ABDx", where [2] is 'D', so the database
        // version is used as the starting version.
        string packageName = update.UpdateInfos.Name.Split("/").Last();
        if (string.IsNullOrEmpty(packageName)) return;
        if (packageName.Length < 4) return;

        char updateType = packageName[2];
        string? updateFromVersion = null;
        if (updateType == 'D') updateFromVersion = device.AtDevice.FirstDatabaseVersion;
        // 'A' and 'F' packages start from the device's software version. For any other letter,
        // updateFromVersion stays null.
        if (updateType is 'A' or 'F') updateFromVersion = device.AtDevice.SoftwareVersion;

        UpdateFile specificUpdateFile = CreateUpdateFile(updateFromVersion!, update.UpdateInfos.Name, new(update.MediaLink), update.UpdateInfos.Hash);

        await device.AtDevice.UpdateDeviceAsync(new(DownloadUpdateFilesAsync), (updateFile, localSerialNumber, isSuccess, error) =>
            SendUpdateHistoryLine(usernameConnected, updateFile, localSerialNumber, isSuccess, error),
            specificUpdateFile);
    }

    /// <summary>
    /// Builds one history record and returns whether the gateway accepted it. Example: a failure
    /// with error "Timeout" while the application version is "2.1" gives the details "Timeout
    /// (Zalvimex: 2.1)". A success gives "Update success (Zalvimex: 2.1)". UpdateDate uses local
    /// time.
    /// </summary>
    private async Task<bool> SendUpdateHistoryLine(string usernameConnected, UpdateFile updateFile, string serialNumber, bool isSuccess, string error = "")
    {
        string detailMessage = isSuccess ? "Update success" : error;
        detailMessage += $" (Zalvimex: {_currentZalvimexVersion})";

        UpdateHistoryDTO updateHistory = new()
        {
            Success = isSuccess,
            Subject = serialNumber,
            Username = usernameConnected,
            UpdateDate = DateTime.Now,
            FromVersion = updateFile.FromVersion ?? string.Empty,
            ToVersion = updateFile.ToVersion ?? string.Empty,
            Details = detailMessage
        };

        GenericCallResult<NoOutputService> postResult =
            await _updatesService.PostUpdateHistoryLineAsync(updateHistory);
        return postResult.IsSuccess();
    }

    /// <summary>
    /// ToVersion receives the package name. UpdateFileName is a new GUID, so every download gets
    /// its own local file name.
    /// </summary>
    private static UpdateFile CreateUpdateFile(string fromVersion, string toVersion, Uri mediaLink, string expectedHash)
    {
        return new()
        {
            FromVersion = fromVersion,
            ToVersion = toVersion,
            MediaLink = mediaLink,
            UpdateFileName = Guid.NewGuid().ToString(),
            ExpectedHash = expectedHash
        };
    }

    /// <summary>
    /// Streams the file to its local path in 8 KB chunks, reports progress, then checks the hash. A
    /// download error, a bad HTTP status or a hash mismatch deletes the file and returns false.
    /// </summary>
    private async Task<bool> DownloadSpecificUpdateFileAsync(UpdateFile specificUpdateFile, Action<int, string, bool> progressReporter)
    {
        try
        {
            using HttpClient httpClient = new();
            using HttpResponseMessage response = await httpClient.GetAsync(specificUpdateFile.MediaLink, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            // When the server sends no Content-Length, the size is -1 and no progress is reported
            // during the download.
            long totalBytes = response.Content.Headers.ContentLength ?? -1L;
            using Stream contentStream = await response.Content.ReadAsStreamAsync();
            await using (FileStream fileStream = new(specificUpdateFile.GetFullFileName(), FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
            {
                byte[] buffer = new byte[8192];
                long totalBytesRead = 0;
                int bytesRead;
                while ((bytesRead = await contentStream.ReadAsync(buffer)) != 0)
                {
                    await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead));
                    totalBytesRead += bytesRead;
                    if (totalBytes > 0)
                    {
                        // Progress is on a 0–10 scale. Example: 4096 of 8192 bytes gives 409600 /
                        // 8192 = 50, and 50 / 10 = 5.
                        int currentProgress = (int)(totalBytesRead * 100 / totalBytes) / 10;
                        progressReporter(currentProgress, _stringLocalizer["Update_DownloadingFileTo", specificUpdateFile.GetFullFileName()], false);
                    }
                }
            }

            // The hash is checked only after the file stream block has closed, so every written
            // byte is on disk when the check reads it.
            if (!specificUpdateFile.MatchesExpectedHash())
            {
                _logger.LogError("Update file {UpdateName} rejected: its SHA-512 does not match the one given by the server", specificUpdateFile.ToVersion);
                specificUpdateFile.DeleteUpdateFile();
                return false;
            }
        }
        catch (Exception e)
        {
            _logger.LogError("Failed to get update file from server: " + e.Message);
            specificUpdateFile.DeleteUpdateFile();
            return false;
        }
        return true;
    }

    /// <summary>
    /// A specific file is downloaded alone. Otherwise the gateway's list is downloaded in order.
    /// </summary>
    private async Task<(bool success, List<UpdateFile> updateFile)> DownloadUpdateFilesAsync(IAtDevice device, Action<int, string, bool> progressReporter, UpdateFile? specificUpdateFile)
    {
        if (specificUpdateFile is not null)
        {
            if (await DownloadSpecificUpdateFileAsync(specificUpdateFile, progressReporter))
                return (true, [specificUpdateFile]);
            else
                return (false, []);
        }

        GenericCallResult<List<DeviceUpdateDTO>> updates = await RetrieveDeviceUpdatesAsync(device);
        // A failed gateway call is reported as failure with an empty list.
        if (!updates.IsSuccess()) return (false, new List<UpdateFile>());

        List<UpdateFile> updateFiles = [];
        // When the call succeeds but returns no data, the loop is skipped and the result is
        // success with an empty list.
        foreach (DeviceUpdateDTO update in updates.data ?? new List<DeviceUpdateDTO>())
        {
            Uri mediaLink = new(update.MediaLink);
            UpdateFile updateFile = CreateUpdateFile(update.RequestedVersion, update.UpdateInfos.Name, mediaLink, update.UpdateInfos.Hash);
            // The first failed download stops the loop and returns an empty list, so the caller
            // never receives a partial set.
            if (!await DownloadSpecificUpdateFileAsync(updateFile, progressReporter)) return (false, new List<UpdateFile>());
            updateFiles.Add(updateFile);
        }
        return (true, updateFiles);
    }

    private async Task<GenericCallResult<List<DeviceUpdateDTO>>> RetrieveDeviceUpdatesAsync(IAtDevice device)
    {
        // Groups the versions to check under the device's serial number. The software version is
        // always included. The first database version is added only when the database is
        // compatible and the version is non-empty.
        Dictionary<string, List<string>> snPerVersions = new() { { device.SerialNumber, [device.SoftwareVersion] } };
        if (device.IsCompatibleDatabase && !string.IsNullOrEmpty(device.FirstDatabaseVersion))
            snPerVersions[device.SerialNumber].Add(device.FirstDatabaseVersion);

        return await _updatesService.GetUpdateLinkAsync(snPerVersions, false);
    }

    /// <summary>
    /// Looks up which updates are available without installing them. The updates are attached to
    /// the device only when the gateway call succeeds. An unknown serial number is ignored.
    /// </summary>
    public async Task RetrieveDeviceUpdatesAsync(string serialNumber)
    {
        IDevice? device = _devicesManager.GetDeviceBySerialNumber(serialNumber);
        if (device is null) return;

        GenericCallResult<List<DeviceUpdateDTO>> update = await RetrieveDeviceUpdatesAsync(device.AtDevice);
        if (update.IsSuccess()) _devicesManager.AttachUpdatesToDevice(serialNumber, update.data ?? new List<DeviceUpdateDTO>());
    }
}
