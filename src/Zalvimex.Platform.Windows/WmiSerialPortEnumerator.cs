/*
 * Lists serial ports that belong to USB devices. Each COM name reported by SerialPort is paired
 * with the vendor and product id parsed from a matching WMI Plug and Play entity. A WMI
 * device-change watcher, created when possible, raises PortsChanged between StartWatching and
 * StopWatching; the event carries no port details, so callers call GetPorts again. Dispose
 * releases the watcher and the searcher.
 */
using Zalvimex.Modbus.Shared.Interfaces.Serial;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;

namespace Zalvimex.Platform.Windows
{
    /// <summary>
    /// <see cref="ISerialPortEnumerator"/> based on WMI Win32_PnPEntity and Win32_DeviceChangeEvent.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public sealed partial class WmiSerialPortEnumerator : ISerialPortEnumerator, IDisposable
    {
        private readonly ManagementObjectSearcher _usbDeviceSearcher;
        /// <summary>
        /// Null when the watcher could not be created; StartWatching, StopWatching and Dispose then
        /// skip it through their null-conditional calls.
        /// </summary>
        private readonly ManagementEventWatcher? _deviceChangedWatcher;

        public event EventHandler? PortsChanged;

        public WmiSerialPortEnumerator()
        {
            // Filters Plug and Play entities by a device setup class GUID; the searcher is built
            // once and rerun on every GetPorts call.
            _usbDeviceSearcher = new ManagementObjectSearcher(
                @"root\CIMV2",
                "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\"");

            try
            {
                var query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 OR EventType = 3");
                _deviceChangedWatcher = new ManagementEventWatcher(query);
                _deviceChangedWatcher.EventArrived += (_, _) => PortsChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (ManagementException)
            {
                // change notifications are optional
            }
        }

        /// <summary>
        /// Matches four hex digits after VID_ and after PID_, joined by &amp; or +, in either
        /// letter case and anywhere in the id.
        /// </summary>
        [GeneratedRegex("VID_([0-9A-F]{4})[&+]PID_([0-9A-F]{4})", RegexOptions.IgnoreCase)]
        private static partial Regex VidPidRegex();

        /// <summary>
        /// Parses vendor and product id out of a Windows PNP device id such as
        /// <c>USB\VID_1A86&amp;PID_7523\8&amp;123ABC4&amp;0&amp;1234</c>.
        /// </summary>
        public static bool TryParseVidPid(string? pnpDeviceId, out ushort vendorId, out ushort productId)
        {
            vendorId = 0;
            productId = 0;

            Match match = VidPidRegex().Match(pnpDeviceId!);
            if (!match.Success)
            {
                return false;
            }

            // For the example id the groups are 1A86 and 7523, parsed as hex into 0x1A86 and
            // 0x7523. Four hex digits always fit a ushort, so Parse cannot overflow.
            vendorId = ushort.Parse(match.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            productId = ushort.Parse(match.Groups[2].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return true;
        }

        public IReadOnlyList<SerialPortInfo> GetPorts()
        {
            string[] portNames = SerialPort.GetPortNames();
            var ports = new List<SerialPortInfo>();

            using ManagementObjectCollection usbDevices = _usbDeviceSearcher.Get();
            foreach (ManagementBaseObject device in usbDevices)
            {
                using var usbDevice = (ManagementObject)device;
                string name = usbDevice["Name"]?.ToString() ?? string.Empty;
                string id = usbDevice["PNPDeviceID"]?.ToString() ?? string.Empty;

                // Entities whose id has no vendor and product id in this form are skipped.
                if (!TryParseVidPid(id, out ushort vendorId, out ushort productId))
                {
                    continue;
                }

                // A port matches when the device name contains its COM name in parentheses. A name
                // ending in "(COM3)" pairs with COM3, and the parentheses stop COM1 from matching
                // "(COM10)". Entities with no such port are dropped.
                string? portName = portNames.FirstOrDefault(p => name.Contains($"({p})", StringComparison.CurrentCulture));
                if (portName is not null)
                {
                    ports.Add(new SerialPortInfo(portName, vendorId, productId));
                }
            }

            return ports;
        }

        public void StartWatching() => _deviceChangedWatcher?.Start();

        public void StopWatching() => _deviceChangedWatcher?.Stop();

        public void Dispose()
        {
            _deviceChangedWatcher?.Dispose();
            _usbDeviceSearcher.Dispose();
        }
    }
}
