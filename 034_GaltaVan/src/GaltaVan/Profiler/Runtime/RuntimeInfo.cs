using System;
using System.Diagnostics;
using System.IO;

namespace GaltaVan.Profiler.Runtime
{
    /// <summary>
    /// A .NET runtime found in a memory dump: its version, architecture and the path of its
    /// runtime library on the machine where the dump was created.
    /// </summary>
    public class RuntimeInfo
    {
        internal RuntimeInfo(Version version, Architecture architecture, string clrPath)
        {
            this.Version = version;
            this.Architecture = architecture;
            this.ClrPath = clrPath;
        }

        public Version Version { get; }

        public Architecture Architecture { get; }

        public string ClrPath { get; }

        /// <summary>
        /// True if the file's version is the runtime's version and its PE machine type fits the
        /// runtime's architecture.
        /// </summary>
        public bool IsMatchingDacLibrary(string filePath)
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(filePath);
            Version fileVersion = new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
            return fileVersion == this.Version && GetArchitecture(filePath) == this.Architecture;
        }

        private static Architecture GetArchitecture(string filePath)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(filePath)))
            {
                reader.BaseStream.Position = 0x3C;
                reader.BaseStream.Position = reader.ReadInt32() + 4;
                switch (reader.ReadUInt16())
                {
                    case 0x014C: return Architecture.X86;
                    case 0x8664: return Architecture.X64;
                    case 0x01C4: return Architecture.Arm;
                    default: return Architecture.Unknown;
                }
            }
        }
    }
}
