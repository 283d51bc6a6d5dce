// Stand-in for WMI (System.Management) for the net10.0 build of Zalvimex.Platform.Windows. It runs
// the WQL that part sends, "SELECT <properties|*> FROM <class> [WHERE <property> = <value>
// [OR ...]]", in the root\CIMV2 namespace against the running Linux system:
//   Win32_OperatingSystem        the OS name, kernel version, architecture and UI culture
//   Win32_Processor              ProcessorId from CPUID (x86) or MIDR_EL1 (arm64)
//   Win32_ComputerSystemProduct  UUID from the firmware (DMI) or else /etc/machine-id
//   Win32_PnPEntity              one serial port per device in the simulated-port folder (SimulatedPorts.cs):
//                                Name "Simulated device (<pty path>)", PNPDeviceID "USB\VID_<vid>&PID_<pid>\<file name>"
//   Win32_DeviceChangeEvent      EventType 2 (arrival) or 3 (removal) when a port file appears or goes
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics.X86;
using System.Text.RegularExpressions;
using Windows;

namespace System.Management;

public class ManagementException : SystemException
{
    public ManagementException(string message) : base(message)
    {
    }
}

public class ManagementBaseObject : IDisposable
{
    private readonly IReadOnlyDictionary<string, object?> _properties;

    internal ManagementBaseObject(IReadOnlyDictionary<string, object?> properties)
    {
        _properties = properties;
    }

    public object? this[string propertyName] =>
        _properties.TryGetValue(propertyName, out object? value) ? value : throw new ManagementException("Not found");

    // Holds no handle here.
    public void Dispose()
    {
    }
}

public class ManagementObject : ManagementBaseObject
{
    internal ManagementObject(IReadOnlyDictionary<string, object?> properties) : base(properties)
    {
    }
}

public class ManagementObjectCollection : IEnumerable, IDisposable
{
    private readonly IEnumerable<ManagementObject> _objects;

    internal ManagementObjectCollection(IEnumerable<ManagementObject> objects)
    {
        _objects = objects;
    }

    public IEnumerator GetEnumerator() => _objects.GetEnumerator();

    // Holds no handle here.
    public void Dispose()
    {
    }
}

public class ManagementObjectSearcher : IDisposable
{
    private readonly string _scope;
    private readonly string _query;

    public ManagementObjectSearcher(string queryString) : this(@"root\CIMV2", queryString)
    {
    }

    public ManagementObjectSearcher(string scope, string queryString)
    {
        _scope = scope;
        _query = queryString;
    }

    public ManagementObjectCollection Get()
    {
        // Only this namespace is accepted, in any letter case and with no machine prefix. Other
        // namespaces, such as root\WMI, and paths such as \\.\root\cimv2 give Invalid namespace
        // here, whereas Windows accepts any namespace that exists.
        if (!_scope.Equals(@"root\CIMV2", StringComparison.OrdinalIgnoreCase))
        {
            throw new ManagementException("Invalid namespace");
        }

        var query = Wql.Parse(_query);
        var objects = Wql.Instances(query.Class)
            .Where(query.Matches)
            .Select(instance => new ManagementObject(query.Select(instance)))
            .ToList();
        return new ManagementObjectCollection(objects);
    }

    public void Dispose()
    {
    }
}

public class WqlEventQuery
{
    public WqlEventQuery(string queryOrEventClassName)
    {
        // The text is kept exactly as given. System.Management turns an event class name alone
        // into a SELECT * query, but this stub does not, so Start on a bare class name throws
        // Invalid query.
        QueryString = queryOrEventClassName;
    }

    public string QueryString { get; }
}

public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

public class EventArrivedEventArgs : EventArgs
{
}

public class ManagementEventWatcher : IDisposable
{
    private readonly WqlEventQuery _query;
    private FileSystemWatcher? _watcher;

    public ManagementEventWatcher(WqlEventQuery query)
    {
        _query = query;
    }

    public event EventArrivedEventHandler? EventArrived;

    public void Start()
    {
        var query = Wql.Parse(_query.QueryString);
        if (!query.Class.Equals("Win32_DeviceChangeEvent", StringComparison.OrdinalIgnoreCase))
        {
            throw new ManagementException("Invalid class");
        }

        // Without a simulated-port folder no device ever arrives.
        if (_watcher is not null || SimulatedPorts.Folder is not { } folder)
        {
            return;
        }

        Directory.CreateDirectory(folder);
        _watcher = new FileSystemWatcher(folder);
        _watcher.Created += (_, e) => Raise(query, e.Name, arrived: true);
        _watcher.Deleted += (_, e) => Raise(query, e.Name, arrived: false);
        _watcher.Renamed += (_, e) =>
        {
            Raise(query, e.OldName, arrived: false);
            Raise(query, e.Name, arrived: true);
        };
        _watcher.EnableRaisingEvents = true;
    }

    public void Stop()
    {
        _watcher?.Dispose();
        _watcher = null;
    }

    public void Dispose() => Stop();

    private void Raise(Wql query, string? fileName, bool arrived)
    {
        if (fileName?.EndsWith(SimulatedPorts.Extension, StringComparison.Ordinal) != true)
        {
            return;
        }

        var properties = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase) { ["EventType"] = (ushort)(arrived ? 2 : 3) };
        if (query.Matches(properties))
        {
            // These arguments carry no event object, unlike System.Management, whose
            // EventArrivedEventArgs holds it in NewEvent.
            EventArrived?.Invoke(this, new EventArrivedEventArgs());
        }
    }
}

/// <summary>
/// A parsed WQL query and the classes the stand-in knows.
/// </summary>
internal sealed partial class Wql
{
    private const string PortsClassGuid = "{4d36e978-e325-11ce-bfc1-08002be10318}";

    private string[]? _properties;

    // Alternatives joined by OR, each a "property = value".
    private List<(string Property, string Value)> _where = [];

    public string Class { get; private set; } = string.Empty;

    [GeneratedRegex(@"^\s*SELECT\s+(?<properties>.+?)\s+FROM\s+(?<class>\w+)(?:\s+WHERE\s+(?<where>.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex QueryRegex();

    /// <summary>
    /// Each condition must be one property, an equals sign and one value. AND, LIKE, &lt;&gt; and
    /// other operators fail here and throw Invalid query, although WQL on Windows accepts them.
    /// </summary>
    [GeneratedRegex(@"^\s*(?<property>\w+)\s*=\s*(?:""(?<value>[^""]*)""|'(?<value>[^']*)'|(?<value>\S+))\s*$")]
    private static partial Regex ConditionRegex();

    [GeneratedRegex(@"\s+OR\s+", RegexOptions.IgnoreCase)]
    private static partial Regex OrRegex();

    public static Wql Parse(string text)
    {
        Match match = QueryRegex().Match(text);
        if (!match.Success)
        {
            throw new ManagementException("Invalid query");
        }

        var query = new Wql { Class = match.Groups["class"].Value };
        string properties = match.Groups["properties"].Value.Trim();
        query._properties = properties == "*" ? null : properties.Split(',', StringSplitOptions.TrimEntries);
        if (match.Groups["where"].Success)
        {
            query._where = OrRegex().Split(match.Groups["where"].Value)
                .Select(condition =>
                {
                    Match parsed = ConditionRegex().Match(condition);
                    return parsed.Success
                        ? (parsed.Groups["property"].Value, parsed.Groups["value"].Value)
                        : throw new ManagementException("Invalid query");
                })
                .ToList();
        }

        return query;
    }

    public bool Matches(IReadOnlyDictionary<string, object?> instance) =>
        _where.Count == 0 || _where.Any(condition =>
            instance.TryGetValue(condition.Property, out object? value)
                ? string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), condition.Value, StringComparison.OrdinalIgnoreCase)
                : throw new ManagementException("Invalid query"));

    public IReadOnlyDictionary<string, object?> Select(IReadOnlyDictionary<string, object?> instance) =>
        _properties is null
            ? instance
            : _properties.ToDictionary(
                property => property,
                property => instance.TryGetValue(property, out object? value) ? value : throw new ManagementException("Invalid query"),
                StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Any class not listed here throws Invalid class, even classes that Windows has.
    /// Win32_PnPEntity lists only the simulated ports, not every device.
    /// </summary>
    public static IEnumerable<IReadOnlyDictionary<string, object?>> Instances(string wmiClass) => wmiClass.ToUpperInvariant() switch
    {
        "WIN32_OPERATINGSYSTEM" => [OperatingSystemInstance()],
        "WIN32_PROCESSOR" => [Properties(("ProcessorId", ProcessorId()))],
        "WIN32_COMPUTERSYSTEMPRODUCT" => [Properties(("UUID", ProductUuid()))],
        "WIN32_PNPENTITY" => SimulatedPorts.Read().Select(port => Properties(
            ("Name", $"Simulated device ({port.PortName})"),
            ("PNPDeviceID", $@"USB\VID_{port.VendorId}&PID_{port.ProductId}\{port.FileName}"),
            ("ClassGuid", PortsClassGuid))).ToList(),
        _ => throw new ManagementException("Invalid class"),
    };

    private static Dictionary<string, object?> Properties(params (string Name, object? Value)[] properties) =>
        properties.ToDictionary(property => property.Name, property => property.Value, StringComparer.OrdinalIgnoreCase);

    private static Dictionary<string, object?> OperatingSystemInstance()
    {
        Version version = Environment.OSVersion.Version;
        return Properties(
            ("Caption", RuntimeInformation.OSDescription),
            ("Version", $"{version.Major}.{version.Minor}.{version.Build}"),
            ("BuildNumber", version.Build.ToString(CultureInfo.InvariantCulture)),
            // 1 = workstation: a desktop user's machine.
            ("ProductType", 1u),
            ("OSArchitecture", Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"),
            ("MUILanguages", new[] { CultureInfo.CurrentUICulture.Name }));
    }

    // Windows builds it from CPUID leaf 1 (EDX then EAX); on arm64 the main ID register stands for it.
    private static string? ProcessorId()
    {
        if (X86Base.IsSupported)
        {
            (int eax, _, _, int edx) = X86Base.CpuId(1, 0);
            return $"{edx:X8}{eax:X8}";
        }

        const string midr = "/sys/devices/system/cpu/cpu0/regs/identification/midr_el1";
        return File.Exists(midr) ? Convert.ToUInt64(File.ReadAllText(midr).Trim(), 16).ToString("X16", CultureInfo.InvariantCulture) : null;
    }

    private static string? ProductUuid()
    {
        foreach (string file in new[] { "/sys/class/dmi/id/product_uuid", "/etc/machine-id" })
        {
            try
            {
                string id = File.ReadAllText(file).Trim();
                return Guid.Parse(id).ToString("D").ToUpperInvariant();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or FormatException)
            {
                // Not readable here: try the next source.
            }
        }

        return null;
    }
}
