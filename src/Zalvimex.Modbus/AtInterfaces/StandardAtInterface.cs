/*
 * Runs the device's standard commands over the Protocol supplied by the base class: probing
 * whether an interface code is supported, and two jump commands. Each method first checks
 * Protocol, logging and returning false when it is null. IsCompatible reads one word and expects
 * the device to echo the address back. The jump and acknowledge writes cap the protocol at a
 * single attempt and restore the retry count afterwards.
 */
using System;
using Microsoft.Extensions.Logging;
using Zalvimex.Modbus.AtExceptions;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;

namespace Zalvimex.Modbus.AtInterfaces;

// ReSharper disable InconsistentNaming
public class StandardAtInterface : BaseAtInterface, IStandardAtInterface
{
  private readonly ILogger<StandardAtInterface> _logger;

  // BASIC CST

  // Constantes
  private static readonly ushort ITF_STD_COMPATIBLE_CODE = 0; // All types are compatible with standard interface
  private static readonly ushort ITF_STD_R_COMPATIBLE = 0x4000;
  private static readonly ushort ITF_STD_JUMP_APPLI = 0x0000;
  private static readonly ushort ITF_STD_JUMP_BOOT = 0x7d01;

  public StandardAtInterface(ILogger<StandardAtInterface> logger)
  {
    _logger = logger;
  }

  // Methodes

  public override ushort GetCompatibilityCode() => ITF_STD_COMPATIBLE_CODE;

  public bool IsCompatible(ushort code)
  {
    if (Protocol == null)
    {
      _logger.LogError("Protocol is not set");
      return false;
    }

    var isCompatible = false;

    try
    {
      // The address is 0x4000 plus the interface code, e.g. code 0x0C gives 0x400C; a code above
      // 0xBFFF pushes the int sum past ushort range and Convert throws OverflowException, which
      // this catch does not handle.
      var address = Convert.ToUInt16(ITF_STD_R_COMPATIBLE + code);

      var isSuccessfull = Protocol.ReadNMots(1, address, out var data);
      if (isSuccessfull)
      {
        // The word is decoded in machine byte order and must equal the requested address, so for
        // 0x400C the device has to return 0x400C to count as compatible.
        var compatibilityCode = BitConverter.ToUInt16(data, 0);
        isCompatible = compatibilityCode == address;
      }
    }
    catch (IllegalDataAddress e)
    {
      _logger.LogDebug("Function not supported by the device");
      return false;
    }

    return isCompatible;
  }

  public bool JumpBoot()
  {
    if (Protocol == null)
    {
      _logger.LogError("Protocol is not set");
      return false;
    }

    // One attempt only for the jump; the normal retry count is restored just after the write
    // returns.
    Protocol.SetMaxRetryCount(1);

    // Writes 0xFF to the coil at 0x7d01.
    var isSuccessfull = Protocol.WriteBit(ITF_STD_JUMP_BOOT, 0xFF);

    Protocol.RestoreMaxRetryCount();

    if (!isSuccessfull)
    {
      _logger.LogError("Failed to jump boot");
    }

    return isSuccessfull;
  }

  public bool JumpApplication()
  {
    if (Protocol == null)
    {
      _logger.LogError("Protocol is not set");
      return false;
    }
    Protocol.SetMaxRetryCount(1);

    UInt16 data = 0x0700;

    // One word, value 0x0700 in machine byte order, to register 0x0000.
    var isSuccessfull = Protocol.WriteNMots(1, ITF_STD_JUMP_APPLI, BitConverter.GetBytes(data), false);

    Protocol.RestoreMaxRetryCount();

    if (!isSuccessfull)
    {
      _logger.LogError("Failed to jump application");
    }

    return isSuccessfull;
  }

  public bool DatabaseWriteMemoryACK()
  {
    if (Protocol == null)
    {
      _logger.LogError("Protocol is not set");
      return false;
    }

    Protocol.SetMaxRetryCount(1);

    UInt16 data = 0x700;

    // Same write as JumpApplication: 0x700 equals 0x0700, to the same register.
    var isSuccessfull = Protocol.WriteNMots(1, ITF_STD_JUMP_APPLI, BitConverter.GetBytes(data), false);

    Protocol.RestoreMaxRetryCount();

    if (!isSuccessfull)
    {
      _logger.LogError("Failed to beep");
    }

    return isSuccessfull;
  }
}
