/*
 * Serialized ways a real-time series is presented, numbered implicitly from None 0 to Text 9;
 * inserting a member shifts every later value.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime.Series
{
	public enum SeriesPresentationType
    {
        None, 
        Value, 
        AveragingWindow, 
        AccumulatedOverInterval, 
        MinOverInterval, 
        MaxOverInterval, 
        MinMaxOverInterval, 
        Accumulated,
        TotalAccumulated, 
        Text
    }
}
