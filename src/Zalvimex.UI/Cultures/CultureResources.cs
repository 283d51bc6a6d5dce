/*
 * Checks a requested culture against the supported list, then gives the matched instance to the
 * process defaults, the calling thread, the shared resources and the Localizer.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using SharedResources = Zalvimex.Common.Shared.Cultures.Resources;

namespace Zalvimex.Cultures
{
    public static class CultureResources
    {
        public static List<CultureInfo> SupportedCultures { get; } = new()
        {
            new CultureInfo("en-US"),
            new CultureInfo("es-ES")
        };

        /// <summary>
        /// Applies a supported culture to the whole process and to every translated text; an
        /// unsupported one changes nothing and returns false.
        /// </summary>
        public static bool ChangeCulture(CultureInfo culture)
        {
            // Names must match exactly, so "en-GB" or "en" is rejected, and the stored instance is
            // used rather than the argument.
            var supported = SupportedCultures.FirstOrDefault(c => c.Name == culture.Name);
            if (supported == null)
            {
                return false;
            }

            // The defaults cover threads started later; the current thread needs its own
            // assignments below.
            CultureInfo.DefaultThreadCurrentCulture = supported;
            CultureInfo.DefaultThreadCurrentUICulture = supported;
            Thread.CurrentThread.CurrentCulture = supported;
            Thread.CurrentThread.CurrentUICulture = supported;
            SharedResources.Culture = supported;

            Localizer.Instance.LoadCulture(supported);
            return true;
        }
    }
}
