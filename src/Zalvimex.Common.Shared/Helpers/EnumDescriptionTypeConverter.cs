/*
 * Turns enum values into display strings. It uses the member's DescriptionAttribute text when that
 * text is non-empty and the member name otherwise. Conversions to any type other than string go to
 * the base EnumConverter.
 */
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Zalvimex.Common.Shared.Helpers;

public class EnumDescriptionTypeConverter : EnumConverter {
    public EnumDescriptionTypeConverter(Type type) : base(type) { }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
        if (destinationType == typeof(string)) {
            if (value != null) {
                // A combined flags value or an undefined number has no field with that name, so fi
                // is null and the result is an empty string, the same as for a null value.
                FieldInfo? fi = value.GetType().GetField(value.ToString()!);

                if (fi != null) {
                    var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    return attributes.Length > 0 && !string.IsNullOrEmpty(attributes[0].Description)
                        ? attributes[0].Description
                        : value.ToString();
                    }
                }
            return string.Empty;
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }
}
