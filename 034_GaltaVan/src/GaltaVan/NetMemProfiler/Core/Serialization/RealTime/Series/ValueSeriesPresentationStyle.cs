using GaltaVan.ComponentModel;
using GaltaVan.ComponentModel.Composition;
using GaltaVan.Diagnostics;
using GaltaVan.Diagnostics.Trace;
using GaltaVan.Threading;
using GaltaVan.Threading.Jobs;
using GaltaVan.Threading.Tasks;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime.Series
{
	/// <summary>
	/// Drawing style of a value series. None is 0.
	/// </summary>
	public enum ValueSeriesPresentationStyle
    {
        None, 
        Continuous, 
        Discrete, 
        ContinuousAndDiscrete, 
        Bar, 
        Mountain, 
        EventLine
    }
}
