/*
 * Adds group join and leave calls for every hub client, on top of the connection handling in
 * SignalRClientBase. THub must be an IHub, so HubProxy exposes these methods, and the client
 * itself implements IHub so it can be used wherever an IHub is expected. Each call is sent only
 * while connected, and any exception is logged rather than thrown.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using WebSocketAPI.Client.Shared.Interfaces;
using WebSocketAPI.Common.Interfaces.Hubs;

namespace WebSocketAPI.Client.SignalR.Clients
{
    public abstract class HubSignalRClientBase<THub, TReceiver> : SignalRClientBase<THub, TReceiver>, IHub
        where THub : IHub
    {
        protected HubSignalRClientBase(ILogger logger, string hubUrl, ITokenProvider tokenProvider) : base(logger, hubUrl, tokenProvider)
        {
        }

        /// <summary>
        /// The admin variants take the user id to act for; the plain variants pass nothing and act
        /// for this connection.
        /// </summary>
        public async Task JoinGroupAdmin(string userId)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.JoinGroupAdmin(userId);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        /// <summary>
        /// The base class also calls HubProxy.JoinGroup directly on each start and reconnect, not
        /// through this wrapper, so failures there are not caught by this method.
        /// </summary>
        public async Task JoinGroup()
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.JoinGroup();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        public async Task LeaveGroupAdmin(string userId)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.LeaveGroupAdmin(userId);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        /// <summary>
        /// StopAsync calls HubProxy.LeaveGroup directly before stopping, so this wrapper is only
        /// for explicit use.
        /// </summary>
        public async Task LeaveGroup()
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.LeaveGroup();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }
    }

}
