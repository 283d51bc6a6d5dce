// Stand-in for the acquisition device: a Modbus RTU slave on a pseudo-terminal, announced in the
// simulated-port folder. It answers the requests of the serial device layer from the state it keeps
// (identification, versions, tool mode, dates, job and graph files, flashed memory) and unplugs and
// re-plugs its port on boot and application jumps, as a device that re-enumerates.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Device;

public sealed class SimulatorOptions
{
    public string SerialNumber { get; set; } = "DS02SIM00000001";
    public ushort Type { get; set; } = 1;
    public string SoftwareVersion { get; set; } = "SIM-1.0.0";
    public string BootVersion { get; set; } = "B1.0";
    public List<string> DatabaseVersions { get; set; } = [];
    public ushort? VendorId { get; set; }
    public ushort? ProductId { get; set; }
    public List<string> Jobs { get; set; } = [];
    public List<string> Graphs { get; set; } = [];
    public string? PortsFolder { get; set; } = Environment.GetEnvironmentVariable("ZALVIMEX_SIMULATED_PORTS");
    public string? StateFile { get; set; }

    /// <summary>Options as Program.cs documents them; an option with several values takes all up to the next "--".</summary>
    public static SimulatorOptions Parse(string[] args)
    {
        var options = new SimulatorOptions();
        for (var i = 0; i < args.Length; i++)
        {
            var values = args.Skip(i + 1).TakeWhile(a => !a.StartsWith("--")).ToList();
            switch (args[i])
            {
                case "--serial": options.SerialNumber = values[0]; break;
                case "--type": options.Type = ushort.Parse(values[0]); break;
                case "--sw": options.SoftwareVersion = values[0]; break;
                case "--boot": options.BootVersion = values[0]; break;
                case "--db": options.DatabaseVersions = values.SelectMany(v => v.Split(',')).ToList(); break;
                case "--vid": options.VendorId = Convert.ToUInt16(values[0], 16); break;
                case "--pid": options.ProductId = Convert.ToUInt16(values[0], 16); break;
                case "--jobs": options.Jobs = values; break;
                case "--graphs": options.Graphs = values; break;
                case "--ports": options.PortsFolder = values[0]; break;
                case "--state": options.StateFile = values[0]; break;
                default: throw new ArgumentException($"Unknown option '{args[i]}'");
            }
            i += values.Count;
        }
        return options;
    }
}

public sealed class SimulatedFile
{
    public ushort Group { get; set; }
    public string Name { get; set; } = "";
    public string OriginalName { get; set; } = "";
    public bool Deleted { get; set; }
    public bool Synced { get; set; }
    internal byte[] Content = [];
}

/// <summary>What the device was sent, printed on each change and written to the state file.</summary>
public sealed class SimulatorState
{
    public string SerialNumber { get; set; } = "";
    public string PortName { get; set; } = "";
    public bool InBoot { get; set; }
    public int BootJumps { get; set; }
    public int ApplicationJumps { get; set; }
    public ushort ToolMode { get; set; }
    public string? SynchronizationDate { get; set; }
    public string[]? ValidityDates { get; set; }
    public uint[]? UpdatesAvailable { get; set; }
    public byte[] WifiSettings { get; set; } = [0x00, 0xE1, 0x00, 0x00, 0, 1, 0, 0];
    public List<SimulatedFile> Files { get; set; } = [];
    public int FlashedBytes { get; set; }
    public string? FlashSha1 { get; set; }
}

public sealed class Simulator : IDisposable
{
    private const ushort GroupJobs = 4, GroupGraphs = 5;
    private const byte IllegalFunction = 1, IllegalDataAddress = 2, IllegalDataValue = 3;
    // Interface codes (compatibility address 0x4000 + code) listed in application and in boot mode.
    private static readonly byte[] AppInterfaces = [0x00, 0x0B, 0x0C, 0x12, 0x16, 0x17, 0x20, 0x3D, 0x3F, 0x40, 0x49];
    private static readonly byte[] BootInterfaces = [0x00, 0x0B, 0x0C];

    private readonly SimulatorOptions _options;
    private readonly DateTime _started = DateTime.UtcNow;
    private readonly SortedDictionary<uint, byte> _flash = new();
    private readonly string _portFile;
    private readonly bool _replugs;
    private readonly Thread _thread;
    private volatile bool _stop;
    private Pty _pty;
    private DateTime _applicationStarted = DateTime.UtcNow;
    private ushort _group = GroupJobs, _selectedFile, _partSize;
    private uint _partOffset;
    private Action? _afterReply;

    public SimulatorState State { get; } = new();
    public object Lock { get; } = new();

    public Simulator(SimulatorOptions options)
    {
        _options = options;
        State.SerialNumber = options.SerialNumber;
        // A BC512 sits behind an RS-485 adapter that stays plugged while the device restarts.
        var bc512 = options.SerialNumber.StartsWith("0512");
        _replugs = !bc512;
        options.VendorId ??= bc512 ? (ushort)0x0403 : (ushort)0x0483;
        options.ProductId ??= bc512 ? (ushort)0x6001 : (ushort)0x5740;
        foreach (var job in options.Jobs)
            State.Files.Add(new SimulatedFile { Group = GroupJobs, Name = Path.GetFileName(job), OriginalName = Path.GetFileName(job), Content = File.ReadAllBytes(job) });
        foreach (var graph in options.Graphs)
            State.Files.Add(new SimulatedFile { Group = GroupGraphs, Name = Path.GetFileName(graph), OriginalName = $"G{State.Files.Count:D4}.CSV", Content = File.ReadAllBytes(graph) });
        _portFile = Path.Combine(options.PortsFolder ?? ".", $"device-{Environment.ProcessId}-{options.SerialNumber}-{Guid.NewGuid():N}.port");
        _pty = new Pty();
        _thread = new Thread(Serve) { IsBackground = true, Name = "Device " + options.SerialNumber };
    }

    public string PortName => _pty.Path;

    public void Start()
    {
        Announce();
        _thread.Start();
    }

    public void Dispose()
    {
        _stop = true;
        if (_thread.IsAlive) _thread.Join();
        File.Delete(_portFile);
        _pty.Dispose();
    }

    private void Announce()
    {
        State.PortName = _pty.Path;
        if (_options.PortsFolder != null && Directory.Exists(_options.PortsFolder))
        {
            File.WriteAllText(_portFile + ".tmp", $"{_pty.Path} {_options.VendorId:x4} {_options.ProductId:x4}\n");
            File.Move(_portFile + ".tmp", _portFile, true);
        }
        Changed($"plugged on {_pty.Path} ({(State.InBoot ? "boot" : "application")} mode)");
    }

    /// <summary>The device restarts: its port goes away and comes back under a new pty path.</summary>
    private void Replug(bool boot)
    {
        Thread.Sleep(100);
        lock (Lock)
        {
            State.InBoot = boot;
            if (boot) State.BootJumps++; else State.ApplicationJumps++;
            if (!boot) { State.ToolMode = 0; _applicationStarted = DateTime.UtcNow; }
        }
        if (!_replugs)
        {
            Changed(boot ? "jumped to boot" : "jumped to application");
            return;
        }
        var old = _pty;
        _pty = new Pty();
        File.Delete(_portFile);
        old.Dispose();
        Changed("unplugged");
        Thread.Sleep(200);
        Announce();
    }

    // Frames are told apart by the silence that follows them, as on an RTU line.
    private void Serve()
    {
        var frame = new List<byte>();
        while (!_stop)
        {
            var bytes = _pty.Read(frame.Count == 0 ? 100 : 10);
            if (bytes.Length > 0) { frame.AddRange(bytes); continue; }
            if (frame.Count == 0) continue;
            byte[]? reply;
            lock (Lock) reply = Handle(frame.ToArray());
            frame.Clear();
            if (reply != null) _pty.Write(reply);
            var after = _afterReply;
            _afterReply = null;
            after?.Invoke();
        }
    }

    private byte[]? Handle(byte[] frame)
    {
        // A frame with a bad checksum is ignored, as a line error.
        if (frame.Length < 4 || !frame.AsSpan(frame.Length - 2).SequenceEqual(Crc(frame[..^2]))) return null;
        byte station = frame[0], function = frame[1];
        try
        {
            if (frame.Length < 8) throw new ModbusError(IllegalFunction);
            var address = (ushort)(frame[2] << 8 | frame[3]);
            var count = (ushort)(frame[4] << 8 | frame[5]);
            switch (function)
            {
                case 0x03:
                    var data = Read(address, count);
                    return Frame([station, function, (byte)data.Length, .. data]);
                case 0x10:
                    Write(address, count, frame.AsSpan(7, Math.Min(frame[6], frame.Length - 9)).ToArray());
                    return Frame(frame[..6]);
                case 0x05:
                    Coil(address, count);
                    return Frame(frame[..6]);
                default:
                    throw new ModbusError(IllegalFunction);
            }
        }
        catch (ModbusError error)
        {
            return Frame([station, (byte)(function | 0x80), error.Code]);
        }
    }

    private void Supports(byte code)
    {
        if (!(State.InBoot ? BootInterfaces : AppInterfaces).Contains(code)) throw new ModbusError(IllegalDataAddress);
    }

    private static void Expect(ushort count, int expected)
    {
        if (count != expected) throw new ModbusError(IllegalDataValue);
    }

    private List<SimulatedFile> Listed(ushort group) => State.Files.Where(f => f.Group == group && !f.Deleted && !f.Synced).ToList();

    private SimulatedFile? Selected => Listed(_group).ElementAtOrDefault(_selectedFile);

    private byte[] Read(ushort address, ushort count)
    {
        if (address is >= 0x4000 and <= 0x40FF)
        {
            Supports((byte)(address - 0x4000));
            Expect(count, 1);
            return BitConverter.GetBytes(address);
        }
        switch (address)
        {
            case 0xA500:
                Supports(0x0B); Expect(count, 18);
                return [.. BitConverter.GetBytes((ushort)1), .. BitConverter.GetBytes(_options.Type), .. Text(_options.BootVersion, 6),
                        .. Text(_options.SoftwareVersion, 6), .. Text("Simulated " + State.SerialNumber[..4], 20)];
            case 0xA502:
                Supports(0x0B); Expect(count, 26);
                return [0x10, .. Text(State.SerialNumber, 51)];
            case 0xB007:
                Supports(0x0B); Expect(count, 4);
                return [.. BitConverter.GetBytes((uint)(DateTime.UtcNow - _started).TotalSeconds), .. BitConverter.GetBytes((uint)(DateTime.UtcNow - _applicationStarted).TotalSeconds)];
            case 0xA5D0:
                Supports(0x0B); Expect(count, 6);
                return Text(_options.SoftwareVersion, 12);
            case 0xA5AA:
                Supports(0x16);
                return Text(string.Join('\0', _options.DatabaseVersions.Prepend(_options.SoftwareVersion)), count * 2);
            case 0xD03D:
                Supports(0x3D); Expect(count, 2);
                return [.. BitConverter.GetBytes(State.ToolMode), 2, 0];
            case 0xD001:
                Supports(0x20); Expect(count, 4);
                return State.WifiSettings;
            case 0xB201:
                Supports(0x12); Expect(count, 1);
                return BitConverter.GetBytes((ushort)Listed(_group).Count);
            case 0xB206:
                Supports(0x12); Expect(count, 12);
                return [.. Text(Selected?.Name ?? "", 20), .. BitConverter.GetBytes((uint)(Selected?.Content.Length ?? 0))];
            case 0xB207:
                Supports(0x12);
                var content = Selected?.Content ?? [];
                var part = new byte[count * 2];
                content.Skip((int)_partOffset).Take(Math.Min(_partSize, part.Length)).ToArray().CopyTo(part, 0);
                return part;
            case 0xB212:
                Supports(0x40); Expect(count, 10);
                return SHA1.HashData(Selected?.Content ?? Array.Empty<byte>());
            case 0xB213:
                Supports(0x49); Expect(count, 1);
                return BitConverter.GetBytes((ushort)Listed(GroupGraphs).Count);
            case 0xB214:
                Supports(0x49); Expect(count, 31);
                return [.. Text(Selected?.Name ?? "", 46), .. BitConverter.GetBytes((uint)(Selected?.Content.Length ?? 0)), .. Text(Selected?.OriginalName ?? "", 12)];
            case 0xA510:
                Supports(0x0C); Expect(count, 2);
                return [64, 1, .. BitConverter.GetBytes((ushort)256)];
            default:
                throw new ModbusError(IllegalDataAddress);
        }
    }

    private void Write(ushort address, ushort count, byte[] data)
    {
        if (data.Length != count * 2) throw new ModbusError(IllegalDataValue);
        switch (address)
        {
            case 0x0000:
                // Jump to application: from the boot loader, or a restart of the application
                // (what installs a database just written).
                Supports(0x00); Expect(count, 1);
                if (data[0] != 0x00 || data[1] != 0x07) throw new ModbusError(IllegalDataValue);
                _afterReply = () => Replug(false);
                Changed("jump to application requested");
                break;
            case 0xA502:
                Supports(0x0B); Expect(count, 26);
                if (data[0] != 0x10) throw new ModbusError(IllegalDataValue);
                State.SerialNumber = Encoding.ASCII.GetString(data, 1, data.Length - 1).Split('\0')[0];
                Changed("serial number written: " + State.SerialNumber);
                break;
            case 0xA5AC:
                Supports(0x17); Expect(count, 5);
                State.SynchronizationDate = $"{BitConverter.ToUInt16(data, 0)} {BitConverter.ToUInt16(data, 4):D4}-{data[3]:D2}-{data[2]:D2} {data[6]:D2}:{data[7]:D2}:{data[8]:D2}";
                Changed("date written: " + State.SynchronizationDate);
                break;
            case 0xA5AD:
                Supports(0x00); Expect(count, 6);
                State.ValidityDates = Enumerable.Range(0, 3).Select(i => $"{BitConverter.ToUInt16(data, i * 4 + 2):D4}-{data[i * 4 + 1]:D2}-{data[i * 4]:D2}").ToArray();
                Changed("validity dates written: " + string.Join(", ", State.ValidityDates));
                break;
            case 0xA5AE:
                Supports(0x00); Expect(count, 4);
                State.UpdatesAvailable = [BitConverter.ToUInt32(data, 0), BitConverter.ToUInt32(data, 4)];
                Changed($"update availability written: software {State.UpdatesAvailable[0]}, database {State.UpdatesAvailable[1]}");
                break;
            case 0xD03D:
                Supports(0x3D); Expect(count, 2);
                State.ToolMode = BitConverter.ToUInt16(data, 0);
                Changed("tool mode written: " + State.ToolMode);
                break;
            case 0xD001:
                Supports(0x20); Expect(count, 4);
                State.WifiSettings = data;
                Changed("wifi settings written");
                break;
            case 0xB200:
                Supports(0x12); Expect(count, 1);
                _group = BitConverter.ToUInt16(data, 0);
                break;
            case 0xB202:
                Supports(0x12); Expect(count, 4);
                (_selectedFile, _partOffset, _partSize) = (BitConverter.ToUInt16(data, 0), BitConverter.ToUInt32(data, 2), BitConverter.ToUInt16(data, 6));
                break;
            case 0xB208:
                Supports(0x3F); Expect(count, 11);
                var (group, action, name) = (BitConverter.ToUInt16(data, 0), BitConverter.ToUInt16(data, 2), Encoding.ASCII.GetString(data, 4, 18).Split('\0')[0]);
                var file = Listed(group).FirstOrDefault(f => f.OriginalName == name) ?? throw new ModbusError(IllegalDataValue);
                // Actions: 0 delete, 4 delete a graph, 5 mark as synchronised (no longer listed).
                if (action is 0 or 4) file.Deleted = true;
                else if (action == 5) file.Synced = true;
                else throw new ModbusError(IllegalDataValue);
                Changed($"file {file.Name} {(file.Deleted ? "deleted" : "marked synchronised")}");
                break;
            case 0xB209:
                Supports(0x12); Expect(count, 1);
                group = BitConverter.ToUInt16(data, 0);
                Listed(group).ForEach(f => f.Deleted = true);
                Changed($"group {group} deleted");
                break;
            case 0xA511:
                Supports(0x0C);
                var start = BitConverter.ToUInt32(data, 0);
                for (var i = 4; i < data.Length; i++) _flash[start + (uint)(i - 4)] = data[i];
                State.FlashedBytes = _flash.Count;
                State.FlashSha1 = Convert.ToHexString(SHA1.HashData(_flash.Values.ToArray()));
                Changed($"memory written at 0x{start:X8}: {data.Length - 4} bytes");
                break;
            default:
                throw new ModbusError(IllegalDataAddress);
        }
    }

    private void Coil(ushort address, ushort value)
    {
        Supports(0x00);
        if (address != 0x7D01 || value != 0xFF00) throw new ModbusError(IllegalDataAddress);
        _afterReply = () => Replug(true);
        Changed("jump to boot requested");
    }

    private void Changed(string what)
    {
        Console.WriteLine($"[{State.SerialNumber}] {what}");
        if (_options.StateFile == null) return;
        lock (Lock)
        {
            File.WriteAllText(_options.StateFile + ".tmp", JsonSerializer.Serialize(State, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(_options.StateFile + ".tmp", _options.StateFile, true);
        }
    }

    private static byte[] Text(string text, int length) => [.. Encoding.ASCII.GetBytes(text).Take(length), .. new byte[Math.Max(0, length - text.Length)]];

    private static byte[] Frame(byte[] body) => [.. body, .. Crc(body)];

    private static byte[] Crc(byte[] data)
    {
        ushort crc = 0xFFFF;
        foreach (var b in data)
        {
            crc ^= b;
            for (var i = 0; i < 8; i++) crc = (ushort)((crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1);
        }
        return [(byte)crc, (byte)(crc >> 8)];
    }

    private sealed class ModbusError(byte code) : Exception
    {
        public byte Code { get; } = code;
    }
}
