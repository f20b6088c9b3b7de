/*
 * Parameterless void callback type signalling that an update check has finished.
 */
#region Using Directives


#endregion

namespace GaltaVan.NetMemProfiler.Licensing
{
    public delegate void UpdateCheckFinishedCallback();
}
