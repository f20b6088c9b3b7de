using GaltaVan.ComponentModel;
using GaltaVan.ComponentModel.Composition;
using GaltaVan.Diagnostics;
using GaltaVan.Diagnostics.Trace;
using GaltaVan.Threading;
using GaltaVan.Threading.Jobs;
using GaltaVan.Threading.Tasks;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
	/// <summary>
	/// How a real-time chart axis scales. Undefined is 0, the value an unset field reads as.
	/// </summary>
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
