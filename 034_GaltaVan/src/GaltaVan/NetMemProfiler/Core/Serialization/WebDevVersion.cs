/*
 * Serialized development web server version: Version2 is 0, Version4 is 1.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	public enum WebDevVersion
	{
		Version2,

		Version4,
	}
}
