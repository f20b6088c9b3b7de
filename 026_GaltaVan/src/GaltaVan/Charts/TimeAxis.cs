/*
 * Provides a numeric chart axis that keeps raw values in one base unit but computes tick spacing
 * and tick labels in a coarser or finer unit chosen from the visible range. The nested
 * TickCalculator serves as both tick provider and delta calculator. GetDeltaFromRange picks a
 * multiplier, stores its index as TimeBase, and asks the stock calculator for deltas on the
 * divided range. The tick methods then divide the axis parameters by the same multiplier and
 * multiply the results back. TimeLabelFormatter divides each label value by that multiplier, and
 * changes to TimeBase or TimeAxisTitle re-coerce the axis title.
 */
using SciChart.Charting.Model;
using SciChart.Charting.Numerics.DeltaCalculators;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using DoubleRange = SciChart.Data.Model.DoubleRange;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using GaltaVan.Util;

namespace GaltaVan.Charts
{
	public class TimeAxis : NumericAxis
	{
		/// <summary>
		/// Holds a format string for the axis title; a change re-coerces AxisTitle so the new text
		/// takes effect at once.
		/// </summary>
		public static readonly DependencyProperty TimeAxisTitleProperty= DependencyProperty.Register("TimeAxisTitle", typeof(string), typeof(TimeAxis),
			new PropertyMetadata(null, (s, e) =>
			{
				((TimeAxis)s).CoerceValue(AxisTitleProperty);
			}));

		/// <summary>
		/// Selects the entry of timeBaseMultipliers used for scaling; TickCalculator overwrites it
		/// whenever it computes deltas, and a change re-coerces AxisTitle so a title containing {0}
		/// shows the new unit name.
		/// </summary>
		public static readonly DependencyProperty TimeBaseProperty =
		   DependencyProperty.Register("TimeBase", typeof(TimeBase), typeof(TimeAxis),
			   new PropertyMetadata(TimeBase.Seconds, (s, e) =>
			   {
				   ((TimeAxis)s).CoerceValue(AxisTitleProperty);
			   }));

		static TimeAxis()
		{
			// Re-registers AxisTitle for this type with only a coerce callback, so the shown title
			// is derived from TimeAxisTitle and TimeBase whenever TimeAxisTitle is set; with an
			// empty TimeAxisTitle the value set on AxisTitle passes through unchanged.
			AxisTitleProperty.AddOwner(typeof(TimeAxis),
				new PropertyMetadata(null, null, (d, baseValue) =>
				{
					TimeAxis axis = d as TimeAxis;
					if (axis != null)
					{
						string userTitle = axis.TimeAxisTitle;
						if (!string.IsNullOrEmpty(userTitle))
						{
							var timeBase = TimeConvert.GetMediumRelativeTimeName(axis.TimeBase);

							// TimeAxisTitle is a composite format string, for example "Elapsed
							// ({0})", where {0} receives the unit name; unbalanced braces make
							// string.Format throw.
							return string.Format(userTitle, timeBase);
						}
					}

					return baseValue;
				}));
		}

		/// <summary>
		/// InitScaleFactor relies on these multipliers rising from smallest to largest, and
		/// ScaleFactor indexes them by the integer value of TimeBase, so the enum's members must
		/// line up with these positions.
		/// </summary>
		private static readonly double[]
		   timeBaseMultipliers = new[] { 1E-9, 1E-6, 1E-3, 1.0, 60.0, 3600.0, 86400.0, 30 * 24 * 3600, 365 * 24 * 3600 };

		public TimeAxis()
		{
			this.LabelProvider = new TimeLabelFormatter();
			// base.GetDeltaCalculator is called explicitly because the override below casts
			// TickProvider, which is not yet a TickCalculator at this point; the stock calculator
			// captured here does the actual delta rounding on scaled values.
			this.TickProvider = new TickCalculator(this, new NumericTickProvider(), base.GetDeltaCalculator());
		}

		protected override void OnVisibleRangeChanged(SciChart.Charting.Visuals.Events.VisibleRangeChangedEventArgs args)
		{
			base.OnVisibleRangeChanged(args);
		}

		public string TimeAxisTitle
		{
			get => (string)GetValue(TimeAxisTitleProperty);
			set
			{
				SetValue(TimeAxisTitleProperty, value);
			}
		}

		public TimeBase TimeBase
		{
			get => (TimeBase)GetValue(TimeBaseProperty);
			set
			{
				SetValue(TimeBaseProperty, value);
			}
		}

		internal double ScaleFactor => timeBaseMultipliers[(int)TimeBase];

		protected override IDeltaCalculator GetDeltaCalculator()
		{
			// This works only while TickProvider is a TickCalculator; a TickProvider that is not
			// an IDeltaCalculator makes this cast throw.
			return (IDeltaCalculator)this.TickProvider;
		}

		private class TimeLabelFormatter : LabelProviderBase
		{
			public override string FormatCursorLabel(IComparable dataValue)
			{
				var convertible = dataValue as IConvertible;
				if (convertible != null) // Can be null when cursor out of bounds
				{
					double value = convertible.ToDouble(CultureInfo.InvariantCulture);
					return NumberConvert.DoubleToString(value, "##d ##h ##m #0s");
				}

				return "";
			}

			public override string FormatLabel(IComparable dataValue)
			{
				if (this.ParentAxis is TimeAxis
					&& dataValue is double rawValue)
				{
					TimeAxis axis = (TimeAxis)ParentAxis;
					// Example: with ScaleFactor 60, a raw value of 7200 becomes 120 and is shown
					// as "120"; the format adds group separators and up to three decimals in the
					// current culture.
					double scaledValue = rawValue / axis.ScaleFactor;
					return scaledValue.ToString("#,0.###");
				}

				return dataValue.ToString();
			}

			public override ITickLabelViewModel CreateDataContext(IComparable dataValue)
			{
				var result = new NumericTickLabelViewModel();
				UpdateDataContext(result, dataValue);

				return result;
			}
		}

		/// <summary>
		/// Converts the min and max DataRange into a suitable set of ViewportRange for auto-ranging, and then
		/// calculates a set of major and minor TickCoordinates. The returned TickCoordinates are the set of 
		/// x/y coordinates for each gridline and tick label drawn on the axis
		/// </summary>
		private class TickCalculator : TickProvider<double>, IDeltaCalculator
		{
			private readonly TimeAxis axis;

			private readonly TickProvider<double> baseProvider;
			private readonly IDeltaCalculator baseDeltaCalculator;

			internal TickCalculator(TimeAxis axis, TickProvider<double> baseProvider, IDeltaCalculator baseDeltaCalculator)
			{
				this.axis = axis;
				this.baseProvider = baseProvider;
				this.baseDeltaCalculator = baseDeltaCalculator;
			}

			/// <summary>
			/// Picks the largest multiplier that the per-tick step exceeds, stopping at index 0
			/// when the step exceeds none of them. Example: a range of 0 to 7200 with 10 ticks
			/// gives a step of 720, which passes 60 but not 3600, so index 4 and multiplier 60 are
			/// chosen. A step exactly equal to a multiplier does not move past it. The choice is
			/// written to axis.TimeBase, which also re-coerces the title.
			/// </summary>
			private double InitScaleFactor(double min, double max, int nTicks)
			{
				TimeBase timeBase = default(TimeBase);
				double delta = Math.Abs((max - min) / nTicks);
				for (; (int)timeBase + 1 < timeBaseMultipliers.Length; timeBase++)
				{
					if (!(delta > timeBaseMultipliers[(int)timeBase + 1]))
						break;
				}
				this.axis.TimeBase = timeBase;

				return timeBaseMultipliers[(int)timeBase];
			}

			public override IList<double> GetMajorTicks(IAxisParams axisParams)
			{
				var viewportRange = axisParams.VisibleRange.AsDoubleRange();

				var scaleFactor = this.axis.ScaleFactor;

				// The base provider works on the divided range and deltas, so its ticks come back
				// in scaled units and are multiplied back into raw axis values; the factor is
				// whatever TimeBase currently holds.
				var result = baseProvider.GetMajorTicks(new AxisParams(axisParams, scaleFactor));
				for (int i = 0; i < result.Count; i++)
					result[i] = result[i] * scaleFactor;
				return result;
			}

			public override IList<double> GetMinorTicks(IAxisParams axis)
			{
				// Scaling happens only when the passed parameters are a TimeAxis; any other
				// IAxisParams goes to the base provider unscaled.
				if (axis is TimeAxis axisEx)
				{
					var scaleFactor = axisEx.ScaleFactor;

					var result = baseProvider.GetMinorTicks(new AxisParams(axis, scaleFactor));
					for (int i = 0; i < result.Count; i++)
						result[i] = result[i] * scaleFactor;
					return result;
				}

				return baseProvider.GetMinorTicks(axis);
			}

			#region IDeltaCalculator

			public IAxisDelta GetDeltaFromRange(IComparable min, IComparable max, int minorsPerMajor, uint maxTicks)
			{
				double maxValue = (double)max;
				double minValue = (double)min;
				double scaleFactor = InitScaleFactor(minValue, maxValue, (int)maxTicks);

				// The stock calculator rounds deltas on the divided range, for example 0 to 120
				// instead of 0 to 7200, and the resulting minor and major deltas are multiplied
				// back into raw units.
				IAxisDelta scaledDelta = baseDeltaCalculator.GetDeltaFromRange(minValue / scaleFactor, maxValue / scaleFactor, minorsPerMajor, maxTicks);
				return new DoubleAxisDelta((double)scaledDelta.MinorDelta * scaleFactor,
					(double)scaledDelta.MajorDelta * scaleFactor);
			}

			#endregion

			/// <summary>
			/// AxisParams that returns scaled values for min/max/visibleRange/majorDelta/minorDelta.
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
				/// Values are snapshotted at construction, so later changes to the wrapped axis's
				/// ranges or deltas are not reflected. The unboxing casts throw if MajorDelta or
				/// MinorDelta is not a boxed double.
				/// </summary>
				public AxisParams(IAxisParams axis, double scaleFactor)
				{
					this.axis = axis;
					this.scaleFactor = scaleFactor;

					var maxRange = axis.GetMaximumRange().AsDoubleRange();
					this.scaledMaxRange =
						new DoubleRange(maxRange.Min / this.scaleFactor, maxRange.Max / this.scaleFactor);

					var range = axis.VisibleRange.AsDoubleRange();
					this.scaledVisibleRange =
						new DoubleRange(range.Min / this.scaleFactor, range.Max / this.scaleFactor);

					this.majorDelta = (double)axis.MajorDelta / this.scaleFactor;
					this.minorDelta = (double)axis.MinorDelta / this.scaleFactor;
				}

				public IRange GetMaximumRange()
				{
					return this.scaledMaxRange;
				}

				public IRange<double> GrowBy
				{
					get => this.axis.GrowBy;
					// GrowBy is not scaled, and writes go straight to the wrapped axis, unlike the
					// read-only scaled members below.
					set => this.axis.GrowBy = value;
				}

				public IComparable MajorDelta
				{
					get => this.majorDelta;
					set => throw new NotSupportedException();
				}

				public IComparable MinorDelta
				{
					get => this.minorDelta;
					set => throw new NotSupportedException();
				}

				public IRange VisibleRange
				{
					get => this.scaledVisibleRange;
					set => throw new NotSupportedException();
				}
			}
		}
	}
}
