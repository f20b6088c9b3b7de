/*
 * Serialized unit test framework, same order as GaltaVan.Profiler.UnitTestFramework, VsTest 0
 * through Custom 4.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	public enum UnitTestFramework
	{
		VsTest,

		NUnit,

		XUnit,

		DotNetCore,

		Custom,
	}
}
