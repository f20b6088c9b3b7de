/*
 * Supplies the colors used to draw real-time series: an abstract palette maps an integer index to
 * a Color, one implementation cycles through a fixed list, and another steps a base color toward
 * white. A provider keeps palettes in a dictionary under string keys, so callers register a
 * palette once and look it up by key later. Lookups return null instead of throwing when nothing
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.RealTime.Presenters;

namespace GaltaVan.Profiler.RealTime.Series
{
    public abstract class RealTimeColorPalette
    {
        public abstract int ColorCount { get; }
        public abstract Color GetColor(int index);
    }

    public class FixedRealTimeColorPalette : RealTimeColorPalette
    {
        private readonly IReadOnlyList<Color> colors;

        public FixedRealTimeColorPalette(IEnumerable<Color> colors)
        {
            ArgumentChecker.NotNull(colors, nameof(colors));

            // The input is copied into an array before it is wrapped, so later changes to the
            // caller's sequence do not alter the palette.
            this.colors = new System.Collections.ObjectModel.ReadOnlyCollection<Color>(colors.ToArray());

            // Requiring at least one color keeps the modulo in GetColor from dividing by zero.
            if (this.colors.Count == 0)
            {
                throw new ArgumentException("At least one color must be included in palette.");
            }
        }

        public FixedRealTimeColorPalette(params Color[] colors) : this((IEnumerable<Color>)colors)
        {
        }

        public override int ColorCount => this.colors.Count;

        public override Color GetColor(int index)
        {
            // Indexes wrap around: with three colors, index 4 gives 4 % 3 = 1, the second color.
            return this.colors[index % colors.Count];
        }
    }
    
    public class RealTimeColorScalePalette : RealTimeColorPalette
    {
        private int colorCount;

        public RealTimeColorScalePalette(Color baseColor, int nColorSteps)
        {
            this.BaseColor = baseColor;
            this.colorCount = nColorSteps;
                 
        }

        public Color BaseColor { get; }
        public override int ColorCount => this.colorCount;

        public override Color GetColor( int index )
        {
            Color col0 = this.BaseColor;
            int count = this.ColorCount;
         
            // Each channel is lightened in equal steps of (255 - channel) / (ColorCount + 3). With
            // R = 55 and six steps, the step is 200 / 9 ≈ 22.2, so index 3 gives 55 + 66.7,
            // truncated to 121. Indices below ColorCount stay short of pure white.
            float rIncCoef = (255.0f - col0.R) / (count+3);
            float gIncCoef = (255.0f - col0.G) / (count + 3);
            float bIncCoef = (255.0f - col0.B) / (count + 3);

            return Color.FromRgb((byte)(col0.R + rIncCoef*index), (byte)(col0.G + gIncCoef * index), (byte)( col0.B + bIncCoef * index));

        }
    }

    public class RealTimeColorPaletteProvider : IRealTimeColorPaletterProvider
    {
        public static readonly IRealTimeColorPaletterProvider Default = new RealTimeColorPaletteProvider();

        private readonly Dictionary<string, RealTimeColorPalette> palettes = new Dictionary<string, RealTimeColorPalette>();

        public RealTimeColorPaletteProvider()
        {

        }

        public RealTimeColorPalette GetPalette(string key)
        {
            RealTimeColorPalette colorPalette = null;
            if (key != null)
            {
                // TryGetValue leaves colorPalette null on a miss, and that null is what the method
                // returns.
                this.palettes.TryGetValue(key, out colorPalette);
            }

            return colorPalette;
        }

        public void RegisterPalette(string key, RealTimeColorPalette colorPalette)
        {
            // Indexer assignment replaces any palette already registered under the same key
            // instead of throwing.
            this.palettes[key] = colorPalette;
        }
    }
}
