/*
 * Serialized instance tracking level with an XML type namespace; names and order match
 * GaltaVan.Profiler.InstanceTracking, and the underscore aliases share values so XML text "0", "1"
 * and "2" reads as None, Limited and Full.
 */
using System;

using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	[Serializable]
	[XmlType(Namespace = "http://schemas.galtavan.se/memprofiler")]
	public enum InstanceTracking
	{
		None,

		Limited,

		Full,

        [XmlEnum("0")]
        _None = None,

        [XmlEnum("1")]
        _Limited = Limited,

        [XmlEnum("2")]
        _Full = Full,

    }
}
