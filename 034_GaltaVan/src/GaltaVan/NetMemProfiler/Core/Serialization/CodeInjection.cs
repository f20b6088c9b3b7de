/*
 * Code injection policy for XML settings; the underscore aliases equal Always, OnlySafe and Never,
 * so XML text "0", "1" and "2" reads as those values.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	public enum CodeInjection
	{
		Always,

		OnlySafe,

		Never,

        [XmlEnum("0")]
        _Always = Always,

        [XmlEnum("1")]
        _OnlySafe = OnlySafe,

        [XmlEnum("2")]
        _Never = Never
    }
}
