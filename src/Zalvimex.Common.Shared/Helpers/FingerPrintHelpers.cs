using System.Security.Cryptography;
using System.Text;

using Zalvimex.Common.Shared.Platform;

namespace Zalvimex.Common.Shared.Helpers;

public static class FingerPrintHelpers {
    /// <summary>
    /// Cached for the process; an empty string means not yet computed.
    /// </summary>
    private static string _fingerPrint = String.Empty;

    /// <summary>
    /// A hashed fingerprint of this machine, used to distinguish the simulated devices
    /// two machines would otherwise both produce. The underlying hardware description
    /// comes from the host through <see cref="Platform.IMachineFingerprint"/>.
    /// </summary>
    public static string GetOuid() {
        // Not synchronized, so concurrent first calls may each hash, giving the same result.
        if (string.IsNullOrEmpty(_fingerPrint)) {
            _fingerPrint = GetHash(ZalvimexPlatform.Fingerprint.GetHardwareDescription());
        }

        return _fingerPrint;
    }

    private static string GetHash(string s) {
#pragma warning disable
        MD5 md5 = new MD5CryptoServiceProvider();
        ASCIIEncoding ascii = new ASCIIEncoding();

        // ASCII encoding turns non-ASCII characters in host or user names into '?', so such names
        // can hash alike.
        byte[] bytes = ascii.GetBytes(s);

        return GetHexString(md5.ComputeHash(bytes));
    }

    private static string GetHexString(byte[] bytes) {
        string s = string.Empty;

        for (int i = 0; i < bytes.Length; i++) {
            // The high nibble is written first, with uppercase letters for 10 to 15.
            int lowNibble = bytes[i] & 15;
            int highNibble = (bytes[i] >> 4) & 15;

            if (highNibble > 9) {
                s += ((char)(highNibble - 10 + 'A')).ToString();
            } else {
                s += highNibble.ToString();
            }

            if (lowNibble > 9) {
                s += ((char)(lowNibble - 10 + 'A')).ToString();
            } else {
                s += lowNibble.ToString();
            }

            // A dash after every second byte except the last: 16 MD5 bytes give eight groups of
            // four hex digits, e.g. "0A1B-2C3D-…".
            if ((i + 1) != bytes.Length && (i + 1) % 2 == 0) {
                s += "-";
            }
        }
        return s;
    }
}
