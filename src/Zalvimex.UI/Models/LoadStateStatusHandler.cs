/*
 * Marks a LoadState as InProgress for the lifetime of a using block. Disposing the handler sets it
 * back to Done.
 */
using System;

namespace Zalvimex.Models;

public class LoadStateStatusHandler : IDisposable
{
    private LoadState LoadState { get; set; }
    
    public LoadStateStatusHandler(LoadState loadState)
    {
        LoadState = loadState;
        // Set at construction, so the state changes as soon as the handler is created.
        LoadState.State = LoadState.States.InProgress;
    }

    public void Dispose()
    {
        // Sets Done without counting, even if other handlers on the same LoadState are still open.
        LoadState.State = LoadState.States.Done;
    }
}
