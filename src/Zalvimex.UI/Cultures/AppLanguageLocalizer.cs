/*
 * Adapts Localizer.Instance to IStringLocalizer. Single lookups mark a string as missing when its
 * translation equals its key, and formatted lookups reuse that flag. Listing walks the shared
 * resource set of the current UI culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using Microsoft.Extensions.Localization;
using Zalvimex.Common.Shared;
using SharedResources = Zalvimex.Common.Shared.Cultures.Resources;

namespace Zalvimex.Cultures
{
    /// <summary>
    /// The string localizer the services receive, reading the same translations as the views.
    /// </summary>
    public class AppLanguageLocalizer : IStringLocalizer<Resources>
    {
        public LocalizedString this[string name]
        {
            get
            {
                var value = Localizer.Instance[name];
                // Localizer returns the key itself when nothing is found, so this equality is the
                // not-found signal; a real translation identical to its key is also reported as
                // not found.
                return new LocalizedString(name, value, resourceNotFound: value == name);
            }
        }

        public LocalizedString this[string name, params object[] arguments]
        {
            get
            {
                var format = this[name];
                // Arguments are formatted with CurrentCulture, while the text was looked up by
                // CurrentUICulture.
                return new LocalizedString(name, string.Format(CultureInfo.CurrentCulture, format.Value, arguments), format.ResourceNotFound);
            }
        }

        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
        {
            var set = SharedResources.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, includeParentCultures);
            if (set == null)
            {
                // A culture without a resource set yields an empty list rather than an error.
                return Enumerable.Empty<LocalizedString>();
            }

            // Keys come only from the shared resources, but each value goes through the indexer,
            // so an Assets/Lang entry wins.
            return set.Cast<System.Collections.DictionaryEntry>().Select(e => this[(string)e.Key]);
        }
    }
}
