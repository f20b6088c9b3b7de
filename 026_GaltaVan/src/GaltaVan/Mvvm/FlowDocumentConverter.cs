/*
 * Turns a FormattedText value into WPF flow content for bindings, handing the building itself to
 * FlowDocumentBuilder. The single-value Convert takes its control from the converter parameter or
 * the bindable Control property and returns a FlowDocument. The multi-value Convert reads the
 * text, element, link command and hyperlink brush by position, and returns either a FlowDocument
 * or a sequence of Inline objects depending on the binding's target type. Documents from the
 * multi-value path bring themselves into view once, on their first load.
 */
using GaltaVan.Presenters;
using GaltaVan.Wpf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using FormattedText = GaltaVan.Presenters.FormattedText;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// The attribute describes the single-value direction only; the multi-value path can also
    /// produce inlines.
    /// </summary>
    [ValueConversion(typeof(FormattedText), typeof(FlowDocument))]
    public class FlowDocumentConverter : DependencyObject, IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// Registered as a dependency property so it can be set by binding, which is why the
        /// converter derives from DependencyObject.
        /// </summary>
        public static readonly DependencyProperty LinkClickCommandProperty =
            DependencyProperty.Register("LinkClickCommand",
            typeof(ICommand), typeof(FlowDocumentConverter), new PropertyMetadata());

        /// <summary>
        /// Backs Control; Convert falls back to it when the converter parameter is not a Control.
        /// </summary>
        public static readonly DependencyProperty ControlProperty =
            DependencyProperty.Register("Control",
            typeof(Control), typeof(FlowDocumentConverter), new PropertyMetadata());

        #region IValueConverter Members

        #region Public Properties

        /// <summary>
        /// Gets or sets the Control used when rendering the document.
        /// </summary>
        public Control Control
        {
            get { return (Control)GetValue(ControlProperty); }
            set { SetValue(ControlProperty, value); }
        }

        public ICommand LinkClickCommand
        {
            get { return (ICommand)GetValue(LinkClickCommandProperty); }
            set { SetValue(LinkClickCommandProperty, value); }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Null input gives null, and anything other than FormattedText throws
        /// NotSupportedException. A Control passed as ConverterParameter takes precedence over the
        /// Control property, so one converter instance can serve several controls.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            else if (value is FormattedText)
            {
                FormattedText ft = (FormattedText)value;
                FlowDocumentBuilder documentBuilder;

                Control control = parameter as Control;
                if (control == null)
                    control = this.Control;
                if (control != null)
                    documentBuilder = new FlowDocumentBuilder(control);
                else
                {
                    ResourceDictionary resourceDict = parameter as ResourceDictionary ?? System.Windows.Application.Current.Resources;
                    throw new NotImplementedException();
                }

                return documentBuilder.CreateDocument(ft);
            }
            else
                throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion Public Methods

        #endregion IValueConverter Members

        /// <summary>
        /// Values by position: [0] the FormattedText, [1] the FrameworkElement the builder works
        /// from, [2] an optional ICommand for link clicks, [3] an optional Brush for hyperlinks.
        /// The target type picks the output: inlines for an inline sequence, a document for exactly
        /// FlowDocument, and an exception for any other type.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // True when targetType is IEnumerable<Inline> or a type implementing it; a target type
            // of object gives false and, not being FlowDocument, throws.
            bool inlines = typeof(IEnumerable<Inline>).IsAssignableFrom(targetType);
            if (!inlines && !typeof(FlowDocument).Equals(targetType))
                throw new NotSupportedException();

            // With fewer than two values, or a first value that is not FormattedText (for instance
            // an unresolved binding supplying UnsetValue), an empty result of the requested kind
            // is returned instead of throwing.
            if (values.Length > 1 && values[0] is FormattedText)
            {
                FormattedText ft = (FormattedText)values[0];
                FrameworkElement element = values[1] as FrameworkElement;
                ICommand linkCommand = values.Length > 2 ? values[2] as ICommand : null;
                Brush hyperlinkForegroundBrush = values.Length > 3 ? values[3] as Brush : null;

                FlowDocumentBuilder documentBuilder;

                if (element != null)
                {
                    documentBuilder = new FlowDocumentBuilder(element);
                    // The brush is applied only together with a command, so a brush at index 3
                    // with no command at index 2 is ignored.
                    if (linkCommand != null)
                    {
                        documentBuilder.LinkClickCommand = linkCommand;
                        documentBuilder.DefaultHyperlinkForeground = hyperlinkForegroundBrush;
                    }
                }
                else
                {
                    ResourceDictionary resourceDict = parameter as ResourceDictionary ?? System.Windows.Application.Current.Resources;
                    throw new NotImplementedException();
                }

                if (inlines)
                {
                    return documentBuilder.CreateInlines(ft);
                }
                else
                {
                    var result = documentBuilder.CreateDocument(ft);
                    result.Loaded += doc_Loaded;

                    return result;
                }
            }
            else
            {
                if (inlines)
                    return new Inline[0];
                else
                    return new FlowDocument();
            }
        }

        /// <summary>
        /// Static handler that detaches itself on its first call, so later reloads of the same
        /// document do not bring it into view again, and the handler keeps no reference to a
        /// converter instance.
        /// </summary>
        private static void doc_Loaded(object sender, RoutedEventArgs e)
        {
            var document = (FlowDocument)sender;
            document.Loaded -= doc_Loaded;
            document.BringIntoView();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
