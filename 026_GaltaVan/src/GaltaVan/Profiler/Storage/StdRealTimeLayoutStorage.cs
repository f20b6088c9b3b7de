/*
 * Connects real-time presentation layouts to the generic storage provider factory. The factory
 * gets a retriever that tells it where the default, project and session layout storages live.
 */
using GaltaVan.Profiler.RealTime.Presenters;

namespace GaltaVan.Profiler.Storage
{
    /// <summary>
    /// Provides access to browsable profiler-project types.
    /// </summary>
    public class StdRealTimeLayoutStorageProviderFactory : ProfilerStorageProviderFactory<RealTimeLayoutsStorage, RealTimePresentationLayout>
    {
        public StdRealTimeLayoutStorageProviderFactory(NetMemProfiler.ProfilerApplication application) : base(application, new RealTimeLayoutCollectionRetriever())
        {
        }
    }

    internal class RealTimeLayoutCollectionRetriever : IStorableCollectionRetriever<RealTimeLayoutsStorage, RealTimePresentationLayout>
    {
        public RealTimeLayoutCollectionRetriever()
        {
        }

        public RealTimeLayoutsStorage GetDefaultCollection(NetMemProfiler.ProfilerApplication application)
        {
            // The cast throws InvalidCastException if the application passed in is not a
            // ProfilerApplicationCore.
            return ((ProfilerApplicationCore)application).DefaultRealTimeLayouts;
        }

        public RealTimeLayoutsStorage GetProjectCollection(ProfilerProject project)
        {
            return project.RealTimeLayouts;
        }

        /// <summary>
        /// Returns null for any session that is not an ActiveSession, so callers must handle a
        /// missing session storage.
        /// </summary>
        public RealTimeLayoutsStorage GetSessionCollection(ProfilerSession session)
        {
            // Real-time layouts are kept by active sessions only.
            return (session as ActiveSession)?.RealTimeLayouts;
        }
    }
}
