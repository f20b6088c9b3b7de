/*
 * Publishes sixteen managed memory statistics as real-time series in one category. The instance
 * constructor builds the series descriptions and keeps them in a fixed array that drives every
 * lookup. It also adds the keys of those needing full instance tracking to a shared set, while the
 * static constructor registers their colour palette first. Availability checks consult the
 * session's real-time data. Series creation walks every process source, picks a provider from the
 * description's plot type and names each result after the description.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
	/// <summary>
	/// Exported so MEF composition finds this class as a RealTimeSeriesFactory alongside other
	/// factories.
	/// </summary>
	[Export( typeof( RealTimeSeriesFactory ) )]
	public class ManagedStatisticsSeriesFactory : RealTimeSeriesFactory
	{
		/// <summary>
		/// Identifies this factory; IsItemAvailable pairs it with an item key to form the full key
		/// the session checks.
		/// </summary>
		internal static readonly RealTimeSeriesFactoryId FactoryId = KnownRealTimeSeriesFactories.ManagedSeries;

		/// <summary>
		/// Category key that callers pass to GetAvailableItemsAsync; any other key yields no items,
		/// and every description here is created with it.
		/// </summary>
		internal static readonly string CategoryKey = "managedSummary";

		internal static readonly RealTimeSeriesCategory Category =
			new RealTimeSeriesCategory( FactoryId, RealTimeSeriesCategoryType.ProfilerSeries, "Managed memory statistics", CategoryKey );

		private readonly ManagedSeriesDescription TotalInstancesDescription;
		private readonly ManagedSeriesDescription LiveInstancesDescription;
		private readonly ManagedSeriesDescription TotalBytesDescription;
		private readonly ManagedSeriesDescription LiveBytesDescription;

		private readonly ManagedSeriesDescription AllocsDescription;
		private readonly ManagedSeriesDescription AllocedBytesDescription;
		private readonly ManagedSeriesDescription DisposedInstancesDescription;
		private readonly ManagedSeriesDescription UndisposedInstancesDescription;
		private readonly ManagedSeriesDescription FinalizedInstancesDescription;

		private readonly ManagedSeriesDescription Gen0Description;
		private readonly ManagedSeriesDescription Gen1Description;
		private readonly ManagedSeriesDescription Gen2Description;

		private readonly ManagedSeriesDescription RootReferencesDescription;
		private readonly ManagedSeriesDescription NonNullRootReferencesDescription;
		private readonly ManagedSeriesDescription InstanceReferencesDescription;

		private readonly ManagedSeriesDescription BytesMovedDescription;

		/// <summary>
		/// Fixed-order array of all sixteen descriptions; it sets the order of available items and
		/// is the only table GetSeriesDescription searches.
		/// </summary>
		private readonly ManagedSeriesDescription[] SummarySeries;

		/// <summary>
		/// Fifteen colours registered under SummaryPlotColorsKey; descriptions pick from it by
		/// their default colour index, which runs from 0 to 14.
		/// </summary>
		private static readonly RealTimeColorPalette SummaryPlotColors;

		public ManagedStatisticsSeriesFactory()
			: base( FactoryId )
		{
			// Each description's SeriesUpdate picks its label suffix in ManagedSeriesDescription,
			// so this one is labelled "Total instances:", while FullGC series below get "**:" and
			// GC series get "*:".
			TotalInstancesDescription = new ManagedSeriesDescription(
				this, "TotalInstances", CategoryKey, "Total instances", "Instances", SeriesValueType.Nullble,
				RealTimePlotType.TotalInstances, SummaryPlotColorsKey, 0, needFullInstanceTracking: true,
				displayFormat: "N0", hasContinuousData: true,
				hasDiscreteData: false,
				priority: 0,
				seriesUpdate: SeriesUpdate.Delta );

			// Live values update on full GCs and offer discrete data as well as continuous data,
			// unlike the totals.
			LiveInstancesDescription = new ManagedSeriesDescription(
				this, "LiveInstances", CategoryKey, "Live instances", "Instances", SeriesValueType.Nullble,
				RealTimePlotType.LiveInstances, SummaryPlotColorsKey, 1, needFullInstanceTracking: false,
				displayFormat: "N0", hasContinuousData: true,
				hasDiscreteData: true,
				priority: 0,
				seriesUpdate: SeriesUpdate.FullGC );

			TotalBytesDescription = new ManagedSeriesDescription(
				this, "TotalBytes", CategoryKey, "Total bytes", "Bytes", SeriesValueType.Nullble,
				RealTimePlotType.TotalBytes, SummaryPlotColorsKey, 2, needFullInstanceTracking: true,
				displayFormat: "N0", allowedPrefix: NumericScaling.Byte, hasContinuousData: true,
				hasDiscreteData: false,
				priority: 0,
				seriesUpdate: SeriesUpdate.Delta );

			LiveBytesDescription = new ManagedSeriesDescription(
				this, "LiveBytes", CategoryKey, "Live bytes", "Bytes", SeriesValueType.Nullble,
				RealTimePlotType.LiveBytes, SummaryPlotColorsKey, 3, needFullInstanceTracking: false,
				displayFormat: "N0", allowedPrefix: NumericScaling.Byte, hasContinuousData: true,
				hasDiscreteData: true,
				priority: 0,
				seriesUpdate: SeriesUpdate.FullGC );

			// Delta-valued series with per-second name and unit forms holding a {0} placeholder;
			// allocation counts and bytes share axis 1, apart from the default axis 0 of the
			// totals.
			AllocsDescription = new ManagedSeriesDescription(
				this, "Allocs", CategoryKey, "Allocations", "Instances", SeriesValueType.Delta,
				RealTimePlotType.AllocsPerSec, SummaryPlotColorsKey, 4, needFullInstanceTracking: false, namePerSec: "Allocations/{0}",
				unitPerSec: "Instances/{0}", displayFormat: "N0", hasContinuousData: true, hasDiscreteData: false,
				defaultAxisOrder: 1,
				seriesUpdate: SeriesUpdate.Delta );

			AllocedBytesDescription = new ManagedSeriesDescription(
				this, "AllocedBytes", CategoryKey, "Alloced bytes", "Bytes", SeriesValueType.Delta,
				RealTimePlotType.BytesPerSec, SummaryPlotColorsKey, 5, needFullInstanceTracking: false,
				namePerSec: "Alloced bytes/{0}", unitPerSec: "Bytes/{0}", displayFormat: "N0", allowedPrefix: NumericScaling.Byte,
				hasContinuousData: true, hasDiscreteData: false, defaultAxisOrder: 1,
				seriesUpdate: SeriesUpdate.Delta );

			DisposedInstancesDescription = new ManagedSeriesDescription(
				this, "DisposedInstances", CategoryKey, "Disposed instances", "Instances", SeriesValueType.Nullble,
				RealTimePlotType.DisposedInstances, SummaryPlotColorsKey, 6, needFullInstanceTracking: true,
				displayFormat: "N0", hasContinuousData: true,
				hasDiscreteData: false,
				priority: 0,
				seriesUpdate: SeriesUpdate.Delta );

			UndisposedInstancesDescription = new ManagedSeriesDescription(
				this, "UndisposedInstances", CategoryKey, "Undisposed instances", "Instances", SeriesValueType.NonDiscrete,
				RealTimePlotType.UndisposedInstances, SummaryPlotColorsKey, 7, needFullInstanceTracking: true,
				displayFormat: "N0", hasContinuousData: true,
				hasDiscreteData: false,
				priority: 0,
				seriesUpdate: SeriesUpdate.Delta );

			FinalizedInstancesDescription = new ManagedSeriesDescription(
				this, "FinalizedInstances", CategoryKey, "Finalized instances", "Instances", SeriesValueType.NonDiscrete,
				RealTimePlotType.FinalizedInstances, SummaryPlotColorsKey, 7, needFullInstanceTracking: true,
				displayFormat: "N0", hasContinuousData: true,
				hasDiscreteData: false,
				priority: 0,
				seriesUpdate: SeriesUpdate.Delta );

			// The three GC counters share axis 2; only generations 0 and 2 are marked
			// defaultIncluded, since Gen1Description leaves it false.
			Gen0Description = new ManagedSeriesDescription(
				this, "Gen0GCs", CategoryKey, "Gen #0 GCs", "Count", SeriesValueType.NonDiscrete,
				RealTimePlotType.Gen0Gcs, SummaryPlotColorsKey, 8, needFullInstanceTracking: false,
				defaultIncluded: true,
				displayFormat: "N0", hasContinuousData: true,
				hasDiscreteData: true,
				defaultAxisOrder: 2,
				seriesUpdate: SeriesUpdate.GC );

			Gen1Description = new ManagedSeriesDescription(
				this, "Gen1GCs", CategoryKey, "Gen #1 GCs", "Count", SeriesValueType.NonDiscrete,
				RealTimePlotType.Gen1Gcs, SummaryPlotColorsKey, 9, needFullInstanceTracking: false,
				displayFormat: "N0", hasContinuousData: true,
				hasDiscreteData: true,
				defaultAxisOrder: 2,
				seriesUpdate: SeriesUpdate.GC );

			Gen2Description = new ManagedSeriesDescription(
				this, "Gen2GCs", CategoryKey, "Gen #2 GCs", "Count", SeriesValueType.NonDiscrete,
				RealTimePlotType.Gen2Gcs, SummaryPlotColorsKey, 10, needFullInstanceTracking: false,
				defaultIncluded: true,
				displayFormat: "N0", hasContinuousData: true,
				hasDiscreteData: true,
				defaultAxisOrder: 2,
				seriesUpdate: SeriesUpdate.GC );

			RootReferencesDescription = new ManagedSeriesDescription(
				this, "RootReferences", CategoryKey, "Root references", "Count", SeriesValueType.Nullble,
				RealTimePlotType.RootReferences, SummaryPlotColorsKey, 11, needFullInstanceTracking: true,
				displayFormat: "N0", hasContinuousData: true,
				hasDiscreteData: false,
				priority: 0,
				seriesUpdate: SeriesUpdate.Delta );

			NonNullRootReferencesDescription = new ManagedSeriesDescription(
				this, "NonNullRootReferences", CategoryKey, "Non-null root references", "Count",
				SeriesValueType.Nullble, RealTimePlotType.NonNullRootReferences,
				SummaryPlotColorsKey, 12, needFullInstanceTracking: true, displayFormat: "N0", hasContinuousData: true,
				hasDiscreteData: false,
				priority: 0,
				seriesUpdate: SeriesUpdate.Delta );

			InstanceReferencesDescription = new ManagedSeriesDescription(
				this, "InstanceReferences", CategoryKey, "Instance references", "Count", SeriesValueType.Nullble,
				RealTimePlotType.ObjectReferences, SummaryPlotColorsKey, 13, needFullInstanceTracking: true,
				displayFormat: "N0", hasContinuousData: true,
				hasDiscreteData: false,
				priority: 0,
				seriesUpdate: SeriesUpdate.Delta );

			// BytesMoved takes index 14, the last of the fifteen palette colours.
			BytesMovedDescription = new ManagedSeriesDescription(
				this, "BytesMoved", CategoryKey, "Bytes moved", "Bytes", SeriesValueType.Nullble,
				RealTimePlotType.BytesMoved, SummaryPlotColorsKey, 14, needFullInstanceTracking: true,
				displayFormat: "N0", allowedPrefix: NumericScaling.Byte, hasContinuousData: true,
				hasDiscreteData: false,
				priority: 0,
				seriesUpdate: SeriesUpdate.Delta );

			SummarySeries = new[] {
				TotalInstancesDescription, LiveInstancesDescription,
				TotalBytesDescription, LiveBytesDescription,
				AllocsDescription, AllocedBytesDescription,
				DisposedInstancesDescription, UndisposedInstancesDescription,
				FinalizedInstancesDescription,
				Gen0Description, Gen1Description, Gen2Description,
				RootReferencesDescription, NonNullRootReferencesDescription,
				InstanceReferencesDescription,
				BytesMovedDescription
			};
			// The key set is reached through the type, so it is locked while this instance merges
			// in the item keys of its nine full-tracking series.
			lock( SessionRealTimeData.FullInstanceTrackingKeys )
				SessionRealTimeData.FullInstanceTrackingKeys.UnionWith( SummarySeries.Where( s => s.NeedFullInstanceTracking ).Select( s => s.ItemKey ) );
		}

		/// <summary>
		/// A null source with the right category returns all sixteen descriptions unfiltered, and a
		/// source without a session returns an empty array. Otherwise a description is kept only
		/// when the session's real-time data reports its full key available. The work runs
		/// synchronously and comes back as a completed task.
		/// </summary>
		public override Task<RealTimeItemDescription[]> GetAvailableItemsAsync( RealTimeSource realTimeSource, string categoryKey, NameProvider nameProvider, CancellationToken cancellationToken )
		{
			ProfilerSession session = realTimeSource?.Session;
			if( categoryKey != Category.Key || session == null && realTimeSource != null )
				return Task.FromResult( ArrayUtilities<RealTimeItemDescription>.Empty );

			List<RealTimeItemDescription> result = new List<RealTimeItemDescription>();
			foreach( ManagedSeriesDescription s in SummarySeries )
			{
				if( session == null || session.RealTimeData.IsRealTimeSeriesAvailable( s.FullItemKey ) )
					result.Add( s );
			}

			return Task.FromResult( result.ToArray() );
		}

		/// <summary>
		/// Always the single managed category, whatever source is passed.
		/// </summary>
		public override Task<RealTimeSeriesCategory[]> GetAvailableCategoriesAsync(
			RealTimeSource realTimeSource, CancellationToken cancellationToken )
		{
			return Task.FromResult( new[] { Category } );
		}

		/// <summary>
		/// Yields a completed task holding null when the key matches no description.
		/// </summary>
		public override Task<RealTimeItemDescription> GetItemDescriptionAsync( RealTimeSource source, string seriesKey, NameProvider nameProvider )
		{
			return Task.FromResult( (RealTimeItemDescription)GetSeriesDescription( source, seriesKey, nameProvider ) );
		}

		/// <summary>
		/// Compares the key with each description's ItemKey by ordinal string equality; source and
		/// nameProvider are not consulted, and an unknown key gives null.
		/// </summary>
		private ManagedSeriesDescription GetSeriesDescription( RealTimeSource source, string seriesKey,
			NameProvider nameProvider )
		{
			return SummarySeries.FirstOrDefault( s => s.ItemKey == seriesKey );
		}

		/// <summary>
		/// Creates the summary plot series of all process sources in the specified real-time source.
		/// </summary>
		/// <returns>The created list of series, or null if the summary plot with the specified key is not available.</returns>
		public override RealTimeSeries[] CreateSeries(
			RealTimeSource realTimeSource, string seriesKey, bool isDiscrete )
		{
			if( !IsItemAvailable( realTimeSource, seriesKey ) )
				return null;

			// Series from every process source are concatenated in process order; a process whose
			// provider returns null adds nothing.
			List<RealTimeSeries> result = new List<RealTimeSeries>();
			foreach( RealTimeProcessSource processSource in realTimeSource.ProcessSources )
			{
				var pResult = CreateSeries( processSource, seriesKey, isDiscrete );
				if( pResult != null )
					result.AddRange( pResult );
			}

			return result.ToArray();
		}

		/// <summary>
		/// Routes by the description's plot type alone to one of five providers on the process
		/// source. Every description's type has a case, so the default throw fires only for a
		/// description added without a matching case. All providers except the summary delta one
		/// also receive !isDiscrete.
		/// </summary>
		private IReadOnlyList<RealTimeSeries> CreateSeries( RealTimeProcessSource processSource, string seriesKey, bool isDiscrete )
		{
			// An unknown key throws ArgumentException here, unlike GetItemDescriptionAsync, which
			// returns null.
			ManagedSeriesDescription desc = GetSeriesDescription( null, seriesKey, null );
			if( desc == null )
				throw new ArgumentException( "Invalid seriesKey", nameof( seriesKey ) );

			IReadOnlyList<RealTimeSeries> result;
			switch( desc.SeriesType )
			{
				case RealTimePlotType.TotalInstances:
				case RealTimePlotType.TotalBytes:
				case RealTimePlotType.AllocsPerSec:
				case RealTimePlotType.BytesPerSec:
					result = processSource.SummaryDeltaSeriesProvider.CreateDataSeries( desc.SeriesType );
					break;
				case RealTimePlotType.LiveInstances:
				case RealTimePlotType.LiveBytes:
				case RealTimePlotType.DisposedInstances:
					result = processSource.SummaryFullGcSeriesProvider.CreateDataSeries( desc.SeriesType, !isDiscrete );
					break;
				case RealTimePlotType.UndisposedInstances:
				case RealTimePlotType.FinalizedInstances:
					result = processSource.SummaryGcSeriesProvider.CreateDataSeries( desc.SeriesType, !isDiscrete );
					break;
				case RealTimePlotType.Gen0Gcs:
				case RealTimePlotType.Gen1Gcs:
				case RealTimePlotType.Gen2Gcs:
				case RealTimePlotType.RootReferences:
				case RealTimePlotType.NonNullRootReferences:
				case RealTimePlotType.BytesMoved:
					result = processSource.RuntimeGcSeriesProvider.CreateDataSeries( desc.SeriesType, !isDiscrete );
					break;
				case RealTimePlotType.ObjectReferences:
					result = processSource.RuntimeFullGcSeriesProvider.CreateDataSeries( desc.SeriesType, !isDiscrete );
					break;
				default:
					throw new InvalidOperationException( $"Unexpected SeriesType '{desc.SeriesType}' for key '{seriesKey}'." );
			}

			// Overwrites each series name with the description's display name, e.g. "Live bytes",
			// so series from different processes carry the same name.
			if( result != null )
			{
				foreach( RealTimeSeries s in result )
				{
					s.Name = desc.Name;
				}
			}

			return result;
		}

		/// <summary>
		/// With a null source the item counts as available. Otherwise the source needs a session
		/// that collects real-time data, and that data must report the key, wrapped with FactoryId
		/// into a FullRealTimeItemKey, as available. A source with no session is never available.
		/// </summary>
		public override bool IsItemAvailable( RealTimeSource realTimeSource, string itemKey )
		{
			var session = realTimeSource?.Session;
			return (realTimeSource == null || (session != null && session.SessionFile.CollectRealTime)) &&
				(session == null || session.RealTimeData.IsRealTimeSeriesAvailable( new FullRealTimeItemKey( FactoryId,
					itemKey ) ));
		}

		/// <summary>
		/// Shared key linking every description's palette reference to the palette registered in
		/// the static constructor.
		/// </summary>
		public const string SummaryPlotColorsKey = "ManagedStatisticsSeriesFactory_SummaryPlotColors";

		/// <summary>
		/// Runs before the first instance is built, so the palette is registered under
		/// SummaryPlotColorsKey before any description names it.
		/// </summary>
		static ManagedStatisticsSeriesFactory()
		{
			SummaryPlotColors = new FixedRealTimeColorPalette(
				Color.FromRgb( 254, 204, 92 ),
				Color.FromRgb( 189, 0, 38 ),
				Color.FromRgb( 253, 141, 60 ),
				Color.FromRgb( 240, 59, 32 ),
				Color.FromRgb( 0, 109, 44 ),
				Color.FromRgb( 44, 162, 95 ),
				Color.FromRgb( 122, 1, 119 ),
				Color.FromRgb( 197, 27, 138 ),
				Color.FromRgb( 4, 90, 141 ),
				Color.FromRgb( 43, 140, 190 ),
				Color.FromRgb( 116, 169, 207 ),
				Color.FromRgb( 166, 54, 3 ),
				Color.FromRgb( 230, 85, 13 ),
				Color.FromRgb( 253, 141, 60 ),
				Color.FromRgb( 253, 190, 133 ) );
			RealTimeColorPaletteProvider.Default.RegisterPalette( SummaryPlotColorsKey, SummaryPlotColors );
		}
	}

	/// <summary>
	/// Adds three things to the base description: the plot type used for provider routing, the
	/// update kind behind the label suffix, and the full-tracking flag the factory collects.
	/// </summary>
	internal class ManagedSeriesDescription : RealTimeSeriesDescription
	{
		internal ManagedSeriesDescription( RealTimeSeriesFactory factory,
			string seriesKey, string categoryKey, string name, string unit, SeriesValueType valueType,
			RealTimePlotType seriesType, string colorPaletteKey,
			int? defaultColorIndex,
			bool needFullInstanceTracking, bool defaultIncluded = false,
			RealTimeGroupDescription group = null,
			string longName = null, string namePerSec = null, string unitPerSec = null, string displayFormat = "N0", NumericScaling allowedPrefix = NumericScaling.Normal,
			bool hasContinuousData = true, bool hasDiscreteData = false,
			int priority = 0, int defaultAxisOrder = 0, bool beginGroup = false, SeriesUpdate seriesUpdate = SeriesUpdate.Delta )
			: base( factory, seriesKey, categoryKey, name, valueType, colorPaletteKey, defaultColorIndex, defaultIncluded, group, longName, unit, namePerSec, unitPerSec, displayFormat,
			allowedPrefix, hasContinuousData, hasDiscreteData, priority, defaultAxisOrder, beginGroup )
		{
			SeriesType = seriesType;
			this.SeriesUpdate = seriesUpdate;
			NeedFullInstanceTracking = needFullInstanceTracking;
			// The suffix marks the update kind: "Gen #1 GCs" with GC becomes "Gen #1 GCs*:", and a
			// FullGC series gets "**:"; any other SeriesUpdate value leaves LabelText unset here.
			switch( this.SeriesUpdate )
			{
				case SeriesUpdate.Delta:
					LabelText = Name + ":";
					break;
				case SeriesUpdate.GC:
					LabelText = Name + "*:";
					break;
				case SeriesUpdate.FullGC:
					LabelText = Name + "**:";
					break;
			}
		}

		internal bool NeedFullInstanceTracking { get; }
		internal RealTimePlotType SeriesType { get; }
		internal SeriesUpdate SeriesUpdate { get; }
	}
}
