/*
 * Returns the text of an enum value's first DescriptionAttribute, or its member name when it has
 * none.
 */
using System.ComponentModel;
using System.Reflection;

namespace Zalvimex.Common.Shared.Helpers;

public static class EnumExtensions {
    public static string GetDescription(this Enum enumValue) {
        // Undefined numbers and combined flags have no matching field and throw
        // InvalidDataException.
        FieldInfo fieldInfo = enumValue.GetType().GetField(enumValue.ToString())
                                ?? throw new InvalidDataException();

        var attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

        if (attributes is not null && attributes.Length > 0) {
            return attributes[0].Description;
        }

        return enumValue.ToString();
    }
}
