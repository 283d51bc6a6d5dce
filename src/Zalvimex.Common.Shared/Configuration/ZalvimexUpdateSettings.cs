/*
 * Holds one required setting, the update feed URL, set at creation.
 */
namespace Zalvimex.Common.Shared.Configuration;

public class ZalvimexUpdateSettings
{
    public required string UpdateFeedUrl { get; set; }
}
