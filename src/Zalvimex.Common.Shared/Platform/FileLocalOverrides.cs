/*
 * Reads optional string settings once, at construction, and answers each property on every read by
 * checking its environment variable first and the file's value second. A missing file, unparsable
 * JSON or a root that is not an object leaves the table empty, so every lookup then falls back to
 * null.
 */
using System.Text.Json;

namespace Zalvimex.Common.Shared.Platform;

/// <summary>
/// The <see cref="ILocalOverrides"/> backed by an <c>overrides.json</c> sitting in
/// <see cref="IAppPaths.ConfigDirectory"/>, with the <c>ZALVIMEX_ENVIRONMENT</c> /
/// <c>ZALVIMEX_PROXY_URL</c> environment variables taking precedence.
/// </summary>
public class FileLocalOverrides : ILocalOverrides {

    public const string FileName = "overrides.json";
    public const string EnvironmentVariable = "ZALVIMEX_ENVIRONMENT";
    public const string ProxyUrlVariable = "ZALVIMEX_PROXY_URL";

    private readonly Dictionary<string, string?> _values;

    public FileLocalOverrides(string configDirectory) {
        // Keys match regardless of case, so "enforcedenvironment" in the file still counts; when a
        // key repeats, its last string value wins.
        _values = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);

        try {
            string path = Path.Combine(configDirectory, FileName);

            if (!File.Exists(path)) {
                return;
            }

            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(path));

            foreach (JsonProperty property in document.RootElement.EnumerateObject()) {
                // Only text values are kept; anything else is ignored.
                if (property.Value.ValueKind == JsonValueKind.String) {
                    _values[property.Name] = property.Value.GetString();
                }
            }
        } catch (Exception) {
            // Malformed optional overrides are ignored.
        }
    }

    public string? EnforcedEnvironment => Read(EnvironmentVariable, key: "EnforcedEnvironment");
    /// <summary>
    /// The key in the file is EnforceProxyURL, spelled differently from the property name.
    /// </summary>
    public string? EnforcedProxyUrl => Read(ProxyUrlVariable, key: "EnforceProxyURL");

    private string? Read(string environmentVariable, string key) {
        string? value = Environment.GetEnvironmentVariable(environmentVariable);

        // An empty environment variable counts as unset, and an empty file value also gives null,
        // so callers never receive an empty string.
        if (!string.IsNullOrEmpty(value)) {
            return value;
        }

        return _values.TryGetValue(key, out value) && !string.IsNullOrEmpty(value) ? value : null;
    }
}
