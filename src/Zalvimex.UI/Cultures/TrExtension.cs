using System;
using Avalonia.Data;
using Avalonia.Markup.Xaml;

namespace Zalvimex.Cultures
{
    /// <summary>
    /// {x:Tr Key}: a one-way binding to the translation of Key, following culture changes.
    /// </summary>
    public class TrExtension : MarkupExtension
    {
        public TrExtension(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        public override BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            return new ReflectionBinding(nameof(LocalizedEntry.Value))
            {
                Source = Localizer.Instance.Entry(Key),
                Mode = BindingMode.OneWay
            };
        }
    }

    /// <summary>
    /// {x:TrSource Key}: the translated entry itself, as a binding source whose Value follows the
    /// culture.
    /// </summary>
    public class TrSourceExtension : MarkupExtension
    {
        public TrSourceExtension(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Localizer.Instance.Entry(Key);
        }
    }
}
