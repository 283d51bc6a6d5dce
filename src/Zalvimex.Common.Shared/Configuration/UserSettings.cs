/*
 * Groups general and jobs settings, each defaulting to a new instance rather than null.
 */
namespace Zalvimex.Common.Shared.Configuration;

public class UserSettings
{
    public GeneralSettings GeneralSettings { get; set; } = new();
    public JobsSettings Jobs { get; set; } = new();
}
