using System;
using System.Collections.Concurrent;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace Zalvimex.Views.Converters
{
    /// <summary>
    /// Converter that transforms a card serial number into a Bitmap object.
    /// </summary>
    public class SerialNumberToImageConverter : IValueConverter
    {
        /// <summary>
        /// Shared across all instances: each resolved asset path is decoded into a Bitmap once and
        /// reused for the life of the process.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Bitmap> Bitmaps = [];
        private static readonly StandardAssetLoader s_assets = new();

        private const string BasePath = "Assets";

        private const string AssetsRoot = "avares://Zalvimex.UI";

        /// <summary>
        /// Helper method to generate the URI path and check for existence.
        /// </summary>
        private static bool TestImageExists(string assetBaseName, out string? fullFilePath)
        {
            // Yields "Assets/<name>.png", relative to AssetsRoot.
            string fileName = $"{assetBaseName}.png";
            string assetPath = $"{BasePath}/{fileName}";

            if (ResourceExists(assetPath))
            {
                // The leading slash makes the result match the hard-coded paths below, so
                // AssetsRoot + path forms a full avares URI.
                fullFilePath = "/" + assetPath;
                return true;
            }

            fullFilePath = null;
            return false;
        }

        /// <summary>
        /// Converts value (logic variable) to a Bitmap.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Any non-string value is treated as null and so resolves to the logo.
            var path = ResolvePath(value as string);

            // The cache is keyed by path, not by serial number, so many serials that share one
            // image share one Bitmap.
            return Bitmaps.GetOrAdd(path, static p => new Bitmap(s_assets.Open(new Uri(AssetsRoot + p))));
        }

        /// <summary>
        /// Null gives the logo; a malformed serial gives the warning image; otherwise the most
        /// specific existing asset wins.
        /// </summary>
        public static string ResolvePath(string? serialNumber)
        {
            if (serialNumber is null)
            {
                return "/Assets/logo_ico.png";
            }

            // Only 15-character serials are parsed; values starting with "COM" or "/" are rejected
            // even at that length.
            if (string.IsNullOrEmpty(serialNumber) || serialNumber.Length != 15 || serialNumber.StartsWith("COM") || serialNumber.StartsWith('/'))
            {
                return "/Assets/warning.png";
            }

            // Fixed positions: chars 0-3 are the device id, char 7 the board version, chars 8-9
            // the firmware version; chars 4-6 are not used.
            string deviceId = serialNumber[..4];
            string boardVersion = serialNumber.Substring(7, 1);
            string firmwareVersion = serialNumber.Substring(8, 2);

            // 1. Attempt: ID_Board_Firmware (e.g. C103_A_01.png)
            if (TestImageExists($"{deviceId}_{boardVersion}_{firmwareVersion}", out string? firmwareImagePath))
            {
                return firmwareImagePath;
            }

            // 2. Attempt: ID_Board (e.g. C103_A.png)
            if (TestImageExists($"{deviceId}_{boardVersion}", out string? boardImagePath))
            {
                return boardImagePath;
            }


            // 3. Attempt: Basic ID (e.g. C103.png)
            if (TestImageExists(deviceId, out string? deviceImagePath))
            {
                return deviceImagePath;
            }

            // 4. If nothing is found: path to the warning image
            return "/Assets/warning.png";
        }

        /// <summary>
        /// Does not support converting back.
        /// </summary>
        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();

        /// <summary>
        /// Checks whether an avares:// resource exists.
        /// </summary>
        public static bool ResourceExists(string resourcePath)
        {
            string resourceUri = $"{AssetsRoot}/{resourcePath}";
            return s_assets.Exists(new Uri(resourceUri));
        }
    }

}
