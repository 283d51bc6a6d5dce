using System.Text.Json;

namespace Zalvimex.Services.Shared.Models.Requests.Configuration;

/// <summary>
/// All our application setting file... Keep this in sync with GatewayAPI.Business.Models.DTOs.Configuration.LocalConfigurationDTO
/// </summary>
public class LocalConfigurationDTO
{
    /// <summary>
    /// Holds the raw settings JSON. JsonDocument is disposable, so whoever gets one should dispose
    /// it.
    /// </summary>
    public JsonDocument Content { get; set; }
}
