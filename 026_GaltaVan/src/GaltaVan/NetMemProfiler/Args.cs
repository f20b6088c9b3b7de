using A;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// The parsed command line of the profiler process. Parse errors are kept in ErrorMessage;
    /// the flags tell how the process was started.
    /// </summary>
    internal class Args : ProfilerCommandLine
    {
        private readonly ArgFlags flags;

        public Args(string[] args)
            : base(args)
        {
            if (this.IsSet(ProfilerArgument.OutOfProc))
                this.flags |= ArgFlags.OutOfProcServer;
            if (this.GetValue(ProfilerArgument.RemoteService) is bool remote && remote)
                this.flags |= ArgFlags.ServiceProcess;
            if (this.IsSet(ProfilerArgument.PGO))
                this.flags |= ArgFlags.ApiSamples;
        }

        public bool HasFlag(ArgFlags flag)
        {
            return (this.flags & flag) == flag;
        }

        public static string GetUsageText(bool useTabs)
        {
            return GetUsage(useTabs);
        }
    }
}
