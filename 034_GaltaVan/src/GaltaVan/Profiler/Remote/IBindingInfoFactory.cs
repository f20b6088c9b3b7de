using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace GaltaVan.Profiler.Remote
{
    /// <summary>
    /// This interface should be implemented by anyone that wants to implement their own remote binding.
    /// </summary>
    public interface IBindingInfoFactory
    {
        /// <summary>
        /// A null port lets the factory choose one; credentials default to none.
        /// </summary>
        BindingInfo CreateBindingInfo(string serverName, int? serverPort,
            RemoteProfilingCredentials credentials = null);
    }
}
