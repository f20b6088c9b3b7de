/*
 * Converts EnumItem values to and from other types for WPF display. Any input that is not already
 * an EnumItem is wrapped as the DisplayValue of a new one. ConvertTo turns an item's DisplayValue
 * into a string, a UIElement, an ImageSource or any other requested type. The UIElement path tests
 * a fixed series of WPF and System.Drawing types, then tries the value's own TypeDescriptor
 * converter, then falls back to plain text. Bitmap and Icon values are turned into image sources
 * through ImageSourceHelpers.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using GaltaVan.Mvvm;       
using Image = System.Windows.Controls.Image;


namespace GaltaVan.Mvvm
{
    // EnumItem type is used, requires type converter

    internal class EnumItemTypeConverter : TypeConverter
    {
        public EnumItemTypeConverter()
        {
        }

        /// <summary>
        /// Returning true for every source type means ConvertFrom must accept any input, including
        /// null, which becomes an EnumItem whose DisplayValue is null.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // ConvertFrom just puts source in EnumItem.DisplayValue
            return true;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // An EnumItem passes through unchanged, so converting twice does not nest one item
            // inside another.
            if (!(value is EnumItem))
            {
                return new EnumItem() {DisplayValue = value};
            }
            return value;
        }

        /// <summary>
        /// Advertises every destination type; unmatched ImageSource cases and non-EnumItem input
        /// end as null rather than throwing.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return true;
        }


        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only EnumItem input is converted; anything else falls through to the final null.
            if (value is EnumItem enumItem)
            {
                if (destinationType == typeof(string))
                    return enumItem.ToString();

                if (destinationType == typeof(UIElement))
                {
                    object displayValue = enumItem.DisplayValue;

                    // A null or string display value is shown as the item's own ToString text
                    // rather than as the raw value.
                    if (displayValue == null || displayValue is string)
                        return new TextBlock { Text = enumItem.ToString() };
                    if (displayValue is UIElement displayTile)
                    {                           
                        // A WPF element can have only one visual parent, so an element already
                        // placed in a tree is cloned by writing it to XAML and reading it back.
                        // The clone keeps only what XamlWriter can serialise. An element with no
                        // parent is returned as it is.
                        if (VisualTreeHelper.GetParent(displayTile) != null)
                            return (UIElement)XamlReader.Load(
                                XmlReader.Create(new StringReader(XamlWriter.Save(displayValue))));
                        return displayTile;
                    }

                    // The DataTemplate is applied to the EnumItem itself, so the template binds
                    // against the item and not against the display value.
                    if (displayValue is DataTemplate template)
                        return new ContentPresenter {Content = enumItem, ContentTemplate = template};
                    if (displayValue is Style style)
                        return new TextBlock {Style = style, Text = enumItem.ToString()};
                    if (displayValue is ImageSource imageValue)
                        return new Image {Source = imageValue};
                    if (displayValue is System.Windows.Media.Drawing wpfDrawing)
                        return new Image { Source = new DrawingImage(wpfDrawing) };
                    if (displayValue is Brush brush)
                        return new TextBlock {Background = brush, Text = enumItem.ToString()};
                    if (displayValue is System.Drawing.Bitmap bitmap)
                        return new Image { Source = ImageSourceHelpers.CreateFromBitmap(bitmap) };
                    if (displayValue is System.Drawing.Icon icon)
                        return new Image { Source = ImageSourceHelpers.CreateFromIcon(icon) };


                    // See if we are lucky - any standard type converters available?
                    TypeConverter converter  = TypeDescriptor.GetConverter(displayValue);

                    // The display value's own converter gets the first try at producing an
                    // element; a null or non-UIElement result falls through to text.
                    if (converter.CanConvertTo(typeof(UIElement)))
                    {
                        var result = converter.ConvertTo(context, culture, displayValue, typeof (UIElement)) as UIElement;
                        if (result != null) return result;
                    }

                    string text;

                    // Text uses the converter's culture-aware string form when one exists and
                    // ToString otherwise; for example, a DateTime is formatted with the given
                    // culture.
                    if (converter.CanConvertTo(typeof(string)))
                        text = converter.ConvertToString(context, culture, displayValue);
                    else
                        text = displayValue.ToString();

                    return new TextBlock { Text = text };
                }
                if (destinationType == typeof (ImageSource))
                {

                    // If the EnumItem contains an ImageSource or something convertable to an ImageSource, return the image.
                    // Else return null and let the default cell renderer use the default DisplayValue.
                    object displayValue = enumItem.DisplayValue;
                    // A null display value is returned as null here, so it never reaches the
                    // GetType call below.
                    if (displayValue == null || displayValue is ImageSource)
                        return displayValue;

                    // See if we are lucky - any standard type converters available
                    ImageSourceConverter iconvert = new ImageSourceConverter();
                    // ImageSourceConverter accepts inputs such as strings, Uris, streams and byte
                    // arrays. Other values fall through to the Bitmap and Icon checks, and
                    // anything still unmatched ends as null at the end of the method.
                    if (iconvert.CanConvertFrom(context, displayValue.GetType()))
                        return iconvert.ConvertFrom(context, culture, displayValue);


                    // Manually add support for System.Drawing.Bitmap and Icon
                    if (displayValue is System.Drawing.Bitmap bitmap) return ImageSourceHelpers.CreateFromBitmap(bitmap);
                    if (displayValue is System.Drawing.Icon icon) return ImageSourceHelpers.CreateFromIcon(icon);

                }
                else
                {
                    object displayValue = enumItem.DisplayValue;
                    // For any other destination, a null value or a value already assignable to the
                    // destination is returned untouched; for example, asking for object returns
                    // the display value itself.
                    if (displayValue == null || destinationType.IsAssignableFrom(displayValue.GetType()))
                        return displayValue;


                    // See if we are lucky - any standard type converters available?
                    TypeConverter converter = TypeDescriptor.GetConverter(destinationType);
                    // Otherwise the destination type's converter tries to convert the value; for
                    // example, the string "12" requested as int goes through Int32Converter. If it
                    // cannot, the raw display value is returned even though it is not of the
                    // requested type.
                    if (converter.CanConvertFrom(displayValue.GetType()))
                        return converter.ConvertFrom(context, culture, displayValue);

                    return displayValue;
                }
            }

            return null;
        }
    }
}
