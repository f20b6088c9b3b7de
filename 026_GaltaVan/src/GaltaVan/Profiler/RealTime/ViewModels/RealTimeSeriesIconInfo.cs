/*
 * Holds the presentation type, value style and color that decide how a series icon is drawn, as an
 * immutable value with equality by content. RealTimeItemViewModel builds a new instance on every
 * IconInfo read, so consumers compare these by their fields rather than by reference.
 */
using GaltaVan.Profiler.RealTime.Presenters;
using System.Windows.Media;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    public sealed class RealTimeSeriesIconInfo : System.IEquatable<RealTimeSeriesIconInfo>
    {
        public RealTimeSeriesIconInfo(SeriesPresentationType presentationType,
            ValueSeriesPresentationStyle valueSeriesPresentationStyle,
            Color color)
        {
            this.PresentationType = presentationType;
            this.ValueSeriesPresentationStyle = valueSeriesPresentationStyle;
            this.Color = color;
        }

        public SeriesPresentationType PresentationType { get; }

        public ValueSeriesPresentationStyle ValueSeriesPresentationStyle { get; }

        public Color Color { get; }

        public bool Equals(RealTimeSeriesIconInfo other)
        {
            return other != null
                && this.Color == other.Color
                && this.PresentationType == other.PresentationType
                && this.ValueSeriesPresentationStyle == other.ValueSeriesPresentationStyle;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as RealTimeSeriesIconInfo);
        }

        public override int GetHashCode()
        {
            // Equal instances have equal fields, so their summed hashes match as GetHashCode
            // requires.
            return this.Color.GetHashCode()
                + this.ValueSeriesPresentationStyle.GetHashCode()
                + this.PresentationType.GetHashCode();
        }
    }
}
