/*
 * Picks a process starter for a profile start request. The choice comes first from the profiling
 * type, and for unit tests from the chosen test framework. Every profiling type other than the
 * Azure compute emulator and unit tests gets the plain base starter.
 */
namespace GaltaVan.Profiler {
    using System;

    /// <summary>
    /// Represents the default process starter factory.
    /// </summary>
    public class StandardProcessStarterFactory : IProcessStarterFactory {

        /// <summary>
        /// Creates a new process starter for the specified profiling type.
        /// </summary>
        /// <param name="session">The parent session.</param>
        /// <param name="startInfo">The profile process start info.</param>
        public virtual ProcessStarter Create( ActiveSession session, ProfileProcessStartInfo startInfo) {
             switch (startInfo.ProfilingType) {
                 case ProfilingType.AzureComputeEmulator:
                    // Casting through object lets this compile whatever the static types are. It
                    // throws InvalidCastException at run time if the start info is not really an
                    // AzureComputeEmulatorStartInfo.
                    return new ProcessStarter.AzureComputeEmulatorStarter((AzureComputeEmulatorStartInfo)(object)startInfo);

                 case ProfilingType.UnitTest:
                     // Only unit test profiling looks at TestFramework.
                     switch (startInfo.TestFramework) {
                         case UnitTestFramework.VsTest:
                             return new VsTestStarter( startInfo);
                         case UnitTestFramework.NUnit:
                             return new NUnitStarter( startInfo);
                         case UnitTestFramework.XUnit:
                             return new A.XUnitProfileLauncher( startInfo);
                         case UnitTestFramework.DotNetCore:
                             return new DotNetCoreStarter( startInfo);
                         case UnitTestFramework.Custom:
                             throw new NotImplementedException();
                         default:
                             // Framework values outside the listed cases end here.
                             throw new ProfilerException("Invalid unit test framework.");
                     }
                default:
                    // Any other profiling type gets the base ProcessStarter, built straight from
                    // the start info.
                    return new ProcessStarter( startInfo);
            }
         }
    }
}
