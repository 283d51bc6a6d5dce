/*
 * Tool timing settings; WaitForReadyInSeconds defaults to 30 when not configured.
 */
namespace Zalvimex.Common.Shared.Configuration;

public class ToolsSettings
{
    public int WaitForReadyInSeconds { get; set; } = 30;
}
