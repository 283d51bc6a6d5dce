// Stand-in for DPAPI (System.Security.Cryptography.ProtectedData) for the net10.0 build of
// Zalvimex.Platform.Windows. Data is sealed with AES-GCM under a random per-user master key kept
// beside the stand-in registry file (protecteddata.key, created on first use, readable by the user
// only); the optional entropy is authenticated with it. Only the same user's key and entropy open
// a blob again; anything else throws CryptographicException, as Windows does.
using Microsoft.Win32;

namespace System.Security.Cryptography;

public enum DataProtectionScope
{
    CurrentUser = 0,
}

public static class ProtectedData
{
    // Blob layout: version (1 byte), nonce (12), tag (16), cipher text.
    private const byte Version = 1;
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private const int HeaderSize = 1 + NonceSize + TagSize;

    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        ArgumentNullException.ThrowIfNull(userData);
        byte[] blob = new byte[HeaderSize + userData.Length];
        blob[0] = Version;
        RandomNumberGenerator.Fill(blob.AsSpan(1, NonceSize));
        using var aes = new AesGcm(MasterKey(), TagSize);
        aes.Encrypt(blob.AsSpan(1, NonceSize), userData, blob.AsSpan(HeaderSize), blob.AsSpan(1 + NonceSize, TagSize), optionalEntropy);
        return blob;
    }

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        ArgumentNullException.ThrowIfNull(encryptedData);
        if (encryptedData.Length < HeaderSize || encryptedData[0] != Version)
        {
            throw new CryptographicException("The data is invalid.");
        }

        byte[] userData = new byte[encryptedData.Length - HeaderSize];
        using var aes = new AesGcm(MasterKey(), TagSize);
        aes.Decrypt(encryptedData.AsSpan(1, NonceSize), encryptedData.AsSpan(HeaderSize), encryptedData.AsSpan(1 + NonceSize, TagSize), userData, optionalEntropy);
        return userData;
    }

    private static byte[] MasterKey()
    {
        string file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Registry.StandInFile))!, "protecteddata.key");
        if (!File.Exists(file))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            string temporary = $"{file}.{Environment.ProcessId}.tmp";
            using (var stream = new FileStream(temporary, new FileStreamOptions
            {
                Mode = FileMode.Create,
                Access = FileAccess.Write,
                UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite,
            }))
            {
                stream.Write(RandomNumberGenerator.GetBytes(32));
            }

            try
            {
                File.Move(temporary, file, overwrite: false);
            }
            catch (IOException) when (File.Exists(file))
            {
                // Another process made its key first: that one is kept.
                File.Delete(temporary);
            }
        }

        return File.ReadAllBytes(file);
    }
}
