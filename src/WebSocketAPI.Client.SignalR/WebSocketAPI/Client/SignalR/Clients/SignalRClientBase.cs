/*
 * Manages one hub connection. StartAsync builds the connection once, with its proxy and receiver
 * subscription, then runs a background loop that tries StartAsync and JoinGroup every two seconds
 * until it connects or is cancelled. Close, reconnect and open events are passed on as
 * OnConnectionClosed and OnConnectionOpened. Automatic reconnect waits two seconds between tries
 * and joins the group again afterwards. Call RegisterReceiver before the first StartAsync;
 * StopAsync and DisposeAsync end the loop.
 */
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.Net;
using WebSocketAPI.Client.Shared.Interfaces.Clients;
using WebSocketAPI.Common.Interfaces.Hubs;
using WebSocketAPI.Client.Shared.Interfaces;
using TypedSignalR.Client;


namespace WebSocketAPI.Client.SignalR.Clients
{
    public abstract class SignalRClientBase<THub, TReceiver> : IWebSocketClient<TReceiver>, IAsyncDisposable
        where THub : IHub
    {
        protected readonly ILogger Logger;
        /// <summary>
        /// Holds the current connect loop; StartAsync replaces it only when the previous loop has
        /// ended and the client is not connected.
        /// </summary>
        private BackgroundWorker? _connectWorker;
        /// <summary>
        /// Set to null by DisposeAsync, so a later StartAsync builds a new connection.
        /// </summary>
        protected HubConnection? HubConnection { get; private set; }
        protected THub? HubProxy { get; set; }
        protected IDisposable? Subscription { get; set; }
        protected string HubUrl { get; set; }
        protected ITokenProvider TokenProvider { get; set; }
        protected TReceiver? Receiver { get; set; }

        public event EventHandler? OnConnectionOpened;
        public event EventHandler? OnConnectionClosed;

        protected SignalRClientBase(ILogger logger, string hubUrl, ITokenProvider tokenProvider)
        {
            Logger = logger;
            HubUrl = hubUrl;
            TokenProvider = tokenProvider;
        }

        public virtual void RegisterReceiver(TReceiver receiver)
        {
            Receiver = receiver;
        }

        protected abstract void CreateSubscription();
        protected abstract void CreateProxy();

        protected virtual void CreateHubConnection(IWebProxy? proxy)
        {
            // The token delegate calls GetTokenAsync each time SignalR asks for a token, instead
            // of keeping a single token.
            HubConnection = new HubConnectionBuilder().WithUrl(HubUrl, options =>
            {
                options.AccessTokenProvider = async () => await TokenProvider.GetTokenAsync();
                options.Proxy = proxy;
            }).WithAutomaticReconnect(new RetryPolicy()).Build();

            // The proxy and subscription both read HubConnection, so they must be created after
            // Build.
            CreateProxy();
            CreateSubscription();

            // Closed and Reconnecting both raise OnConnectionClosed, so subscribers see a close at
            // the start of every reconnect.
            HubConnection!.Closed += NotifyDisconnectedAsync;
            HubConnection!.Reconnecting += NotifyDisconnectedAsync;
            // Group membership is tied to a SignalR connection id and a reconnect gets a new one,
            // so the group is joined again before OnConnectionOpened is raised.
            HubConnection!.Reconnected += async connectionId => { await HubProxy!.JoinGroup(); await NotifyConnectedAsync(string.Empty); };
        }



        /// <summary>
        /// Never returns null, so automatic reconnect keeps trying forever, waiting two seconds
        /// before each try.
        /// </summary>
        internal class RetryPolicy : IRetryPolicy
        {
            public TimeSpan? NextRetryDelay(RetryContext retryContext)
                => TimeSpan.FromSeconds(2);
        }

        /// <summary>
        /// False when no connection exists and in the Connecting, Reconnecting and Disconnected
        /// states.
        /// </summary>
        public bool IsConnected
            => HubConnection?.State == HubConnectionState.Connected;

        public async ValueTask DisposeAsync()
        {
            // A connect loop still running stops at its next pass.
            if (_connectWorker?.IsBusy == true)
            {
                _connectWorker.CancelAsync();
            }

            if (HubConnection != null)
            {
                await HubConnection.DisposeAsync();
                HubConnection = null;
            }

            if (Subscription != null)
            {
                Subscription.Dispose();
                Subscription = null;
            }
        }

        /// <summary>
        /// Runs when the loop ends, whether it connected, was cancelled or threw; any exception
        /// from DoWork ends up in e.Error, not with the StartAsync caller.
        /// </summary>
        protected virtual void RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            _connectWorker.Dispose();
        }

        /// <summary>
        /// Runs synchronously on the worker thread, so the worker stays busy, and can be cancelled,
        /// until the loop ends.
        /// </summary>
        private void InternalStart(object? sender, DoWorkEventArgs e)
        {
            var bw = sender as BackgroundWorker;

            // Throwing here ends the worker at once.
            if (Subscription == null)
            {
                Logger.LogError("Cannot start SignalR client without subscription registered");
                throw new InvalidOperationException("Cannot start SignalR client without subscription registered");
            }

            // Only the first failure is logged and raises OnConnectionClosed, so failed tries
            // every two seconds do not flood the log or subscribers.
            var firstTry = true;

            while (!IsConnected)
            {
                // Cancellation is checked at the start of each pass; a StopAsync made during the
                // sleep takes effect up to two seconds later.
                if (bw!.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                if (firstTry)
                {
                    Logger.LogInformation("Starting SignalR connection");
                }

                try
                {
                    // Blocking waits are used because this loop runs on the worker thread.
                    HubConnection!.StartAsync().GetAwaiter().GetResult();

                    HubProxy!.JoinGroup().GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    if (firstTry)
                    {
                        Logger.LogError( ex, ex.Message);
                        NotifyDisconnectedAsync(ex).GetAwaiter().GetResult();
                    }
                    firstTry = false;
                }

                if (!IsConnected)
                {
                    Thread.Sleep(2000);
                }
                else
                {
                    NotifyConnectedAsync(string.Empty).GetAwaiter().GetResult();
                }
            }

            e.Result = true;
        }

        /// <summary>
        /// The proxy argument is used only when the connection is first built and is ignored on
        /// later calls.
        /// </summary>
        public async Task StartAsync(IWebProxy? proxy)
        {
            if (HubConnection == null)
            {
                CreateHubConnection(proxy);
            }
            // A loop still winding down after a stop is waited for, so this start gets a loop of
            // its own.
            while (_connectWorker?.IsBusy == true && _connectWorker.CancellationPending)
            {
                await Task.Delay(100);
            }

            // A second StartAsync while a loop is still running does nothing; RunWorkerAsync
            // returns at once, so wait for OnConnectionOpened to know when the client is
            // connected.
            if (_connectWorker == null || (_connectWorker != null && !_connectWorker.IsBusy && !IsConnected))
            {
                _connectWorker = new BackgroundWorker();
                _connectWorker.WorkerReportsProgress = false;
                _connectWorker.WorkerSupportsCancellation = true;
                _connectWorker.DoWork += InternalStart;
                _connectWorker.RunWorkerCompleted += RunWorkerCompleted;
                _connectWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// When a loop is running, this call only cancels it, and the second check then fails
        /// because the worker is still busy; LeaveGroup and StopAsync run only when no loop is
        /// running, and their exceptions reach the caller.
        /// </summary>
        public async Task StopAsync()
        {
            if (_connectWorker != null && _connectWorker.IsBusy)
            {
                _connectWorker.CancelAsync();
            }
            if ((_connectWorker == null || !_connectWorker.IsBusy) && IsConnected)
            {
                await HubProxy!.LeaveGroup();
                await HubConnection!.StopAsync();
            }
        }

        /// <summary>
        /// Has no await, so it completes synchronously and raises the event on the calling thread;
        /// connectionId is not used.
        /// </summary>
        public async Task NotifyConnectedAsync(string connectionId)
        {
            Logger.LogInformation("Hub connected");
            OnConnectionOpened?.Invoke(this, EventArgs.Empty);
        }

        public async Task NotifyDisconnectedAsync(Exception? e)
        {
            // e is null when the connection closes without an error, so the log falls back to
            // "Unknown".
            Logger.LogError(e, "Hub disconnected: " + (e?.Message ?? "Unknown"));
            OnConnectionClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
