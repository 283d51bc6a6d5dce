/*
 * Declares a synchronous update trigger and an asynchronous compatibility check of operating
 * details against a version string.
 */
using Zalvimex.Common.Shared.Models;
using Zalvimex.Services.Shared.Models.Requests.Compatibility;

namespace Zalvimex.Business.Shared.Interfaces;

public interface IZalvimexBusiness
{
    void UpdateZalvimex();

    Task<CompatibilityResponse> CheckCompatibility(OperatingDetails systemDetails, string optVersion);
}
