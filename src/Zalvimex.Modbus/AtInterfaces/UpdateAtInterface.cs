/*
 * Reads the device's update information block and writes memory chunks to it. GetInfo sizes its
 * read from the marshalled layout of UpdateInformationDTO and maps the bytes onto that structure.
 * WriteMemory frames a 4-byte target address followed by the payload, padded to an even byte
 * count, and sends it under a 3000 read timeout.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Zalvimex.Modbus.AtExceptions;
using Zalvimex.Modbus.AtInterfaces.Helpers;
using Zalvimex.Modbus.Shared.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models.DTOs.UpdateAtInterface;

namespace Zalvimex.Modbus.AtInterfaces;

// ReSharper disable InconsistentNaming
public class UpdateAtInterface : BaseAtInterface, IUpdateAtInterface
{
  private readonly ILogger<UpdateAtInterface> _logger;

  // BASIC CST

  // Constantes
  private static readonly ushort ITF_MAJ_COMPATIBLE_CODE = 0x0C;

  private static readonly ushort ITF_MAJ_R_MAJ_INFO = 0xa510;
  private static readonly ushort ITF_MAJ_W_MEMORY = 0xa511;

  public UpdateAtInterface(ILogger<UpdateAtInterface> logger)
  {
    _logger = logger;
  }

  // Methodes

  public override ushort GetCompatibilityCode() => ITF_MAJ_COMPATIBLE_CODE;

  public bool GetInfo(out UpdateInformationDTO info)
  {
    info = new UpdateInformationDTO();
    if (Protocol == null)
    {
      _logger.LogError("Protocol is not set");
      return false;
    }

    var isSucceded = false;

    try
    {
      // Word count is the marshalled size halved with integer division, e.g. 20 bytes gives 10
      // words; an odd trailing byte would not be requested.
      isSucceded = Protocol.ReadNMots((ushort)(Marshal.SizeOf<UpdateInformationDTO>() / 2), ITF_MAJ_R_MAJ_INFO, out var data);

      if (isSucceded)
      {
        info = BytesHelpers.ByteArrayToStructure<UpdateInformationDTO>(data);
      }
    }
    catch (IllegalDataAddress e)
    {
      _logger.LogDebug("Function not supported by the device");
      return false;
    }

    if (!isSucceded)
    {
      _logger.LogError("Failed to get information");
    }

    return isSucceded;
  }

  public bool WriteMemory(uint address, byte[] src, int length)
  {
    if (Protocol == null)
    {
      _logger.LogError("Protocol is not set");
      return false;
    }


    // Message = 32 bits address + bytes (+ 1 pad to round up to even if odd)
    var lengthTotalBytes = length % 2 >= 1 ? Convert.ToUInt16(length + 1 + 4) : Convert.ToUInt16(length + 4);

    // Buffer is prefilled with 0xFF, so the pad byte is 0xFF. Example: length 5 gives 5+1+4 = 10
    // bytes (5 words); length 4 gives 8 bytes (4 words).
    var data = Enumerable.Repeat((byte)0xFF, lengthTotalBytes).ToArray();

    // Address bytes are in machine byte order.
    var addressInBytes = BitConverter.GetBytes(address);
    addressInBytes.CopyTo(data, 0);

    // Copies all of src, not just length bytes; src.Length must fit in the space after the address
    // or CopyTo throws.
    src.CopyTo(data,addressInBytes.Length);

    var isSuccesfull = false;

    // The 3000 timeout applies only to this write and is restored on Dispose, exception or not.
    using (var _ = new OnCommandReadTimeout(Protocol, 3000))
    {
      isSuccesfull = Protocol.WriteNMots(Convert.ToUInt16(lengthTotalBytes / 2), ITF_MAJ_W_MEMORY, data, true);
    }

    if (!isSuccesfull)
    {
      _logger.LogError("Failed to write information");
    }


    return isSuccesfull;
  }
}
