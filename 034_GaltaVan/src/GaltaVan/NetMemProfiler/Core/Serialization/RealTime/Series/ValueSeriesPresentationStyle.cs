/*
 * Serialized drawing styles for value series, numbered implicitly from None 0 to EventLine 6, with
 * None as the default.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime.Series
{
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
