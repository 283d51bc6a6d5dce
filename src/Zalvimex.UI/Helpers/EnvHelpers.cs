using System.IO;
using System.Linq;
using System.Reflection;
using Zalvimex.Common.Shared.Models;
using Zalvimex.Common.Shared.Platform;

namespace Zalvimex.Helpers
{
    /// <summary>
    /// Deployment environment of this build: the environment compiled in (assembly metadata
    /// "ZalvimexEnvironment"), the one a local override may enforce, and the embedded deployment
    /// configuration files (appsettings.json, then appsettings.{environment}.json).
    /// </summary>
    public static class EnvHelpers
    {
        private const string ConfigurationResourcePrefix = "Zalvimex.Configuration.";

        private static Assembly Assembly => typeof(EnvHelpers).Assembly;

        public static string? GetCompiledEnv()
        {
            return Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(a => a.Key == "ZalvimexEnvironment")?.Value;
        }

        /// <summary>
        /// The enforced environment wins over the compiled one.
        /// </summary>
        public static string? GetEnvironmentName()
        {
            return ZalvimexPlatform.LocalOverrides.EnforcedEnvironment ?? GetCompiledEnv();
        }

        public static bool IsEnforcedEnvDifferentFromCompiledEnv()
        {
            return GetEnvironmentName() != GetCompiledEnv();
        }

        public static Stream? GetBaseDeploymentConfiguration()
        {
            return Assembly.GetManifestResourceStream(ConfigurationResourcePrefix + "appsettings.json");
        }

        public static Stream? GetEnvDeploymentConfiguration()
        {
            return Assembly.GetManifestResourceStream($"{ConfigurationResourcePrefix}appsettings.{GetEnvironmentName()}.json");
        }

        public static OperatingDetails GetSystemDetails()
        {
            return ZalvimexPlatform.SystemInformation.GetSystemDetails();
        }
    }
}
