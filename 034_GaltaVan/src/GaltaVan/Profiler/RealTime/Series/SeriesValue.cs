/*
 * Declares the kinds of value a real-time series can carry, from rates and counters to numeric
 * widths, text and labels. It also declares two observable settings, an averaging window and an
 * accumulation interval. Both interfaces extend INotifyPropertyChanged, so consumers can react
 * when those numbers change.
 */
using System.ComponentModel;


namespace GaltaVan.Profiler.RealTime.Series
{
    public enum SeriesValueType
    {
        None,
        Value,
        ItemsPerSec,
        DeltaItemsPerSec,
        ItemsPerOperation,
        Counter,
        TimeFraction,
        Text,
        Unknown,
        Byte,
        Int32,
        UInt32,
        Integer,
        HexInteger,
        Long,
        CumulativeLong,
        Double,
        Percentage,
        TimeValue,
        OperationValue,
        SnapshotReference,
        Label,
        Nullble,
        NonDiscrete,
        Delta,
        Sum,
        Rate,
        LastValue,
        PerSecond,
        Accumulated,
    }

    public interface IAveragingWindowProvider : INotifyPropertyChanged
    {
        double AveragingWindow { get; }
    }

    public interface IAccumulationIntervalProvider : INotifyPropertyChanged
    {
        double AccumulationInterval { get; }
    }
}
