using System;

namespace GaltaVan.Profiler.Remote
{
    /// <summary>
    /// The settings for reaching an agent through an Azure relay server, the kind of relay
    /// settings that the relay services hand out.
    /// </summary>
    public class AzureRelayServerConnectionSettings : RelayServerConnectionSettings
    {
    }
}
