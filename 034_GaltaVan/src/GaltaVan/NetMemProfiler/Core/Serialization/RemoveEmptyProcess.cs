/*
 * Serialized empty process removal policy: Never 0, UnitTest 1, Always 2, as in
 * GaltaVan.Profiler.RemoveEmptyProcess.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.ComponentModel.Composition;
using System.Xml.Serialization;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	public enum RemoveEmptyProcess
	{
		Never,
		
		UnitTest, 
		
		Always
	}
}
