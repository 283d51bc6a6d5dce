// Stand-in for the Windows registry (Microsoft.Win32.Registry, RegistryKey) for the net10.0 build
// of Zalvimex.Platform.Windows. The current user's hive is kept in a JSON file, read and rewritten
// on every call, so values survive a restart: $ZALVIMEX_REGISTRY_FILE, or registry.json in the
// user's config directory (~/.config/Zalvimex). Key and value names are case-insensitive.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Microsoft.Win32;

/// <summary>
/// Only String and Binary exist here; the Windows enum also has kinds such as DWord, QWord,
/// MultiString and ExpandString.
/// </summary>
public enum RegistryValueKind
{
    String = 1,
    Binary = 3,
}

public static class Registry
{
    public static readonly RegistryKey CurrentUser = new(string.Empty, writable: true);

    internal static string StandInFile =>
        Environment.GetEnvironmentVariable("ZALVIMEX_REGISTRY_FILE") is { Length: > 0 } file
            ? file
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zalvimex", "registry.json");
}

public sealed class RegistryKey : IDisposable
{
    private static readonly JsonNodeOptions Options = new() { PropertyNameCaseInsensitive = true };
    private static readonly object Lock = new();

    private readonly string _path;
    private readonly bool _writable;

    internal RegistryKey(string path, bool writable)
    {
        _path = path;
        _writable = writable;
    }

    public RegistryKey? OpenSubKey(string name) => OpenSubKey(name, writable: false);

    public RegistryKey? OpenSubKey(string name, bool writable)
    {
        string path = SubKeyPath(name);
        return Access(hive => hive.ContainsKey(path), save: false) ? new RegistryKey(path, writable) : null;
    }

    public RegistryKey CreateSubKey(string subkey) => CreateSubKey(subkey, writable: true);

    public RegistryKey CreateSubKey(string subkey, bool writable)
    {
        CheckWritable();
        string path = SubKeyPath(subkey);
        Access(hive =>
        {
            // Every missing key on the way is created, as Windows does.
            for (int end = path.IndexOf('\\'); ; end = path.IndexOf('\\', end + 1))
            {
                string parent = end < 0 ? path : path[..end];
                if (!hive.ContainsKey(parent))
                {
                    hive[parent] = new JsonObject(Options);
                }

                if (end < 0)
                {
                    return true;
                }
            }
        }, save: true);
        return new RegistryKey(path, writable);
    }

    public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey)
    {
        CheckWritable();
        string path = SubKeyPath(subkey);
        Access(hive =>
        {
            string[] tree = hive.Select(key => key.Key)
                .Where(key => key.Equals(path, StringComparison.OrdinalIgnoreCase) || key.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase))
                .ToArray();
            if (tree.Length == 0 && throwOnMissingSubKey)
            {
                throw new ArgumentException("Cannot delete a subkey tree because the subkey does not exist.");
            }

            foreach (string key in tree)
            {
                hive.Remove(key);
            }

            return true;
        }, save: true);
    }

    public object? GetValue(string? name) => Access(hive => Values(hive)[name ?? string.Empty] is JsonObject value ? Decode(value) : null, save: false);

    /// <summary>
    /// Kind inference stops at byte arrays: anything else is stored as String through ToString, so
    /// an int reads back as a string, unlike Windows, which infers DWord for an int and MultiString
    /// for a string array.
    /// </summary>
    public void SetValue(string? name, object value) =>
        SetValue(name, value, value switch { byte[] => RegistryValueKind.Binary, _ => RegistryValueKind.String });

    public void SetValue(string? name, object value, RegistryValueKind valueKind)
    {
        ArgumentNullException.ThrowIfNull(value);
        CheckWritable();
        // A Binary kind whose value is not a byte array throws InvalidCastException here, where
        // Windows throws ArgumentException.
        JsonNode data = valueKind switch
        {
            RegistryValueKind.Binary => Convert.ToBase64String((byte[])value),
            _ => value.ToString()!,
        };
        Access(hive => Values(hive)[name ?? string.Empty] = new JsonObject(Options) { ["Kind"] = valueKind.ToString(), ["Data"] = data }, save: true);
    }

    public void DeleteValue(string name, bool throwOnMissingValue)
    {
        CheckWritable();
        Access(hive => Values(hive).Remove(name) || !throwOnMissingValue ? true : throw new ArgumentException("No value exists with that name."), save: true);
    }

    /// <summary>
    /// Empty, so the key stays usable after Dispose, unlike Windows, which closes its handle and
    /// then throws ObjectDisposedException.
    /// </summary>
    public void Dispose()
    {
    }

    private string SubKeyPath(string name) => _path.Length == 0 ? name.Trim('\\') : $"{_path}\\{name.Trim('\\')}";

    private void CheckWritable()
    {
        if (!_writable)
        {
            throw new UnauthorizedAccessException("Cannot write to the registry key.");
        }
    }

    private JsonObject Values(JsonObject hive) => hive[_path] as JsonObject
        ?? (_path.Length == 0 ? (JsonObject)(hive[_path] = new JsonObject(Options)) : throw new IOException("Illegal operation attempted on a registry key that has been marked for deletion."));

    private static object? Decode(JsonObject value) => Enum.Parse<RegistryValueKind>((string)value["Kind"]!) switch
    {
        RegistryValueKind.Binary => Convert.FromBase64String((string)value["Data"]!),
        _ => (string?)value["Data"],
    };

    // The whole hive is read, changed and, when asked, written back (through a temporary file, so
    // another process never reads half of it).
    private static T Access<T>(Func<JsonObject, T> action, bool save)
    {
        lock (Lock)
        {
            string file = Registry.StandInFile;
            JsonObject hive = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file), Options)!.AsObject() : new JsonObject(Options);
            T result = action(hive);
            if (save)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file))!);
                string temporary = $"{file}.{Environment.ProcessId}.tmp";
                File.WriteAllText(temporary, hive.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                File.Move(temporary, file, overwrite: true);
            }

            return result;
        }
    }
}
