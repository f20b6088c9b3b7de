using GaltaVan.ComponentModel;
using GaltaVan.ComponentModel.Composition;
using GaltaVan.Diagnostics;
using GaltaVan.Diagnostics.Trace;
using GaltaVan.Threading;
using GaltaVan.Threading.Jobs;
using GaltaVan.Threading.Tasks;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	/// <summary>
	/// Test framework used by a test runner session. Values are implicit and stored.
	/// </summary>
	public enum UnitTestFramework
	{
		VsTest,

		NUnit,

		XUnit,

		DotNetCore,

		Custom,
	}
}
