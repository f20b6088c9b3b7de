/*
 * Symbol loading policy: Always 0, WhenViewable 1, Never 2.
 */
using System.Xml.Serialization;

namespace GaltaVan.Profiler
{
	public enum SymbolLoad
	{
        Always,

        WhenViewable,

        Never
	}
}
