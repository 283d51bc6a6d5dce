/*
 * Contract for starting and stopping update checks, running an update, and reporting the binary
 * version in use.
 */
namespace Zalvimex.Services;

public interface IZalvimexUpdateService
{
    event EventHandler<ZalvimexUpdateEventArgs> OnNewUpdateAvailable;
    event EventHandler<ZalvimexUpdateEventArgs> OnNoUpdateAvailable;

    void Start();
    void Stop();

    Task UpdateAsync();
    Task CheckUpdateAsync();

    string GetCurrentBinaryVersionInUse();
}
