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
        MD5 sec = new MD5CryptoServiceProvider();
        ASCIIEncoding enc = new ASCIIEncoding();

        // ASCII encoding turns non-ASCII characters in host or user names into '?', so such names
        // can hash alike.
        byte[] bt = enc.GetBytes(s);

        return GetHexString(sec.ComputeHash(bt));
    }

    private static string GetHexString(byte[] bt) {
        string s = string.Empty;

        for (int i = 0; i < bt.Length; i++) {
            byte b = bt[i];
            int n = b;
            // Low nibble; n2 below is the high nibble, written first, with uppercase letters for
            // 10 to 15.
            int n1 = n & 15;
            int n2 = (n >> 4) & 15;

            if (n2 > 9) {
                s += ((char)(n2 - 10 + 0x41)).ToString();
            } else {
                s += n2.ToString();
            }

            if (n1 > 9) {
                s += ((char)(n1 - 10 + 0x41)).ToString();
            } else {
                s += n1.ToString();
            }

            // A dash after every second byte except the last: 16 MD5 bytes give eight groups of
            // four hex digits, e.g. "0A1B-2C3D-…".
            if ((i + 1) != bt.Length && (i + 1) % 2 == 0) {
                s += "-";
            }
        }
        return s;
    }
}
