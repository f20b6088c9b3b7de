/*
 * Serialized axis autoscale modes for real-time views, numbered implicitly from Undefined 0 to
 * None 6; Undefined, not None, is the default value.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
	public enum AxisAutoscale
    { 
        Undefined, 
        MinMax, 
        MinMaxAll, 
        MaxLockedRange, 
        LastPointLockedRange, 
        Max, 
        None
    }
}
