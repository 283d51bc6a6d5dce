/*
 * Contract for launching a URL given as a string.
 */
namespace Zalvimex.Services;

public interface IUrlLauncher
{
    public void Open(string url);
}
