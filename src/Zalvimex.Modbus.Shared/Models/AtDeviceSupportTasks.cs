using Zalvimex.Modbus.Shared.Models.Enums;

namespace Zalvimex.Modbus.Shared.Models;

/// <summary>
/// Support tasks the cloud asks of a device, each run by the device's background worker. The tasks
/// that restart the device do not treat its disconnection as the end of the device.
/// </summary>
public static class AtDeviceSupportTasks
{
    public static Task ChangeSerialNumberToolAsync(this IAtDevice device, string newSerialNumber) =>
        device.ExecuteSupportBackgroundTaskAsync(BackgroundTaskType.ChangeSerialNumber, false, device.ChangeSerialNumberBgWorker,
            new ChangeSerialNumberBgWorkerArgs { ProtocolId = device.ProtocolId, SerialNumber = device.SerialNumber, NewSerialNumber = newSerialNumber });

    public static Task ExecuteRawCommandAsync(this IAtDevice device, string rawCommand) =>
        device.ExecuteSupportBackgroundTaskAsync(BackgroundTaskType.ExecuteRawModbusCommand, true, device.ExecuteRawModbusCommandBgWorker,
            new ExecuteRawModbusCommandBgWorkerArgs { RawCommand = rawCommand });

    public static Task RestartInBootMode(this IAtDevice device, int timeoutMs) =>
        device.ExecuteSupportBackgroundTaskAsync(BackgroundTaskType.RestartInBootMode, false, device.EnterBootModeSupportBgWorker,
            new BootModeSupportBgWorkerArgs { TimeoutMs = timeoutMs });

    public static Task RestartInApplicationMode(this IAtDevice device, int timeoutMs) =>
        device.ExecuteSupportBackgroundTaskAsync(BackgroundTaskType.RestartInApplicationMode, false, device.EnterAppModeSupportBgWorker,
            new AppModeSupportBgWorkerArgs { TimeoutMs = timeoutMs });
}
