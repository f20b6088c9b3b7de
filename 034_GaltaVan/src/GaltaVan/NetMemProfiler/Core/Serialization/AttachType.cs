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
	/// Whether attaching used the runtime attach API. Values are implicit and stored.
	/// </summary>
	public enum AttachType
	{
		UsingAPI,

		NoAPI,
	}
}
