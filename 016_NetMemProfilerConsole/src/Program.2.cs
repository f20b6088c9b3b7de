/*
 * Hands the command-line arguments to the standalone profiler's startup and returns its result as
 * the exit code.
 */
using System;
using GaltaVan.NetMemProfiler;

namespace NetMemProfilerConsole
{
    class Program
    {

        /// <summary>
        /// Runs the main thread in a single-threaded COM apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            return StandaloneProfilerApplication.Start(args, true);
        }
    }
}
