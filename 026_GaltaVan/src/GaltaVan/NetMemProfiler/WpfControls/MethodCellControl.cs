using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    /// <summary>
    ///     The MethodCell control is used to display information.
    ///     It displays a primary and an optional secondary string representation of the value object.
    ///     It also allows the binding of Foreground, and FadedForeground.
    ///     If PrimaryIsFaded or SecondaryIsFaded is true, then the corresponding text is displayed using the FadedForeground.
    /// </summary>
    public class MethodCellControl : Control
    {
        /// <summary>
        ///     Identifies the DisplayFormatString dependency property
        /// </summary>
        public static readonly DependencyProperty DisplayFormatStringProperty =
            DependencyProperty.Register("DisplayFormatString", typeof(string), typeof(MethodCellControl),
                new PropertyMetadata("",
                    (d, e) => ((MethodCellControl)d).UpdateDisplayText()
                ));

        /// <summary>
        ///     Identifies the FadedForeground dependency property
        /// </summary>
        public static readonly DependencyProperty FadedForegroundProperty =
            DependencyProperty.Register("FadedForeground", typeof(Brush), typeof(MethodCellControl),
                new PropertyMetadata(null, ColorPropertyChanged));

        /// <summary>
        ///     Identifies the PrimaryDisplayText dependency property key.
        /// </summary>
        static readonly DependencyPropertyKey PrimaryDisplayTextPropertyKey =
            DependencyProperty.RegisterReadOnly("PrimaryDisplayText", typeof(string), typeof(MethodCellControl),
                new PropertyMetadata(""));
        /// <summary>
        ///     Identifies the PrimaryDisplayText dependency property
        /// </summary>
        public static readonly DependencyProperty PrimaryDisplayTextProperty = PrimaryDisplayTextPropertyKey.DependencyProperty;

        /// <summary>
        ///     Identifies the PrimaryForeground dependency property key.
        /// </summary>
        static readonly DependencyPropertyKey PrimaryForegroundPropertyKey =
            DependencyProperty.RegisterReadOnly("PrimaryForeground", typeof(Brush), typeof(MethodCellControl),
                new PropertyMetadata());
        /// <summary>
        ///     Identifies the PrimaryForeground dependency property
        /// </summary>
        public static readonly DependencyProperty PrimaryForegroundProperty = PrimaryForegroundPropertyKey.DependencyProperty;

        /// <summary>
        ///     Identifies the PrimaryIsFaded dependency property
        /// </summary>
        public static readonly DependencyProperty PrimaryIsFadedProperty =
            DependencyProperty.Register("PrimaryIsFaded", typeof(bool), typeof(MethodCellControl),
                new PropertyMetadata(false, ColorPropertyChanged));

        /// <summary>
        ///     Identifies the SecondaryDisplayText dependency property key.
        /// </summary>
        static readonly DependencyPropertyKey SecondaryDisplayTextPropertyKey =
            DependencyProperty.RegisterReadOnly("SecondaryDisplayText", typeof(string), typeof(MethodCellControl),
                new PropertyMetadata(""));
        /// <summary>
        ///     Identifies the SecondaryDisplayText dependency property
        /// </summary>
        public static readonly DependencyProperty SecondaryDisplayTextProperty = SecondaryDisplayTextPropertyKey.DependencyProperty;

        /// <summary>
        ///     Identifies the SecondaryForeground dependency property key.
        /// </summary>
        static readonly DependencyPropertyKey SecondaryForegroundPropertyKey =
            DependencyProperty.RegisterReadOnly("SecondaryForeground", typeof(Brush), typeof(MethodCellControl),
                new PropertyMetadata());
        /// <summary>
        ///     Identifies the SecondaryForeground dependency property
        /// </summary>
        public static readonly DependencyProperty SecondaryForegroundProperty = SecondaryForegroundPropertyKey.DependencyProperty;

        /// <summary>
        ///     Identifies the SecondaryIsFaded dependency property
        /// </summary>
        public static readonly DependencyProperty SecondaryIsFadedProperty =
            DependencyProperty.Register("SecondaryIsFaded", typeof(bool), typeof(MethodCellControl),
                new PropertyMetadata(true, ColorPropertyChanged));

        /// <summary>
        ///     Identifies the Value dependency property
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(MethodCellControl),
                new PropertyMetadata(null,
                    (d, e) => ((MethodCellControl)d).UpdateDisplayText()
                ));

        /// <summary>
        /// These placeholders stay until Value or DisplayFormatString changes from its default,
        /// because the change callbacks fire only on an actual change. Setting Value to null first
        /// does not replace them.
        /// </summary>
        public MethodCellControl()
        {
            PrimaryDisplayText = "Primary";
            SecondaryDisplayText = "Secondary";

            // The two brush properties have no metadata default, so they are computed here once
            // before any colour callback has fired.
            UpdateColors();
        }

        static MethodCellControl()
        {
            // Makes the control look up its template in a theme style keyed by its own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MethodCellControl),
                new FrameworkPropertyMetadata(typeof (MethodCellControl)));

            // Recomputes both brushes whenever Foreground changes, including changes inherited
            // from a parent, since both brushes fall back to it.
            ForegroundProperty.OverrideMetadata(typeof(MethodCellControl), 
                new FrameworkPropertyMetadata(Brushes.Black, ColorPropertyChanged));
        }

        /// <summary>
        ///     Gets or sets string format string, as used by e.g. ToString( string format )
        /// </summary>
        public string DisplayFormatString
        {
            get { return (string)GetValue(DisplayFormatStringProperty); }
            set { SetValue(DisplayFormatStringProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the display brush to use when PrimaryIsFaded or SecondaryIsFaded is true;
        /// </summary>
        public Brush FadedForeground
        {
            get { return (Brush)GetValue(FadedForegroundProperty); }
            set { SetValue(FadedForegroundProperty, value); }
        }

        /// <summary>
        ///     Gets the string to display as primary value.
        ///     This is an read-only property in the sense that it is readonly for binding, but the value can be updated indirectely, when
        ///     the Value or DisplayFormatString properties changes.
        /// </summary>
        public string PrimaryDisplayText
        {
            get { return (string)GetValue(PrimaryDisplayTextProperty); }
            private set { SetValue(PrimaryDisplayTextPropertyKey, value); }
        }

        /// <summary>
        ///     Gets the combined brush to use for display of primary value.
        ///     This is an read-only property, as the actual value is calculated from the Foreground and FadedForeground properties.
        /// </summary>
        public Brush PrimaryForeground
        {
            get { return (Brush)GetValue(PrimaryForegroundProperty); }
            private set { SetValue(PrimaryForegroundPropertyKey, value); }
        }

        /// <summary>
        ///     Gets or sets whether the primary value is faded, i.e. is less important.
        /// </summary>
        public bool PrimaryIsFaded
        {
            get { return (bool)GetValue(PrimaryIsFadedProperty); }
            set { SetValue(PrimaryIsFadedProperty, value); }
        }

        /// <summary>
        ///     Gets the string to display as secondary value.
        ///     This is an read-only property in the sense that it is readonly for binding, but the value can be updated indirectely, when
        ///     the Value or DisplayFormatString properties changes.
        /// </summary>
        public string SecondaryDisplayText
        {
            get { return (string)GetValue(SecondaryDisplayTextProperty); }
            private set { SetValue(SecondaryDisplayTextPropertyKey, value); }
        }

        /// <summary>
        ///     Gets the combined brush to use for display of secondary value.
        ///     This is an read-only property, as the actual value is calculated from the Foreground and FadedForeground properties.
        /// </summary>
        public Brush SecondaryForeground
        {
            get { return (Brush)GetValue(SecondaryForegroundProperty); }
            private set { SetValue(SecondaryForegroundPropertyKey, value); }
        }

        /// <summary>
        ///     Gets or sets whether the secondary value is faded, i.e. is less important.
        /// </summary>
        public bool SecondaryIsFaded
        {
            get { return (bool)GetValue(SecondaryIsFadedProperty); }
            set { SetValue(SecondaryIsFadedProperty, value); }
        }

        /// <summary>
        ///     Gets or sets value whose string representation should be displayed
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        static void ColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MethodCellControl)d).UpdateColors();
        }

        /// <summary>
        /// A faded flag takes effect only while FadedForeground is set; with no faded brush both
        /// texts use Foreground. SecondaryIsFaded defaults to true, so the secondary text is faded
        /// as soon as a faded brush is supplied.
        /// </summary>
        void UpdateColors()
        {
            PrimaryForeground = PrimaryIsFaded && FadedForeground != null ? FadedForeground : Foreground;
            SecondaryForeground = SecondaryIsFaded && FadedForeground != null ? FadedForeground : Foreground;
        }

        /// <summary>
        /// Reruns on each change to Value or DisplayFormatString and formats with the current UI
        /// culture, not the culture of any binding.
        /// </summary>
        void UpdateDisplayText()
        {
            object value = Value;

            // IDualValue is tested before IFormattable, so a value implementing both gets the
            // two-part display.
            if (value is IDualValue dual)
            {
                PrimaryDisplayText = dual.ToPrimaryString(DisplayFormatString, CultureInfo.CurrentCulture);
                string strSecondary = dual.ToSecondaryString(DisplayFormatString, CultureInfo.CurrentCulture);
                // Brackets are added only around non-empty text. A secondary string "3" shows as
                // "(3)", and a null or empty one leaves the secondary text empty rather than
                // showing "()".
                SecondaryDisplayText = !string.IsNullOrEmpty(strSecondary) ? "(" + strSecondary + ")" : "";
            }
            else if (value is IFormattable formattable)
            {
                // Values with no second part always clear any earlier secondary text.
                PrimaryDisplayText = formattable.ToString(DisplayFormatString, CultureInfo.CurrentCulture);
                SecondaryDisplayText = "";
            }
            else
            {
                // Both a null value and a ToString that returns null display as an empty string.
                PrimaryDisplayText = (value != null ? value.ToString() : null) ?? "";
                SecondaryDisplayText = "";
            }
        }
    }
}
