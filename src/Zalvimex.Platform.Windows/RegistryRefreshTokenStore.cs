/*
 * Keeps a single refresh token in the current user's registry, encrypted with DPAPI in the
 * current-user scope plus fixed entropy bytes. Only the same Windows user can decrypt it, and
 * Protect and Unprotect must be given the same entropy. Load, Save and Clear each also delete an
 * older "Token" value. Load wipes the stored token whenever reading or decrypting fails. None of
 * the three throws: failures are logged, and Load then returns an empty string.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Zalvimex.Authentication.Shared.Interfaces;
using System;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

namespace Zalvimex.Platform.Windows
{
    /// <summary>
    /// Registry-backed refresh token storage.
    /// Tokens are encrypted with DPAPI for the current user.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class RegistryRefreshTokenStore : IRefreshTokenStore
    {
        private const string _defaultRegeditKey = @"SOFTWARE\Zalvimex";
        private const string _regeditKeyRefreshTokenField = "RefreshToken";
        private const string _regeditKeyLegacyTokenField = "Token";
        private readonly ILogger<RegistryRefreshTokenStore> _logger;

        private readonly string _regeditKey;
        public RegistryRefreshTokenStore(ILogger<RegistryRefreshTokenStore> logger) : this(logger, _defaultRegeditKey)
        {
        }

        /// <summary>
        /// Lets a caller point the store at a different subkey instead of the default one.
        /// </summary>
        internal RegistryRefreshTokenStore(ILogger<RegistryRefreshTokenStore> logger, string regeditKey)
        {
            _logger = logger;
            _regeditKey = regeditKey;
        }

        public string Load()
        {
            try
            {
                using RegistryKey? key = Registry.CurrentUser.OpenSubKey(_regeditKey, writable: true);
                if (key is null)
                {
                    return string.Empty;
                }

                // migrate from old software version
                key.DeleteValue(_regeditKeyLegacyTokenField, throwOnMissingValue: false);

                // Only a binary value counts; a value of any other kind is treated as no token.
                if (key.GetValue(_regeditKeyRefreshTokenField) is not byte[] encrypted)
                {
                    return string.Empty;
                }

                byte[] decrypted = ProtectedData.Unprotect(encrypted, _entropy, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(decrypted);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to retrieve refresh token from registry: {ex.Message}");
                // A stored value that cannot be decrypted would fail the same way on every later
                // Load, so it is removed here.
                Clear();
                return string.Empty;
            }
        }

        public void Save(string refreshToken)
        {
            // Saving a null or empty token removes the stored token instead of encrypting an empty
            // string.
            if (string.IsNullOrEmpty(refreshToken))
            {
                Clear();
                return;
            }

            try
            {
                byte[] encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes(refreshToken), _entropy, DataProtectionScope.CurrentUser);
                using RegistryKey key = Registry.CurrentUser.CreateSubKey(_regeditKey);
                key.SetValue(_regeditKeyRefreshTokenField, encrypted, RegistryValueKind.Binary);
                key.DeleteValue(_regeditKeyLegacyTokenField, throwOnMissingValue: false);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to store refresh token in registry: {ex.Message}");
            }
        }

        public void Clear()
        {
            try
            {
                using RegistryKey? key = Registry.CurrentUser.OpenSubKey(_regeditKey, writable: true);
                key?.DeleteValue(_regeditKeyRefreshTokenField, throwOnMissingValue: false);
                key?.DeleteValue(_regeditKeyLegacyTokenField, throwOnMissingValue: false);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to clear refresh token from registry: {ex.Message}");
            }
        }

        /// <summary>
        /// These bytes must stay unchanged. With different entropy, every previously saved token
        /// fails to decrypt, and Load then clears it.
        /// </summary>
        private static readonly byte[] _entropy = Encoding.UTF8.GetBytes("Zalvimex.RefreshToken");
    }
}
