/*
 * Declares one parameterless void operation, Dummy.
 */
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    public interface IDummyService
    {
        [OperationContract]
        void Dummy();
    }
}
