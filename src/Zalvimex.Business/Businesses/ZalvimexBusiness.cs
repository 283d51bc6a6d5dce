/*
 * Forwards update requests to the manager and asks the server whether this installation is
 * compatible. UpdateZalvimex only signals IZalvimexManager. CheckCompatibility builds a request
 * from the operating details, the given version and an OUID from FingerPrintHelpers. It sends the
 * request through the gateway, hands the answer to the manager, then returns it.
 */
using Microsoft.Extensions.Logging;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Common.Shared.Models;
using Zalvimex.Services.Shared.Interfaces;
using Zalvimex.Services.Shared.Models.Requests.Compatibility;
using Zalvimex.Common.Shared.Helpers;

namespace Zalvimex.Business.Businesses
{
    public class ZalvimexBusiness : IZalvimexBusiness
    {
        private readonly ILogger<ZalvimexBusiness> _logger;
        private readonly IZalvimexManager _zalvimexManager;
        private readonly IGatewayService _gatewayService;

        public ZalvimexBusiness(ILogger<ZalvimexBusiness> logger,
            IZalvimexManager zalvimexManager,
            IGatewayService gatewayService)
        {
            _logger = logger;
            _zalvimexManager = zalvimexManager;
            _gatewayService = gatewayService;
        }

        public void UpdateZalvimex()
        {
            _zalvimexManager.ZalvimexUpdateRequested();
        }

        public async Task<CompatibilityResponse> CheckCompatibility(OperatingDetails systemDetails, string optVersion)
        {
            try
            {
                string optOuid = FingerPrintHelpers.GetOuid();
                // Null operating details are sent as empty strings, so every request field holds a
                // value.
                var request = new CompatibilityRequest
                {
                    Architecture = systemDetails.Architecture ?? string.Empty,
                    OSLanguage = systemDetails.Language ?? string.Empty,
                    WindowsCaption = systemDetails.Caption ?? string.Empty,
                    WindowsType = systemDetails.Type ?? string.Empty,
                    WindowsVersion = systemDetails.Version ?? string.Empty,
                    ZalvimexOuid = optOuid,
                    ZalvimexVersion = optVersion
                };
                var response = await _gatewayService.GetCompatibility(request);

                // The manager receives the fetched answer before it is returned to the caller.
                _zalvimexManager.ZalvimexCompatibilityFetched(response.data);

                return response.data;
            }
            catch (Exception e)
            {
                // Any failure, whether from the OUID lookup, the server call or the manager, is
                // logged, and the method returns null instead of throwing, so callers must handle
                // a null result.
                _logger.LogError(e, "Failed to get compatibility due to: " + e.Message);
            }

            return null;
        }
    }
}
