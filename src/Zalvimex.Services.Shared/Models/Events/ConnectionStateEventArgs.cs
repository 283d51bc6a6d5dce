using System;

namespace Zalvimex.Services.Shared.Models.Events;

/// <summary>
/// Raised by IMirelorConnectionWatcher; NeedProxy tells whether the connection needs a proxy.
/// </summary>
public class ConnectionStateEventArgs : EventArgs
{
    public bool Connected { get; set; }
    public bool NeedProxy { get; set; }
}
