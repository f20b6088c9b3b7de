/*
 * Empty data contract; it carries no members, so its type alone is the fault.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
	[DataContract]
    [Obfuscation]
    public class OperationCancelledFault
	{
	}
}
