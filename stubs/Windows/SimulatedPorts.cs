// Stand-in for the serial ports Windows lists, read by the WMI and SerialPort stand-ins: the
// simulated-port folder named by $ZALVIMEX_SIMULATED_PORTS (no variable or no folder: no ports).
// A plugged simulated device keeps one "<name>.port" file there holding
// "<pty path> <vendor id, 4 hex digits> <product id, 4 hex digits>"; unplugging deletes it.
namespace Windows;

internal static class SimulatedPorts
{
    internal const string Extension = ".port";

    internal static string? Folder => Environment.GetEnvironmentVariable("ZALVIMEX_SIMULATED_PORTS") is { Length: > 0 } folder ? folder : null;

    internal static IEnumerable<(string FileName, string PortName, string VendorId, string ProductId)> Read()
    {
        if (Folder is not { } folder || !Directory.Exists(folder))
        {
            yield break;
        }

        foreach (string file in Directory.EnumerateFiles(folder, "*" + Extension))
        {
            string[] fields;
            try
            {
                fields = File.ReadAllText(file).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (IOException)
            {
                // Unplugged while being read.
                continue;
            }

            if (fields.Length >= 3)
            {
                yield return (Path.GetFileName(file), fields[0], fields[1], fields[2]);
            }
        }
    }
}
