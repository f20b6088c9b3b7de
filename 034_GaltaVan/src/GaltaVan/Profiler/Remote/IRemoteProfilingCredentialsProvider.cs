/*
 * Supplies credentials for remote profiling. GetCredentials receives the credentials that failed
 * and the error type they caused.
 */
using GaltaVan.Profiler.Remote.Client;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace GaltaVan.Profiler.Remote
{
    public interface IRemoteProfilingCredentialsProvider
    {
        bool HasCredentials { get; }

        RemoteProfilingCredentials GetCredentials(RemoteProfilingCredentials failedCredentials, RemoteConnectionErrorType failedCredentialsError);
    }
}
