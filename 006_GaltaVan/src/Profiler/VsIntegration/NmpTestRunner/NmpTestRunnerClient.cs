using System;

namespace GaltaVan.Profiler.VsIntegration.NmpTestRunner
{
    /// <summary>
    /// Tells the test platform which profiler (CLSID) and connector pipe the test executors it
    /// starts are to use.
    /// </summary>
    public abstract class NmpTestRunnerClient
    {
        public abstract void UpdateEnvironment(Guid clsId, String pipeName);
    }
}
