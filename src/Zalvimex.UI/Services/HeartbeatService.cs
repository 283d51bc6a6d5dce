/*
 * Sends heartbeats through the heartbeats business layer every two minutes while started. The
 * constructor only sets up a repeating System.Timers.Timer. Start and Stop each check Enabled
 * first, so calling either one repeatedly is harmless. Each tick raises OnTimedEvent, which awaits
 * the send and logs any failure.
 */
using Microsoft.Extensions.Logging;
using Zalvimex.Business.Shared.Interfaces;
using System;
using System.Threading.Tasks;
using System.Timers;

namespace Zalvimex.Services
{
    public class HeartbeatService
    {
        private readonly ILogger<HeartbeatService> _logger;
        private readonly IHeartbeatsBusiness _heartbeatsBusiness;
        private System.Timers.Timer _heartbeatTimer;

        public HeartbeatService(ILogger<HeartbeatService> logger, IHeartbeatsBusiness heartbeatsBusiness)
        {
            _logger = logger;
            _heartbeatsBusiness = heartbeatsBusiness;

            // TimeSpan.FromMinutes(2) is 120000 ms. With AutoReset set below, the timer fires
            // again after every interval instead of only once.
            _heartbeatTimer = new System.Timers.Timer(TimeSpan.FromMinutes(2).TotalMilliseconds);
            _heartbeatTimer.Elapsed += OnTimedEvent;
            _heartbeatTimer.AutoReset = true;
        }

        public void Start()
        {
            if (!_heartbeatTimer.Enabled)
            {
                _heartbeatTimer.Start();
            }
        }

        public void Stop()
        {
            if (_heartbeatTimer.Enabled)
            {
                _heartbeatTimer.Stop();
            }
        }

        /// <summary>
        /// Async void timer callback. An exception from sending is logged here, as nothing else
        /// observes it. Because AutoReset is on, a slow send can overlap the next tick.
        /// </summary>
        private async void OnTimedEvent(Object? source, ElapsedEventArgs e)
        {
            try
            {
                await SendHeartbeatAsync();
            }
            catch (Exception ex)
            {
                // Swallowing the exception keeps the timer running, so the next tick tries again.
                _logger.LogError(ex, $"Failed to send heartbeats: {ex.Message}");
            }
        }

        private async Task SendHeartbeatAsync()
        {
            await _heartbeatsBusiness.SendHeartbeatsAsync();
        }
    }
}
