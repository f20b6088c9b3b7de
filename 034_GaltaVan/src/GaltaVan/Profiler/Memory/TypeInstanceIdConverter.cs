/*
 * Provides two TypeConverters that turn text into instance ids and back. TypeInstanceIdConverter
 * maps between string and TypeInstanceId. RawInstanceIdConverter maps between string and a plain
 * uint, and also formats a TypeInstanceId. Both accept an optional leading '#', surrounding white
 * space and group separators, and return null instead of throwing when the text is not a valid
 * unsigned number.
 */
using System;
using GaltaVan.Metadata;
using GaltaVan.Threading;
using System.ComponentModel;

namespace GaltaVan.Profiler.Memory
{
    public class TypeInstanceIdConverter : TypeConverter
    {
        public TypeInstanceIdConverter()
        {
        }

        /// <summary>
        /// Only string sources are advertised; ConvertFrom throws NotSupportedException for
        /// anything else, including null.
        /// </summary>
        public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType)
        {
            return typeof(string).Equals(sourceType);
        }
        public override bool CanConvertTo( ITypeDescriptorContext context, Type destinationType)
        {
            return typeof(string).Equals( destinationType);
        }

        /// <summary>
        /// Parses with CurrentCulture whatever culture is passed. In en-US, "#1,234" loses its '#'
        /// and yields TypeInstanceId(1234). "-5" (no sign allowed) and "4294967296" (above
        /// uint.MaxValue) fail TryParse and yield null, because a boxed empty Nullable is a null
        /// reference.
        /// </summary>
        public override object ConvertFrom( ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if(value is string text)
            {
                if(text.StartsWith("#"))
                {
                    text = text.Substring(1);
                }

                return uint.TryParse( text, 
                    System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowThousands, 
                    System.Globalization.CultureInfo.CurrentCulture, out uint result)
                    ? new TypeInstanceId( result) : (TypeInstanceId?)null;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// CanConvertTo advertises only string, yet a TypeInstanceId destination is also accepted
        /// and returns the same boxed value; any other value or destination throws.
        /// </summary>
        public override object ConvertTo( ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if( value is TypeInstanceId typeInstanceId)
            {
                if (typeof(string).Equals(destinationType))
                    return typeInstanceId.ToString("", System.Globalization.CultureInfo.CurrentCulture);
                else if( typeof(TypeInstanceId).Equals( destinationType))
                    return value;
            }

            throw new NotSupportedException();
        }

    }

    public class RawInstanceIdConverter : TypeConverter
    {
        public RawInstanceIdConverter()
        {
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return typeof(string).Equals(sourceType);
        }
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return typeof(string).Equals(destinationType);
        }

        /// <summary>
        /// Unlike TypeInstanceIdConverter, a null value returns null and parsing uses the culture
        /// argument; a null culture makes TryParse use the current culture. For example, "# 42 "
        /// becomes the uint 42 after the '#' and spaces are dropped, and "abc" becomes null.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {   
            if( value == null)
            {
                return null;
            }
            else if (value is string text)
            {
                if (text.StartsWith("#"))
                {
                    text = text.Substring(1);
                }


                return uint.TryParse( text,
                    System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowThousands,
                    culture, out uint result) 
                    ? result : (uint?)null;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Both TypeInstanceId and raw uint are formatted through TypeInstanceId.ToString, so a raw
        /// id prints the same way as a typed one. Only a string destination is served, and null
        /// passes through as null.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value == null)
            {
                return null;
            }
            else if( value is TypeInstanceId typeInstanceId)
            {
                if (typeof(string).Equals(destinationType))
                    return typeInstanceId.ToString("", culture);
            }
            else if( value is uint rawId)
            {
                if (typeof(string).Equals(destinationType))
                    return new TypeInstanceId( rawId).ToString("", culture);
            }

            throw new NotSupportedException();
        }

    }
}
