/*
 * Stands in for three business interfaces with one recorder, so the SignalR receivers can be
 * tested by the calls they make without touching devices or updates. Each member adds one
 * space-joined line of its name and arguments to a thread-safe queue and completes at once with
 * true. Tests read the lines in arrival order with Next. CheckCompatibility is the only member
 * that records nothing; it throws instead.
 */
using System.Collections.Concurrent;
using UpdateAPI.Domain.Models.DTOs;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Common.Shared.Models;
using Zalvimex.Services.Shared.Models.Requests.Compatibility;

namespace Zalvimex.WebSocket.Tests;

/// <summary>Records each business call the receivers make, as "Method arg arg".</summary>
public sealed class RecordingBusiness : IDevicesBusiness, IUpdatesBusiness, IZalvimexBusiness
{
    /// <summary>
    /// BlockingCollection defaults to a first-in first-out queue, so calls added from the
    /// receivers' threads come out in the order they arrived.
    /// </summary>
    public BlockingCollection<string> Calls { get; } = new();

    private Task<bool> Record(params object?[] call)
    {
        // Join writes each argument with ToString and a null as empty; for example,
        // ("RestartInBootModeAsync", "SN1", 5000) becomes "RestartInBootModeAsync SN1 5000".
        Calls.Add(string.Join(' ', call));
        return Task.FromResult(true);
    }

    /// <summary>
    /// Waits up to 15 seconds for a call; on timeout it returns the word nothing, so a failed
    /// equality assertion shows that instead of hanging.
    /// </summary>
    public string Next() => Calls.TryTake(out var call, TimeSpan.FromSeconds(15)) ? call : "nothing";

    public Task<bool> IsConnected(string serialNumber) => Record(nameof(IsConnected), serialNumber);
    public Task IdentifyDeviceAsync(string protocolId) => Record(nameof(IdentifyDeviceAsync), protocolId);
    public Task CheckDeviceReadyAsync(string serialNumber) => Record(nameof(CheckDeviceReadyAsync), serialNumber);
    public Task SynchronizeDeviceAsync(string serialNumber) => Record(nameof(SynchronizeDeviceAsync), serialNumber);
    public Task<bool> EjectDeviceAsync(string protocolIdOrSerialNumber) => Record(nameof(EjectDeviceAsync), protocolIdOrSerialNumber);
    public Task RemoveDeviceByProtocolIdAsync(string protocolId) => Record(nameof(RemoveDeviceByProtocolIdAsync), protocolId);
    public Task RemoveDeviceBySerialNumberAsync(string serialNumber) => Record(nameof(RemoveDeviceBySerialNumberAsync), serialNumber);
    public Task<bool> RetrieveSeriesRelatedToDevice(string serialNumber) => Record(nameof(RetrieveSeriesRelatedToDevice), serialNumber);
    public Task SendConnectedDevicesAsync() => Record(nameof(SendConnectedDevicesAsync));
    public Task ChangeSerialNumberAsync(string protocolIdOrSerialNumber, string newSerialNumber) => Record(nameof(ChangeSerialNumberAsync), protocolIdOrSerialNumber, newSerialNumber);
    public Task ExecuteRawModbusCommandAsync(string protocolIdOrSerialNumber, string rawCommand) => Record(nameof(ExecuteRawModbusCommandAsync), protocolIdOrSerialNumber, rawCommand);
    public Task RestartInBootModeAsync(string protocolIdOrSerialNumber, int timeoutMs) => Record(nameof(RestartInBootModeAsync), protocolIdOrSerialNumber, timeoutMs);
    public Task RestartInApplicationModeAsync(string protocolIdOrSerialNumber, int timeoutMs) => Record(nameof(RestartInApplicationModeAsync), protocolIdOrSerialNumber, timeoutMs);
    public Task RetrieveDeviceUpdatesAsync(string serialNumber) => Record(nameof(RetrieveDeviceUpdatesAsync), serialNumber);
    public Task UpdateDeviceByProtocolIdAsync(string protocolId) => Record(nameof(UpdateDeviceByProtocolIdAsync), protocolId);
    public Task UpdateDeviceBySnAsync(string serialNumber) => Record(nameof(UpdateDeviceBySnAsync), serialNumber);
    /// <summary>
    /// This overload also records the update's media link, name, version and hash, under the same
    /// method name as the overload without an update.
    /// </summary>
    public Task UpdateDeviceBySnAsync(string serialNumber, DeviceUpdateDTO update) => Record(nameof(UpdateDeviceBySnAsync), serialNumber, update.MediaLink, update.UpdateInfos.Name, update.UpdateInfos.Version, update.UpdateInfos.Hash);
    /// <summary>
    /// The returned task is dropped; Record has already added the line by the time it returns.
    /// </summary>
    public void UpdateZalvimex() => Record(nameof(UpdateZalvimex));
    public Task<CompatibilityResponse> CheckCompatibility(OperatingDetails systemDetails, string optVersion) => throw new NotSupportedException();
}
