/*
 * Serialized symbol loading policy in the same order as GaltaVan.Profiler.SymbolLoad; the Legacy
 * aliases share values with Always, WhenViewable and Never, so XML text "0", "1" and "2" reads as
 * those members.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	public enum SymbolLoad
	{
        Always,

        WhenViewable,

        Never,

        [XmlEnum("0")]
        LegacyAlways = Always,

        [XmlEnum("1")]
        LegacyWhenViewable = WhenViewable,

        [XmlEnum("2")]
        LegacyNever = Never,
    }
}
