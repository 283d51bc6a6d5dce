/*
 * Reads the application version as text from six words at 0xA5D0. The raw bytes are decoded as
 * UTF-8 and then stripped of padding and control characters. It returns false and leaves an empty
 * string when Protocol is missing, the read fails, or the device rejects the address.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Zalvimex.Modbus.AtExceptions;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;

namespace Zalvimex.Modbus.AtInterfaces;

// ReSharper disable InconsistentNaming
public class VersionAtInterface : BaseAtInterface, IVersionAtInterface
{
  private readonly ILogger<VersionAtInterface> _logger;

  // BASIC CST

  // Constantes
  public static readonly ushort ITF_IDENT_COMPATIBLE_CODE = 0x0B;
  private static readonly ushort ITF_VERSION_APP_VERSION = 0xA5D0;

  public VersionAtInterface(ILogger<VersionAtInterface> logger)
  {
    _logger = logger;
  }

  // Methodes

  public override ushort GetCompatibilityCode() => ITF_IDENT_COMPATIBLE_CODE;

  public bool GetSoftwareVersion(out string applicationVersion)
  {
    applicationVersion = string.Empty;
    if (Protocol == null)
    {
      _logger.LogError("Protocol is not set");
      return false;
    }

    var isSucceded = false;

    try
    {
      // Six words are 12 bytes, so the version can be at most 12 bytes of UTF-8.
      isSucceded = Protocol.ReadNMots(6, ITF_VERSION_APP_VERSION, out var data);

      if (isSucceded)
      {
        // TrimEnd removes only trailing NUL padding, e.g. "1.2.3" followed by seven NULs becomes
        // "1.2.3".
        var version = Encoding.UTF8.GetString(data.ToArray()).TrimEnd('\0');
        // Removes any remaining Unicode "other" characters (control, format, unassigned) anywhere
        // in the string, including NULs that were not at the end.
        applicationVersion = Regex.Replace(version, @"\p{C}+", string.Empty);
      }
    }
    catch (IllegalDataAddress e)
    {
      _logger.LogDebug("Function not supported by the device");
      return false;
    }

    if (!isSucceded)
    {
      _logger.LogError("Failed to get device application version");
    }

    return isSucceded;
  }
}
