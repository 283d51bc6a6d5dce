/*
 * Holds the gateway API address, which every initializer must set because it is required.
 */
namespace Zalvimex.Services.Shared.Configuration;

public class ServicesSettings
{
    public required string GatewayApiUrl { get; set; }
}
