/*
 * Carries a version string with an event; Version defaults to empty.
 */
using System;

namespace Zalvimex.Services
{
    public class ZalvimexUpdateEventArgs : EventArgs
    {
        public string Version { get; set; } = String.Empty;
    }
}
