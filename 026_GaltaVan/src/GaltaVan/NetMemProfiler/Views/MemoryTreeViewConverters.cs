/*
 * Converters and an image selector for rendering method and memory tree rows. Sizes are shown as
 * rounded kilobytes. Row icons and italic text depend on the item's Type with the MissingFrames
 * flag masked off. The text color converter derives from FrameworkContentElement so its two
 * brushes can be dependency properties set or bound in XAML, and it returns the faded brush for
 * items that have missing frames.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using GaltaVan.NetMemProfiler.ViewModels;
using System.Globalization;

namespace GaltaVan.NetMemProfiler.Views
{
    public class MemoryNodeSizeConverter : IValueConverter
    {
        public MemoryNodeSizeConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is long len)
            {
                // Adding 512 before integer division rounds to the nearest kilobyte, half up: 1535
                // gives 2047/1024 = 1, so "1 KB", and 1536 gives 2048/1024 = 2; N0 adds the
                // culture's group separators.
                return string.Format(culture, "{0:N0} KB", (len + 512) / 1024);
            }

            // Only a boxed long is formatted; null, int or any other value gives an empty string.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion works one way only.
            throw new NotSupportedException();
        }
    }

    public class MethodImageSelector : TreeListNodeImageSelector
    {
        /// <summary>
        /// Shared instance so XAML can reference one selector instead of creating its own.
        /// </summary>
        public static readonly MethodImageSelector Default = new MethodImageSelector();

        public MethodImageSelector()
        {
        }

        public override ImageSource Select(TreeListRowData rowData)
        {
            if (rowData.Row is MethodsViewItem treeITem)
            {
                bool indirect = treeITem.IsIndirect;

                // MissingFrames is a flag bit combined with the kind, so it is cleared before the
                // switch; without that a Function with missing frames would match no case and get
                // no icon.
                switch (treeITem.Type & ~MethodsViewItemType.MissingFrames)
                {
                    case MethodsViewItemType.Assembly:
                        return WpfResources.GetResourceBitmap("AssemblySmall");
                    case MethodsViewItemType.Namespace:
                        return WpfResources.GetResourceBitmap("NamespaceSmall");
                    case MethodsViewItemType.Type:
                        return WpfResources.GetResourceBitmap("TypeSmall");
                    case MethodsViewItemType.Function:
                        // The indirect flag changes the icon only for the Function, CallerFunction
                        // and CalledFunction kinds.
                        if (indirect)
                            return WpfResources.GetResourceBitmap("IndirectMethodSmall");
                        return WpfResources.GetResourceBitmap("MethodSmall");
                    case MethodsViewItemType.CallerFunction:
                        if (indirect)
                            return WpfResources.GetResourceBitmap("IndirectCallerSmall");
                        return WpfResources.GetResourceBitmap("CallerSmall");
                    case MethodsViewItemType.Module:
                        return WpfResources.GetResourceBitmap("UnmanagedModuleSmall");
                    case MethodsViewItemType.CalledFunctions:
                        return WpfResources.GetResourceBitmap("CalleeSmall");
                    case MethodsViewItemType.CallerFunctions:
                        return WpfResources.GetResourceBitmap("CallerSmall");
                    case MethodsViewItemType.CalledFunction:
                        if (indirect)
                            return WpfResources.GetResourceBitmap("IndirectCalleeSmall");
                        return WpfResources.GetResourceBitmap("CalleeSmall");
                }
            }

            // Rows that are not MethodsViewItem, and kinds with no case above, show no image.
            return null;
        }
    }

    public class MethodFontStyleConverter : IValueConverter
    {
        public static readonly MethodFontStyleConverter Default = new MethodFontStyleConverter();
        public MethodFontStyleConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var treeITem = value as MethodsViewItem;
            if (treeITem != null)
            {
                // The MissingFrames bit is masked for the same reason as in the image selector, so
                // flagged group rows still match.
                MethodsViewItemType type = treeITem.Type & ~MethodsViewItemType.MissingFrames;
                if (type == MethodsViewItemType.CallerFunctions ||
                    type == MethodsViewItemType.CalledFunctions)
                {
                    // Only the CallerFunctions and CalledFunctions group rows are drawn in
                    // italics.
                    return FontStyles.Italic;
                }
            }
            return FontStyles.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class MethodTextColorConverter : FrameworkContentElement, IValueConverter
    {
        /// <summary>
        /// With a default of null, Convert returns null until the brush is set or bound.
        /// </summary>
        public static readonly DependencyProperty FadedForegroundProperty
            = DependencyProperty.Register("FadedForeground",
            typeof(Brush),
            typeof(MethodTextColorConverter),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ForegroundProperty
            = DependencyProperty.Register("Foreground",
            typeof(Brush),
            typeof(MethodTextColorConverter),
            new PropertyMetadata(null));

        public Brush FadedForeground
        {
            get { return (Brush)this.GetValue(FadedForegroundProperty); }
            set { this.SetValue(FadedForegroundProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)this.GetValue(ForegroundProperty); }
            set { this.SetValue(ForegroundProperty, value); }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Accepts either a bool bound directly to the missing-frames state or the whole
            // MethodsViewItem.
            if (value is bool hasMissingFrames)
            {
                if (hasMissingFrames) // bool
                {
                    return this.FadedForeground;
                }
            }
            else
            {
                if (value is MethodsViewItem treeITem &&
                    treeITem.HasMissingFrames)
                {
                    return this.FadedForeground;
                }
            }
            // False, null and any other value fall through to the normal foreground.
            return this.Foreground;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
