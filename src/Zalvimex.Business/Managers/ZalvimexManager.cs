/*
 * Turns compatibility check results and update requests into events for subscribers. Callers
 * report a fetched CompatibilityResponse or an update request, and the matching event is raised.
 * Message text and link are resolved through CompatibilityHelpers before raising, so subscribers
 * receive ready-to-show strings.
 */
using Microsoft.Extensions.Logging;
using Zalvimex.Business.Helpers;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Business.Shared.Models.Event;
using Zalvimex.Services.Shared.Models.Requests.Compatibility;

namespace Zalvimex.Business.Managers
{
    public class ZalvimexManager(ILogger<ZalvimexManager> logger) : IZalvimexManager
    {
        private readonly ILogger<ZalvimexManager> _logger = logger;

        public event EventHandler<ZalvimexUpdateRequestedEventArgs> OnZalvimexUpdateRequested;
        public event EventHandler<ZalvimexCompatibilityCheckEventArgs> OnZalvimexCompatibilityError;
        public event EventHandler<ZalvimexCompatibilityCheckEventArgs> OnZalvimexCompatibilityWarning;

        public void ZalvimexUpdateRequested()
        {
            // The event arguments carry no data; the event only signals that an update was asked
            // for.
            OnZalvimexUpdateRequested?.Invoke(this, new ZalvimexUpdateRequestedEventArgs());
        }

        /// <summary>
        /// Only the actions "Error" and "Warning" raise events; a null response or any other action
        /// is ignored. A missing link is passed on as empty.
        /// </summary>
        public void ZalvimexCompatibilityFetched(CompatibilityResponse response)
        {
            // The null-conditional sends a null response to the default branch instead of
            // throwing; the case labels must be constants declared on CompatibilityResponse.
            switch (response?.Action)
            {
                case CompatibilityResponse.ErrorAction:
                    // Handlers run synchronously on the caller's thread, so an exception in a
                    // handler reaches the caller of ZalvimexCompatibilityFetched.
                    OnZalvimexCompatibilityError?.Invoke(this, new ZalvimexCompatibilityCheckEventArgs
                    {
                        Message = CompatibilityHelpers.GetCompatibilityMessage(response),
                        MessageLink = CompatibilityHelpers.GetCompatibilityMessageLink(response) ?? ""
                    });
                    break;
                case CompatibilityResponse.WarningAction:
                    OnZalvimexCompatibilityWarning?.Invoke(this, new ZalvimexCompatibilityCheckEventArgs
                    {
                        Message = CompatibilityHelpers.GetCompatibilityMessage(response),
                        MessageLink = CompatibilityHelpers.GetCompatibilityMessageLink(response) ?? ""
                    });
                    break;
                default:
                    break;
            }
        }
    }
}
