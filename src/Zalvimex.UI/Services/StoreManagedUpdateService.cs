/*
 * Update service for builds whose updates come from an app store: Start, Stop, CheckUpdateAsync
 * and UpdateAsync do nothing and complete at once, the events are never raised, and the version
 * reported is the string given to the constructor.
 */
namespace Zalvimex.Services;

public class StoreManagedUpdateService : IZalvimexUpdateService
{
    private readonly string _version;

    public StoreManagedUpdateService(string version)
    {
        _version = version;
    }

#pragma warning disable CS0067 // The store ships updates, so there is nothing to notify.

    public event EventHandler<ZalvimexUpdateEventArgs>? OnNewUpdateAvailable;
    public event EventHandler<ZalvimexUpdateEventArgs>? OnNoUpdateAvailable;

#pragma warning restore CS0067

    public void Start()
    {
    }

    public void Stop()
    {
    }

    public Task UpdateAsync() => Task.CompletedTask;

    public Task CheckUpdateAsync() => Task.CompletedTask;

    public string GetCurrentBinaryVersionInUse() => _version;
}
