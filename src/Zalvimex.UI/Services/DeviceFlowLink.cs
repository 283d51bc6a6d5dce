using System;
using System.Text.RegularExpressions;

namespace Zalvimex.Services
{
    /// <summary>
    /// A QR or clipboard payload captured by the device flow scan, bound to the host it came from
    /// </summary>
    public sealed partial class DeviceFlowLink
    {
        private const string DevicePath = "/device";
        private const string UserCodeParameter = "user_code";

        private DeviceFlowLink(Uri uri, string userCode)
        {
            Uri = uri;
            UserCode = userCode;
        }

        /// <summary>
        /// The normalized verification URL, scheme host and port of the authority with the device path and user code
        /// </summary>
        public Uri Uri { get; }

        /// <summary>
        /// The user code in canonical uppercase form
        /// </summary>
        public string UserCode { get; }

        /// <summary>
        /// Host of the URL, shown to the operator before opening it
        /// </summary>
        public string Host => Uri.Host;

        /// <summary>
        /// Parse a captured payload, accepting only a link on the authority host with a well formed user code.
        /// The payload is never accepted blindly, it is validated then rebuilt from its parsed parts
        /// </summary>
        public static bool TryParse(string? text, string authority, out DeviceFlowLink link)
        {
            link = null!;

            // Null, blank or relative input, or an authority that is not absolute, is rejected.
            if (string.IsNullOrWhiteSpace(text)
                || !Uri.TryCreate(authority, UriKind.Absolute, out Uri? authorityUri)
                || !Uri.TryCreate(text.Trim(), UriKind.Absolute, out Uri? candidate))
            {
                return false;
            }

            // The scheme, host and port must equal the authority's, and user info and fragments
            // are refused, so the link cannot point anywhere else.
            if (!string.Equals(candidate.Scheme, authorityUri.Scheme, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(candidate.Host, authorityUri.Host, StringComparison.OrdinalIgnoreCase)
                || candidate.Port != authorityUri.Port
                || !string.IsNullOrEmpty(candidate.UserInfo)
                || !string.IsNullOrEmpty(candidate.Fragment))
            {
                return false;
            }

            string path = authorityUri.AbsolutePath.TrimEnd('/') + DevicePath;

            if (!string.Equals(candidate.AbsolutePath, path, StringComparison.Ordinal))
            {
                return false;
            }

            string? userCode = GetUserCode(candidate.Query);

            if (userCode is null || !UserCodePattern().IsMatch(userCode))
            {
                return false;
            }

            // The URL is rebuilt from the authority, so no part of the scanned text except the
            // validated code reaches the result.
            var uri = new UriBuilder(authorityUri)
            {
                Path = path,
                Query = $"{UserCodeParameter}={Uri.EscapeDataString(userCode)}"
            };

            link = new DeviceFlowLink(uri.Uri, userCode.ToUpperInvariant());
            return true;
        }

        private static string? GetUserCode(string query)
        {
            // The query must hold exactly one pair, and it must be user_code. Extra or missing
            // parameters are rejected.
            string[] pairs = query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries);

            if (pairs.Length != 1)
            {
                return null;
            }

            string[] parts = pairs[0].Split('=', 2);

            return parts.Length == 2 && parts[0] == UserCodeParameter
                ? Uri.UnescapeDataString(parts[1])
                : null;
        }

        /// <summary>
        /// Four alphanumerics, an optional hyphen, then four more. For example, both "ABCD-1234"
        /// and "abcd1234" match.
        /// </summary>
        [GeneratedRegex("^[A-Za-z0-9]{4}-?[A-Za-z0-9]{4}$")]
        private static partial Regex UserCodePattern();
    }
}
