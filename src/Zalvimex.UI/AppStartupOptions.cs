/*
 * Holds startup settings App reads: extra service registrations, tray and background flags, and
 * configuration overrides layered between deployment JSON and user settings.
 */
using System;
using System.Collections.Generic;

namespace Zalvimex
{
    public class AppStartupOptions
    {
        /// <summary>
        /// Defaults to a no-op, so App can call it without a null check.
        /// </summary>
        public Action<Microsoft.Extensions.DependencyInjection.IServiceCollection> RegisterPlatformServices { get; set; } = _ => { };
        public bool IsTrayAvailable { get; set; }
        public bool StartInBackground { get; set; }
        public IDictionary<string, string?> ConfigurationOverrides { get; set; }
            = new Dictionary<string, string?>();
    }
}
