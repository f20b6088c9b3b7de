/*
 * Factory delegate that builds an ActiveSession from a project, process start info, session
 * settings, data collection rules and a properties provider.
 */
using GaltaVan.Collections;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler
{
    internal delegate ActiveSession SessionCreator(
        ProfilerProject project,
        ProfileProcessStartInfo startInfo,
        SessionSettings settings,
        DataCollectionRuleCollection dataCollectionRules,
        IPropertiesProvider propertiesProvider);
}
