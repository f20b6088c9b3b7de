/*
 * Serializable fault with an optional message that only the constructor sets and that defaults to
 * null.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
	[DataContract]
    [Obfuscation]
    public class OutOfProcFault
	{
        public OutOfProcFault(string message = null)
        {
            this.Message = message;
        }

        [DataMember]
        public string Message { get; private set; }
    }
}
