/*
 * Polls the gateway health endpoint on a timer and raises OnConnectionStateChanged when
 * reachability changes. Each timer tick runs CheckConnection, which tries up to three times, stops
 * early on success or on a proxy authentication demand, and then compares the outcome with the
 * last known state. The timer interval adapts to that outcome, firing every 30 seconds while
 * connected and every 10 while disconnected. An interlocked flag keeps overlapping ticks from
 * running two checks at once.
 */
using Microsoft.Extensions.Logging;
using Zalvimex.Common.Shared.Exceptions;
using Zalvimex.Services.Shared.Interfaces;
using Zalvimex.Services.Shared.Models.BaseService;
using Zalvimex.Services.Shared.Models.Events;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Zalvimex.Services.Services;

public class MirelorConnectionWatcher : IMirelorConnectionWatcher
{
    private static readonly TimeSpan ConnectedInterval = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan DisconnectedInterval = TimeSpan.FromSeconds(10);

    private readonly ILogger<MirelorConnectionWatcher> _logger;
    private readonly IGatewayService _gatewayService;

    private const int MaxAttempts = 3;

    private readonly System.Timers.Timer _timer;
    private int _checking;

    public event EventHandler<ConnectionStateEventArgs>? OnConnectionStateChanged;
    /// <summary>
    /// Starts as true, so a first failed check raises an event while a first successful one stays
    /// silent.
    /// </summary>
    private bool _connected = true;

    /// <summary>
    /// Delay between retries within a single check.
    /// </summary>
    internal TimeSpan RetryDelay { get; set; } = TimeSpan.FromSeconds(1);

    public MirelorConnectionWatcher(ILogger<MirelorConnectionWatcher> logger, IGatewayService gatewayService)
    {
        _logger = logger;
        _gatewayService = gatewayService;

        _timer = new System.Timers.Timer(ConnectedInterval.TotalMilliseconds);
        _timer.Elapsed += OnTimedEvent;
        _timer.AutoReset = true;
    }

    public void Start()
    {
        _logger.LogDebug("Starting background worker...");

        if (!_timer.Enabled)
        {
            _timer.Start();
            // A check runs at once instead of waiting for the first tick; its task is not awaited,
            // so Start returns before the check ends.
            CheckConnection();

            _logger.LogDebug("Background worker started");
        }
        else
        {
            _logger.LogDebug("Background worker already started");
        }
    }

    public void Stop()
    {
        _logger.LogDebug("Stopping background worker...");

        if (!_timer.Enabled)
        {
            return;
        }

        _logger.LogDebug("Waiting background worker task to finish...");
        // Only disables the timer; a check already under way still runs to completion and may
        // still raise the event.
        _timer.Stop();
    }

    private void OnTimedEvent(Object? source, ElapsedEventArgs e)
    {
        CheckConnection();
    }

    internal async Task CheckConnection()
    {
        // Prevent overlapping checks if a tick fires before the previous one finishes.
        if (Interlocked.Exchange(ref _checking, 1) == 1)
            return;

        try
        {
            bool connected = false;
            bool needProxy = false;

            // If all three attempts fail, the loop waits RetryDelay twice, about 2 seconds plus
            // call time; a 407 on the first attempt ends it at once without retrying.
            for (int attempt = 0; attempt < MaxAttempts && !connected && !needProxy; attempt++)
            {
                if (attempt > 0)
                    await Task.Delay(RetryDelay);

                try
                {
                    GenericCallResult<NoOutputService> result = await _gatewayService.GetHealthAsync();
                    if (result.IsSuccess())
                    {
                        connected = true;
                    }
                    else if (result.ResponseStatus.Exception?.GetType() == typeof(ProxyAuthenticationRequiredException))
                    {
                        needProxy = true;
                    }
                }
                catch
                {
                    // Treat transport exceptions as failed attempt; loop will retry or give up.
                }
            }

            // The event fires only on a change of state, and needProxy is always false when
            // connected is true.
            if (_connected != connected)
                ConnectionStateChanged(connected, needProxy);

            if (!connected)
                _logger.LogDebug("No internet connection or TELNEVAN server is not reachable");

            _connected = connected;

            double interval = connected ? ConnectedInterval.TotalMilliseconds : DisconnectedInterval.TotalMilliseconds;
            // Assigned only when it differs, because setting Interval on a running
            // System.Timers.Timer restarts its countdown.
            if (_timer.Interval != interval)
                _timer.Interval = interval;
        }
        finally
        {
            // Released in finally so that an exception inside the check cannot block every later
            // check.
            Volatile.Write(ref _checking, 0);
        }
    }

    protected virtual void ConnectionStateChanged(bool connected, bool needProxy)
    {
        OnConnectionStateChanged?.Invoke(this, new ConnectionStateEventArgs() { Connected = connected, NeedProxy = needProxy });
    }
}
