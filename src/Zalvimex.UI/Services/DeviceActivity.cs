using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvimex.Services
{
    /// <summary>
    /// Tracks protocols over devices that are actively in use, keyed by protocol instance id
    /// </summary>
    public class DeviceActivity : IDeviceActivity
    {
        private readonly object _lock = new();
        /// <summary>
        /// Maps protocol instance id to device serial number. All access goes through the lock.
        /// </summary>
        private readonly Dictionary<string, string> _busy = new();

        public event EventHandler? Changed;

        /// <summary>
        /// True while any protocol is busy over a device
        /// </summary>
        public bool AnyBusy
        {
            get
            {
                lock (_lock)
                {
                    return _busy.Count > 0;
                }
            }
        }

        /// <summary>
        /// Mark a protocol instance busy over a device
        /// </summary>
        public void SetBusy(string protocolId, string serialNumber)
        {
            // Changed fires only on the transition from idle to busy, and outside the lock so
            // handlers cannot deadlock against it.
            bool notify;

            lock (_lock)
            {
                bool wasBusy = _busy.Count > 0;

                // A session hands over to a new protocol instance on the same port, drop the previous one
                foreach (var stale in _busy.Where(b => b.Value == serialNumber && b.Key != protocolId).Select(b => b.Key).ToList())
                {
                    _busy.Remove(stale);
                }

                // Re-marking the same protocol just overwrites its serial number and raises no
                // event.
                _busy[protocolId] = serialNumber;
                notify = !wasBusy;
            }

            if (notify) Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clear a protocol instance busy flag
        /// </summary>
        public void SetIdle(string protocolId)
        {
            bool notify;

            lock (_lock)
            {
                // Removing an unknown id, or any id while others remain busy, raises no event.
                // Changed fires only when the last busy entry goes.
                notify = _busy.Remove(protocolId) && _busy.Count == 0;
            }

            if (notify) Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clear busy flags borne by a device, it left the session
        /// </summary>
        public void SetIdleBySerialNumber(string serialNumber)
        {
            bool notify;

            lock (_lock)
            {
                bool wasBusy = false;

                // The matching keys are copied to a list before removal, because the dictionary
                // cannot be changed while it is being enumerated.
                foreach (var stale in _busy.Where(b => b.Value == serialNumber).Select(b => b.Key).ToList())
                {
                    wasBusy |= _busy.Remove(stale);
                }

                notify = wasBusy && _busy.Count == 0;
            }

            if (notify) Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
