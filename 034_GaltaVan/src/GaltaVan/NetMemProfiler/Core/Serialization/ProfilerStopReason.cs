/*
 * Reasons a profiling session stopped, numbered implicitly from None 0 to ServiceFailed 18 in
 * declaration order, so inserting a member renumbers every member after it.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	public enum ProfilerStopReason
	{
		None,

		Normal, 

		ApplicationTerminated, 

		ConnectionLost,

		StartCanceled, 

		StartFailed, 

		OutOfMemory, 

		Unexpected,

		AttachFailed,

		Auto,

		Quick,

		Attach,
		Remote,
		ApplicationNotFound,
		ProcessManagerProcessNotFound,
		AttachAlreadyRunning,
		SessionTimedOut,
		AspNetNotLoaded,
		ServiceFailed,
	}
}
