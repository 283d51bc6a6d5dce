/*
 * Reads and sets the device's tool mode through a DeviceModeDTO at register 0xD03D, which serves
 * for both the read and the write. Both directions size the transfer as the DTO's marshalled size
 * halved. ReadToolMode casts the device value to ToolModes. SetToolMode stamps
 * CURRENT_ZALVIMEX_VERSION into the DTO, allows a single attempt, and restores the retry count in
 * a finally block.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Zalvimex.Modbus.AtExceptions;
using Zalvimex.Modbus.Shared.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models.DTOs.ZalvimexModeAtInterface;
using Zalvimex.Modbus.Shared.Models.Enums.ZalvimexModeAtInterface;

namespace Zalvimex.Modbus.AtInterfaces;

// ReSharper disable InconsistentNaming
public class ZalvimexModeAtInterface : BaseAtInterface, IZalvimexModeAtInterface
{
  private readonly ILogger<ZalvimexModeAtInterface> _logger;

  // BASIC CST

  // Constantes
  private static readonly ushort ITF_ZALVIMEX_MODE_AVAILABLE = 0x3D;
  private static readonly ushort ITF_STD_R_MODE = 0xD03D;
  private static readonly ushort ITF_STD_W_MODE = 0xD03D;

  /// <summary>
  /// Written into fZalvimexVersion on every SetToolMode call.
  /// </summary>
  private static readonly ushort CURRENT_ZALVIMEX_VERSION = 2;

  public ZalvimexModeAtInterface(ILogger<ZalvimexModeAtInterface> logger)
  {
    _logger = logger;
  }

  // Methodes

  public override ushort GetCompatibilityCode() => ITF_ZALVIMEX_MODE_AVAILABLE;

  public bool ReadToolMode(out ToolModes toolMode)
  {
    // toolMode stays None when Protocol is missing, the read fails, or the address is rejected.
    toolMode = ToolModes.None;
    DeviceModeDTO deviceModeDto = new();

    if (Protocol == null)
    {
      _logger.LogError("Protocol is not set");
      return false;
    }

    var isSucceed = false;

    try
    {
      isSucceed = Protocol.ReadNMots((ushort)(Marshal.SizeOf(deviceModeDto) / 2), ITF_STD_R_MODE, out var data);

      if (isSucceed)
      {
        deviceModeDto = BytesHelpers.ByteArrayToStructure<DeviceModeDTO>(data);
        // The cast is not checked, so a device value with no matching ToolModes member passes
        // through as that number.
        toolMode = (ToolModes)deviceModeDto.fDeviceMode;
      }
    }
    catch (IllegalDataAddress e)
    {
      _logger.LogDebug("Function not supported by the device");
      return false;
    }

    if (!isSucceed)
    {
      _logger.LogError("Failed to get device mode");
    }

    return isSucceed;
  }

  public bool SetToolMode(ToolModes mode)
  {
    if (Protocol == null)
    {
      _logger.LogError("Protocol is not set");
      return false;
    }

    var isSuccesfull = false;

    try
    {
      // One attempt only, because a mode switch may make the device stop answering and retries
      // would just pile up. The retry count is restored whatever the outcome.
      Protocol.SetMaxRetryCount(1);

      // The enum value is narrowed to ushort for the register.
      var deviceModeDto = new DeviceModeDTO
      {
        fDeviceMode = (ushort)mode,
        fZalvimexVersion = CURRENT_ZALVIMEX_VERSION,
      };
      isSuccesfull = Protocol.WriteNMots((ushort)(Marshal.SizeOf(deviceModeDto) / 2), ITF_STD_W_MODE, BytesHelpers.RawSerialize(deviceModeDto), true);
    }
    catch (IllegalDataAddress e)
    {
      _logger.LogDebug("Function not supported by the device");
      return false;
    }
    finally
    {
      // The finally block also runs on the early return from the catch block and on any other
      // exception, so the retry count is always restored.
      Protocol.RestoreMaxRetryCount();
    }

    if (!isSuccesfull)
    {
      _logger.LogError($"Failed to set {mode} mode");
    }

    return isSuccesfull;
  }
}
