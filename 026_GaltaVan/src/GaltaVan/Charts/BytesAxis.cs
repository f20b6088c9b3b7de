/*
 * Shows byte quantities on a SciChart numeric axis in a binary unit (none, K, M or G) chosen from
 * the range, and inserts the unit letter into a formatted title. BytesTickProvider also serves as
 * the axis delta calculator. It picks the unit, stores it in PrefixIndex, and runs the standard
 * calculator on the range divided by ScaleFactor. Tick requests divide by the same ScaleFactor,
 * let a wrapped NumericTickProvider work in those units, and multiply the ticks back into bytes.
 * Labels divide again for display. Ticks, labels and title all use the prefix stored by the latest
 * delta calculation; before the first one it is index 0, so values stay plain bytes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Numerics;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Numerics.DeltaCalculators;
using SciChart.Charting.Model;
using SciChart.Charting.Visuals.Axes.Helpers;
using SciChart.Data.Model;

namespace GaltaVan.Charts
{
    /// <summary>
    /// A NumericAxis used to show memory (byte) related data.
    /// </summary>
    public class BytesAxis : NumericAxis
    {
        /// <summary>
        /// Composite format string for the title, where {0} becomes the prefix letter; changing it
        /// re-coerces AxisTitle. For example "Heap ({0}B)" becomes "Heap (MB)" while PrefixIndex is
        /// 2.
        /// </summary>
        public static readonly DependencyProperty BytesAxisTitleProperty = DependencyProperty.Register(
            nameof(BytesAxisTitle), typeof(string), typeof(BytesAxis),
            new PropertyMetadata(null, (s, e) => ((BytesAxis)s).CoerceValue(AxisCore.AxisTitleProperty)));

        /// <summary>
        /// Bytes per displayed unit, indexed by PrefixIndex; each step is a factor of 1024, and the
        /// order must match Prefixes. Its length also caps the loop in InitScaleFactor.
        /// </summary>
        private static readonly double[] prefixMultipliers = new double[] { 1, 1024, 1024 * 1024, 1024 * 1024 * 1024 };

        /// <summary>
        /// The empty entry at index 0 leaves byte-scale titles without a letter.
        /// </summary>
        private static readonly string[] Prefixes = new string[] { "", "K", "M", "G" };

        /// <summary>
        /// Gives AxisTitle a coerce callback for this type, so each coercion of AxisTitle on a
        /// BytesAxis can replace the plain title with the formatted BytesAxisTitle.
        /// </summary>
        static BytesAxis()
        {
            // Register BytesAxisTitle coaerce method after registering
            // to make sure BytesAxisTitle is initialized before this call. 
            AxisCore.AxisTitleProperty.AddOwner(typeof(BytesAxis),
                new PropertyMetadata(
                    null,
                    null, 
                    (d, baseValue) =>
                        {
                            // Only a non-empty BytesAxisTitle takes over; otherwise the AxisTitle
                            // value set directly is kept. string.Format throws FormatException if
                            // the format uses an index above {0}.
                            if (d is BytesAxis a && a.BytesAxisTitle is string t && !string.IsNullOrEmpty(t))
                            {
                                return string.Format(t, Prefixes[a.PrefixIndex]);
                            }
                            return baseValue;
                        }));
        }

        internal int prefixIndex;

        public BytesAxis()
        {
            this.LabelProvider = new BytesLabelProvider();
            // base.GetDeltaCalculator is called explicitly because this class's override returns
            // the TickProvider, not the standard calculator that the wrapper delegates to.
            this.TickProvider = new BytesTickProvider(
                this, new NumericTickProvider(), base.GetDeltaCalculator());
        }

        public string BytesAxisTitle
        {
            get
            {
                return (string)this.GetValue(BytesAxisTitleProperty);
            }

            set
            {
                this.SetValue(BytesAxisTitleProperty, value);
            }
        }

        /// <summary>
        /// Routes delta calculation through BytesTickProvider, so the prefix is chosen there. The
        /// cast throws InvalidCastException if TickProvider is replaced by one that does not
        /// implement IDeltaCalculator.
        /// </summary>
        protected override IDeltaCalculator GetDeltaCalculator()
        {
            return (IDeltaCalculator) this.TickProvider;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        public override double GetAxisOffset()
        {
            return base.GetAxisOffset();
        }

        public override AxisParams GetAxisParams()
        {
            return base.GetAxisParams();
        }

        internal int PrefixIndex
        {
            get 
            { 
                return this.prefixIndex; 
            }
            // Re-coerces AxisTitle only when the index actually changes, so repeated calculations
            // in the same unit leave the title alone.
            private set
            {
                if (this.prefixIndex != value)
                {
                    this.prefixIndex = value;
                    this.CoerceValue(AxisCore.AxisTitleProperty);
                }
            }
        }

        /// <summary>
        /// For example 1,048,576 at index 2.
        /// </summary>
        internal double ScaleFactor
        {
            get
            {
                return prefixMultipliers[this.PrefixIndex];
            }
        }

        private class BytesLabelProvider : LabelProviderBase
        {
            public BytesLabelProvider()
            {
            }

            public override string FormatCursorLabel(IComparable dataValue)
            {
                return this.FormatLabel(dataValue);
            }

            /// <summary>
            /// Divides a double by the axis ScaleFactor and formats it with "#,0.###" in the axis
            /// Language culture, which gives group separators and at most three decimals. For
            /// example, 3,670,016 bytes under the M prefix shows 3.5. Other value types, or a
            /// parent that is not a BytesAxis, fall back to ToString.
            /// </summary>
            public override string FormatLabel(IComparable dataValue)
            {
                if (this.ParentAxis is BytesAxis axis && dataValue is double dblValue)
                {
                    return (dblValue / ((BytesAxis)this.ParentAxis).ScaleFactor).ToString(
                        "#,0.###", ((FrameworkElement)axis).Language.GetSpecificCulture());
                }

                return dataValue.ToString();
            }

            public override ITickLabelViewModel CreateDataContext(IComparable dataValue)
            {
                var dataContext = new NumericTickLabelViewModel();
                this.UpdateDataContext(dataContext, dataValue);
                return dataContext;
            }
        }

        // Based on SciChart's NumericTickProvider, but which adjusts values and can also handle GB-sized ranges.
        private class BytesTickProvider : TickProvider<double>, IDeltaCalculator
        {
            /// <summary>
            /// InitScaleFactor writes PrefixIndex here and the tick methods read ScaleFactor back,
            /// so the axis holds the state shared between delta and tick calculation.
            /// </summary>
            private readonly BytesAxis axis;

            private readonly TickProvider<double> baseProvider;
            private readonly IDeltaCalculator baseDeltaCalculator;

            internal BytesTickProvider(BytesAxis axis, TickProvider<double> baseProvider, IDeltaCalculator baseDeltaCalculator)
            {
                this.axis = axis;
                this.baseProvider = baseProvider;
                this.baseDeltaCalculator = baseDeltaCalculator;
            }

            /// <summary>
            /// Divides the larger absolute end by 1024 until it is at most 16384 units or the G
            /// prefix is reached, then stores the index on the axis. Example: a maximum of
            /// 50,000,000 bytes is about 48,828 after one step and 47.7 after two, so the index is
            /// 2 (M) and the factor is 1,048,576. A zero or small range stays at index 0.
            /// </summary>
            private double InitScaleFactor(double min, double max, int nTicks)
            {
                double maxAbs = Math.Max(Math.Abs(min), Math.Abs(max));
                
                int prefixIndex = 0;
                double scaleFactor = 1;
                while ((maxAbs / scaleFactor > 16384) && prefixIndex + 1< prefixMultipliers.Length)
                {
                    scaleFactor *= 1024;
                    prefixIndex++;
                }
                axis.PrefixIndex = prefixIndex;
                return prefixMultipliers[prefixIndex];
            }

            /// <summary>
            /// Builds scaled params from the passed axisParams and gets ticks in display units from
            /// the base provider, then multiplies each tick back into bytes in place. For example,
            /// ticks 0, 10, 20 at the M prefix become 0, 10,485,760 and 20,971,520.
            /// </summary>
            public override IList<double> GetMajorTicks(IAxisParams axisParams)
            {
                var visibleRange = axisParams.VisibleRange.AsDoubleRange();
                double scaleFactor = this.axis.ScaleFactor;
                var adjustedAxisParams = new AxisParams(axisParams, scaleFactor);

                var ticks = this.baseProvider.GetMajorTicks(adjustedAxisParams);
                for (int i = 0; i < ticks.Count; i++)
                    ticks[i] *= scaleFactor;
                return ticks;
            }

            /// <summary>
            /// Follows the same scale, delegate and rescale path as GetMajorTicks, with the scaled
            /// params built from the owning axis.
            /// </summary>
            public override IList<double> GetMinorTicks(IAxisParams axisParams)
            {
                double scaleFactor = this.axis.ScaleFactor;
                var adjustedAxisParams = new AxisParams(this.axis, scaleFactor);
                var ticks = this.baseProvider.GetMinorTicks(adjustedAxisParams);
                for (int i = 0; i < ticks.Count; i++)
                    ticks[i] *= scaleFactor;
                return ticks;
            }

            /// <summary>
            /// min and max are unboxed as double, so other IComparable types throw
            /// InvalidCastException. The prefix is chosen first, the base calculator runs on the
            /// divided range, and both deltas are multiplied back. If the calculator returns a
            /// major delta of 10 at the M prefix, the axis gets 10,485,760 bytes.
            /// </summary>
            IAxisDelta IDeltaCalculator.GetDeltaFromRange(IComparable min, IComparable max, int minorsPerMajor, uint maxTicks)
            {
                double minValue = (double)min;
                double maxValue = (double)max;

                var scaleFactor = this.InitScaleFactor(minValue, maxValue, (int)maxTicks);
                var delta = this.baseDeltaCalculator.GetDeltaFromRange(
                    minValue / scaleFactor,
                    maxValue / scaleFactor,
                    minorsPerMajor,
                    maxTicks);

                return new DoubleAxisDelta((double)delta.MinorDelta * scaleFactor, (double)delta.MajorDelta * scaleFactor);
            }

            /// <summary>
            /// Read-only view of an IAxisParams with the maximum range, visible range and both
            /// deltas divided by a scale factor. All values are captured once in the constructor,
            /// so later changes to the wrapped params are not seen.
            /// </summary>
            private class AxisParams : IAxisParams
            {
                private readonly IAxisParams axis;
                private readonly double scaleFactor;
                private readonly DoubleRange scaledMaxRange;
                private readonly DoubleRange scaledVisibleRange;
                private readonly IComparable majorDelta;
                private readonly IComparable minorDelta;

                /// <summary>
                /// MajorDelta and MinorDelta are unboxed as double, so a null or non-double delta
                /// throws here.
                /// </summary>
                public AxisParams(IAxisParams axis, double scaleFactor)
                {
                    this.axis = axis;
                    this.scaleFactor = scaleFactor;

                    DoubleRange maxRange = axis.GetMaximumRange().AsDoubleRange();
                    this.scaledMaxRange = new DoubleRange(maxRange.Min / this.scaleFactor, maxRange.Max / this.scaleFactor);
                    DoubleRange visibleRange = axis.VisibleRange.AsDoubleRange();
                    this.scaledVisibleRange = new DoubleRange(visibleRange.Min / this.scaleFactor, visibleRange.Max / this.scaleFactor);
                    this.majorDelta = (double)axis.MajorDelta / this.scaleFactor;
                    this.minorDelta = (double)axis.MinorDelta / this.scaleFactor;
                }

                public IRange GetMaximumRange()
                {
                    return this.scaledMaxRange;
                }

                /// <summary>
                /// GrowBy is the only member that is not scaled; reads and writes go straight to
                /// the wrapped params.
                /// </summary>
                public IRange<double> GrowBy
                {
                    get
                    {
                        return this.axis.GrowBy;
                    }

                    set
                    {
                        this.axis.GrowBy = value;
                    }
                }

                public IComparable MajorDelta
                {
                    get
                    {
                        return this.majorDelta;
                    }
                    set
                    {
                        throw new NotSupportedException();
                    }
                }

                public IComparable MinorDelta
                {
                    get
                    {
                        return this.minorDelta;
                    }

                    set
                    {
                        throw new NotSupportedException();
                    }
                }

                public IRange VisibleRange
                {
                    get
                    {
                        return scaledVisibleRange;
                    }
                    set
                    {
                        throw new NotSupportedException();
                    }
                }
            }
        }
    }
}
