using System.Security.Cryptography;
using System.Text;

namespace Zalvimex.Common.Shared.Helpers;

public static class SHA {
    /// <summary>
    /// Generates SHA512 hash for the given stream
    /// </summary>
    /// <param name="inputStream">Stream containing that needs to hashed</param>
    public static string GenerateSHA512String(Stream inputStream) {
        using SHA512 sha512 = SHA512.Create();

        byte[] hash = sha512.ComputeHash(inputStream);
        return GetStringFromHash(hash);
    }

    private static string GetStringFromHash(byte[] hash) {
        StringBuilder stringBuilder = new();
        // "X2" gives two uppercase hex digits per byte, so 64 bytes give 128 characters.
        for (int i = 0; i < hash.Length; i++)
            stringBuilder.Append(hash[i].ToString("X2"));

        return stringBuilder.ToString();
    }
}
