/*
 * Tells the device which updates are available by writing an UpdatesAvailableDto as one block at
 * 0xA5AE. The object is serialized to raw bytes with BytesHelpers and the word count is its
 * marshalled size halved. Its compatibility code is 0, the same value the standard interface uses.
 * No device exception is caught here, so IllegalDataAddress reaches the caller.
 */
using System;
using Microsoft.Extensions.Logging;
using Zalvimex.Modbus.AtExceptions;
using Zalvimex.Modbus.Shared.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models.DTOs.UpdateAvailableAtInterface;

namespace Zalvimex.Modbus.AtInterfaces;

// ReSharper disable InconsistentNaming
public class UpdateAvailableAtInterface : BaseAtInterface, IUpdateAvailableAtInterface
{
  private readonly ILogger<UpdateAvailableAtInterface> _logger;

  // BASIC CST

  // Constantes
  public static readonly ushort ITF_STD_COMPATIBLE_CODE = 0; // All types are compatible with standard interface

  private static readonly ushort ITF_IDT_LAST_AVAIL_VERSION = 0xA5AE;

  public UpdateAvailableAtInterface(ILogger<UpdateAvailableAtInterface> logger)
  {
    _logger = logger;
  }

  // Methodes

  public override ushort GetCompatibilityCode() => ITF_STD_COMPATIBLE_CODE;
  public bool SetNewUpdatesAsAvailable(UpdatesAvailableDto freshUpdates)
  {
    if (Protocol == null)
    {
      _logger.LogError("Protocol is not set");
      return false;
    }

    // Word count is Marshal.SizeOf halved, e.g. a 12-byte layout gives 6 words; the byte array
    // from RawSerialize must match that size.
    var isSuccessfull = Protocol.WriteNMots(
                                            Convert.ToUInt16(System.Runtime.InteropServices.Marshal.SizeOf(freshUpdates) / 2),
                                            ITF_IDT_LAST_AVAIL_VERSION,
                                            BytesHelpers.RawSerialize(freshUpdates),
                                            true
                                           );
    if (!isSuccessfull)
    {
      _logger.LogError("Failed to write new updates");
    }

    return isSuccessfull;
  }
}
