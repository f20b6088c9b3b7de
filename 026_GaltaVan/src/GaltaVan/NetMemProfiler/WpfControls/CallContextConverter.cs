/*
 * Turns a CallContext into either a small icon or a text label for a WPF binding, based on the
 * binding's target type. ImageSource targets get an image resource. String targets get a fixed
 * English label. Any other target type gives null. Default is a shared instance, so one converter
 * can serve every binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    [ValueConversion(typeof(CallContext), typeof(object))]
    public class CallContextConverter : IValueConverter
    {
        public CallContextConverter()
        {
        }

        public static readonly CallContextConverter Default = new CallContextConverter();

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (targetType.Equals(typeof(ImageSource)))
            {
                if (value is CallContext callContext)
                {
                    switch (callContext)
                    {
                        case CallContext.Standard:
                            // Standard gives null, meaning no icon. That is different from the
                            // Empty resource returned below.
                            return null;
                        case CallContext.UnmanagedInterop:
                            return WpfResources.UnmanagedInteropSmall;
                        case CallContext.InternalCall:
                            return WpfResources.ManagedClassSmall; 
                        case CallContext.OtherUnmanaged:
                            return WpfResources.OtherUnmanagedSmall;
                    }
                }
                // This is reached when the value is not a CallContext or is a member outside the
                // four listed cases.
                return WpfResources.Empty;
            }
            else if (targetType.Equals(typeof(string)) && value is CallContext c)
            {
                switch (c)
                {
                    case CallContext.Standard:
                        return "Managed";
                    case CallContext.UnmanagedInterop:
                        return "Unmanaged interop";
                    case CallContext.InternalCall:
                        return "Internal call";
                    case CallContext.OtherUnmanaged:
                        return "Other unmanaged";
                }
            }
            // This is also reached for a string target whose CallContext matches none of the four
            // cases.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Conversion only goes one way. Any binding that pushes a value back to its source
            // through this converter throws.
            throw new NotSupportedException();
        }
    }
}
