using GaltaVan.ComponentModel;
using GaltaVan.ComponentModel.Composition;
using GaltaVan.Diagnostics;
using GaltaVan.Diagnostics.Trace;
using GaltaVan.Threading;
using GaltaVan.Threading.Jobs;
using GaltaVan.Threading.Tasks;

using System.ComponentModel.Composition;
using System.Xml.Serialization;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	/// <summary>
	/// When processes without data are removed from a session. UnitTest limits removal to test
	/// runs.
	/// </summary>
	public enum RemoveEmptyProcess
	{
		Never,
		
		UnitTest, 
		
		Always
	}
}
