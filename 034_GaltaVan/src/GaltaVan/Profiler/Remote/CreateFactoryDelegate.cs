using System.ServiceModel;

namespace GaltaVan.Profiler.Remote
{
	/// <summary>
	/// Creates a channel factory for the endpoint at endpointAddress.
	/// </summary>
	public delegate TFactory CreateFactoryDelegate<TFactory>(EndpointAddress endpointAddress);
}
