/*
 * Declares a contract for supplying session settings and instance data collection rules, checking
 * process and dump bitness before attaching, and creating an active profiling session from these
 * inputs.
 */
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler
{
    internal interface IProfilerStartupProvider
    {
        ActiveSession CreateSession( ProfilerProject project, ProfileProcessStartInfo startInfo, SessionSettings settings, DataCollectionRuleCollection dataCollectionRules, bool loadSymbols );

        SessionSettings GetSessionSettings();

        DataCollectionRuleCollection GetInstanceDataCollectionRules();


        bool ValidateAttachTo( bool is64BitProcess, bool is64BitDump );
    }
}
