/*
 * Ways a remote connection can authenticate: none, a Windows identity, a user name, or an access
 * key.
 */
using GaltaVan.Profiler.Remote.Client;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace GaltaVan.Profiler.Remote
{
    public enum RemoteCredentialsType
    {
        None,
        Windows,
        UserName,
        AccessKey
    }

}
