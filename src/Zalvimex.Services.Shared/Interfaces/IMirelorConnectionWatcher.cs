/*
 * Contract for a startable, stoppable watcher that raises ConnectionStateEventArgs when the
 * connection state changes.
 */
using Zalvimex.Services.Shared.Models.Events;
using System;

namespace Zalvimex.Services.Shared.Interfaces;

public interface IMirelorConnectionWatcher
{
    event EventHandler<ConnectionStateEventArgs> OnConnectionStateChanged;

    void Start();

    void Stop();
}
