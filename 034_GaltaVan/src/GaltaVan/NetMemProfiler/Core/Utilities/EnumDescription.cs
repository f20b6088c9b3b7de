/*
 * Turns enum values into their DescriptionAttribute text and back: Parse compares the input with
 * each value's GetDescription result, then falls back to Enum.Parse.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace GaltaVan.NetMemProfiler.Core.Utilities
{
    internal sealed class EnumDescription
    {
        private EnumDescription()
        {
        }

        internal static string GetDescription(Enum value)
        {
            // Combined flags or undefined numbers give a ToString with no matching field, so a
            // null field falls back to that text.
            FieldInfo field = value.GetType().GetField(value.ToString());
            if (field == null)
            {
                return value.ToString();
            }

            DescriptionAttribute[] array = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (array.Length != 0)
            {
                return array[0].Description;
            }

            return value.ToString();
        }

        internal static object Parse(Type enumType, string text)
        {
            return EnumDescription.Parse(enumType, text, false);
        }

        internal static object Parse(Type enumType, string text, bool ignoreCase)
        {
            if (ignoreCase)
            {
                text = text.ToLower();
            }

            // The first value whose description matches wins, so equal descriptions resolve to the
            // earliest value in GetValues order.
            foreach (Enum enumValue in Enum.GetValues(enumType))
            {
                string description = EnumDescription.GetDescription(enumValue);
                if (ignoreCase)
                {
                    description = description.ToLower();
                }

                if (description == text)
                {
                    return enumValue;
                }
            }

            // With no description match, Enum.Parse tries names, numbers and comma lists, and
            // throws if none fit.
            return Enum.Parse(enumType, text, ignoreCase);
        }
    }
}
