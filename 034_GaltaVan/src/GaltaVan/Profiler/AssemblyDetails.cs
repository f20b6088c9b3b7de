using System;
using System.IO;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// What starting an executable under the debugger needs to know about it, read from its PE
    /// and CLI headers: the processor it runs on, its subsystem and the runtime it was built for.
    /// </summary>
    public class AssemblyDetails
    {
        private AssemblyDetails(CPUVersion cpuVersion, PESubSystem subSystem, FrameworkVersion frameworkVersion)
        {
            this.CPUVersion = cpuVersion;
            this.SubSystem = subSystem;
            this.FrameworkVersion = frameworkVersion;
        }

        public CPUVersion CPUVersion { get; }

        public PESubSystem SubSystem { get; }

        public FrameworkVersion FrameworkVersion { get; }

        /// <summary>
        /// Reads the details of a .NET executable. A file that cannot be read or is no .NET
        /// assembly gives null when nullOnError is set, else an exception.
        /// </summary>
        public static AssemblyDetails FromFile(string filePath, bool nullOnError)
        {
            try
            {
                using (var reader = new PEReader(File.OpenRead(filePath)))
                {
                    PEHeaders headers = reader.PEHeaders;
                    if (headers.CorHeader == null)
                        throw new BadImageFormatException("Not a .NET assembly.", filePath);

                    return new AssemblyDetails(
                        GetCPUVersion(headers.CoffHeader.Machine, headers.CorHeader.Flags),
                        GetSubSystem(headers.PEHeader.Subsystem),
                        GetFrameworkVersion(reader.GetMetadataReader().MetadataVersion));
                }
            }
            catch (Exception e) when (nullOnError && (e is IOException || e is UnauthorizedAccessException || e is BadImageFormatException))
            {
                return null;
            }
        }

        /// <summary>
        /// An IL-only x86 image is AnyCPU unless it requires a 32-bit process.
        /// </summary>
        private static CPUVersion GetCPUVersion(Machine machine, CorFlags flags)
        {
            switch (machine)
            {
                case Machine.I386:
                    if ((flags & CorFlags.ILOnly) != 0 && (flags & CorFlags.Requires32Bit) == 0)
                        return CPUVersion.AnyCPU;
                    return CPUVersion.x86;
                case Machine.Amd64:
                    return CPUVersion.x64;
                case Machine.IA64:
                    return CPUVersion.IA64;
                default:
                    return CPUVersion.Unknown;
            }
        }

        private static PESubSystem GetSubSystem(Subsystem subsystem)
        {
            switch (subsystem)
            {
                case Subsystem.WindowsGui:
                    return PESubSystem.Windows;
                case Subsystem.WindowsCui:
                    return PESubSystem.Console;
                default:
                    return PESubSystem.Unknown;
            }
        }

        /// <summary>
        /// From the runtime version in the metadata root, such as "v2.0.50727".
        /// </summary>
        private static FrameworkVersion GetFrameworkVersion(string version)
        {
            if (version.StartsWith("v1.0", StringComparison.Ordinal))
                return FrameworkVersion.Fx10;
            if (version.StartsWith("v1.1", StringComparison.Ordinal))
                return FrameworkVersion.Fx11;
            if (version.StartsWith("v2.", StringComparison.Ordinal))
                return FrameworkVersion.Fx20;
            return FrameworkVersion.Fx40;
        }
    }
}
