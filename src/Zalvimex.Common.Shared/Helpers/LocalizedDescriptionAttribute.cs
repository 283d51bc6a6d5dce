/*
 * Looks up the description in a resource table on each read. A blank resource shows as the key in
 * double brackets, for example "[[Title]]".
 */
using System.ComponentModel;
using System.Resources;

namespace Zalvimex.Common.Shared.Helpers;

public class LocalizedDescriptionAttribute : DescriptionAttribute {
    private string _resourceKey;
    private readonly ResourceManager _resourceManager;
    public LocalizedDescriptionAttribute(string resourceKey, Type resourceType) {
        _resourceKey = resourceKey;
        _resourceManager = new(resourceType);
    }

    public override string Description {
        get {
            // A missing key makes GetString return null, which throws here instead of giving the
            // bracketed fallback.
            var str = _resourceManager?.GetString(_resourceKey)
                      ?? throw new NullReferenceException();

            return string.IsNullOrWhiteSpace(str) ? $"[[{_resourceKey}]]" : str;
        }
    }
}
