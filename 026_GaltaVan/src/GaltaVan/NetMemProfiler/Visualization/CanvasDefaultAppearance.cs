/*
 * Holds the default canvas styling as a change-notifying object: background, fill, pen and text
 * colors plus a default font family and size. Each setter returns early on an unchanged value;
 * otherwise it calls the base CheckFrozen, stores the value, and raises PropertyChanged with the
 * property name supplied by CallerMemberName. Clone builds an independent instance through the
 * private copy constructor, which copies all six values.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class CanvasDefaultAppearance : CanvasAppearanceBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private Color backgroundColor = Color.White;

        private Color defaultFillColor = Color.Black;

        /// <summary>
        /// Both font defaults are read from the system dialog font when each instance is
        /// constructed. For the size, a 9 pt dialog font gives 9 / 72 * 96 * 0.9 = 10.8 pixels.
        /// </summary>
        private string defaultFontFamily = System.Drawing.SystemFonts.DialogFont.FontFamily.Name;

        // Size in points converted to pixels, 90% 
        private float defaultFontSize = System.Drawing.SystemFonts.DialogFont.SizeInPoints / 72 * 96 * 0.9f;


        private Color defaultPenColor = Color.Black;


        private Color defaultTextColor = Color.Black;


        public CanvasDefaultAppearance() { }

        /// <summary>
        /// Only the six style fields are copied; the new instance starts with no PropertyChanged
        /// subscribers. Colors are structs and the font name is an immutable string, so later
        /// changes to either object do not affect the other.
        /// </summary>
        private CanvasDefaultAppearance(CanvasDefaultAppearance other)
        {
            this.backgroundColor = other.backgroundColor;
            this.defaultFillColor = other.defaultFillColor;
            this.defaultFontFamily = other.defaultFontFamily;
            this.defaultFontSize = other.defaultFontSize;
            this.defaultPenColor = other.defaultPenColor;
            this.defaultTextColor = other.defaultTextColor;
        }

        public Color BackgroundColor
        {
            get { return this.backgroundColor; }
            set
            {
                // The equality test comes before CheckFrozen, so assigning the current value
                // raises nothing and skips CheckFrozen. Color equality also compares whether a
                // color is named, so Color.Black and an ARGB-built black count as different
                // values.
                if (this.backgroundColor == value) { return; }
                this.CheckFrozen();
                this.backgroundColor = value;
                this.RaisePropertyChanged();
            }
        }

        public Color DefaultFillColor
        {
            get { return this.defaultFillColor; }
            set
            {
                if (this.defaultFillColor == value) { return; }
                this.CheckFrozen();
                this.defaultFillColor = value;
                this.RaisePropertyChanged();
            }
        }

        public string DefaultFontFamily
        {
            get { return this.defaultFontFamily; }
            set
            {
                // Strings compare by content, so another string with the same text is not a
                // change. Null is accepted and compared like any other value.
                if (this.defaultFontFamily == value) { return; }
                this.CheckFrozen();
                this.defaultFontFamily = value;
                this.RaisePropertyChanged();
            }
        }

        public float DefaultFontSize
        {
            get { return this.defaultFontSize; }
            set
            {
                // Exact float comparison: 10.8f against 10.80001f counts as a change. Because NaN
                // never equals itself, assigning NaN always counts as a change.
                if (this.defaultFontSize == value) { return; }
                this.CheckFrozen();
                this.defaultFontSize = value;
                this.RaisePropertyChanged();
            }
        }

        public Color DefaultPenColor
        {
            get { return this.defaultPenColor; }
            set
            {
                if (this.defaultPenColor == value) { return; }
                this.CheckFrozen();
                this.defaultPenColor = value;
                this.RaisePropertyChanged();
            }
        }
        public Color DefaultTextColor
        {
            get { return this.defaultTextColor; }
            set
            {
                if (this.defaultTextColor == value) { return; }
                this.CheckFrozen();
                this.defaultTextColor = value;
                this.RaisePropertyChanged();

            }
        }

        /// <summary>
        /// The compiler fills propertyName with the calling property's name, for example
        /// "DefaultTextColor". With no subscribers the call does nothing.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// When overridden in the derived class, returns a reasonably deep copy 
        /// of the appearance.
        /// </summary>
        public override CanvasAppearanceBase Clone()
        {
            // Returns the base type, so callers must cast to reach the style properties.
            return new CanvasDefaultAppearance(this);
        }
    }
}
