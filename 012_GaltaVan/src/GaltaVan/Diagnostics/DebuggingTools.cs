using System.IO;

namespace GaltaVan.Diagnostics
{
    /// <summary>
    /// Helpers for the Windows debugging libraries that a memory dump is read with.
    /// </summary>
    public static class DebuggingTools
    {
        /// <summary>
        /// Whether the image file (an .exe or .dll) is built for a 64-bit machine, as its PE header
        /// tells.
        /// </summary>
        public static bool Is64BitImage(string fileName)
        {
            using (var reader = new BinaryReader(File.OpenRead(fileName)))
            {
                reader.BaseStream.Position = 0x3C;
                reader.BaseStream.Position = reader.ReadInt32() + 4;
                ushort machine = reader.ReadUInt16();
                return machine == 0x8664 || machine == 0xAA64 || machine == 0x0200;
            }
        }

        /// <summary>
        /// Whether the folder holds the debugging engine (dbgeng.dll) of the given bitness.
        /// </summary>
        public static bool ValidateDbgEngFolder(string folder, bool is64Bit)
        {
            string dbgEng = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, "dbgeng.dll");
            return dbgEng != null && File.Exists(dbgEng) && Is64BitImage(dbgEng) == is64Bit;
        }

        /// <summary>
        /// The folder where the Debugging Tools for Windows of the given bitness are installed: the
        /// tools' own folder or the debuggers of a Windows Kit; null when none is found.
        /// </summary>
        public static string LocateDebuggingTools(bool is64Bit)
        {
            string programFiles = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
            string programFilesX86 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
            string[] folders =
            {
                Path.Combine(programFiles, is64Bit ? "Debugging Tools for Windows (x64)" : "Debugging Tools for Windows (x86)"),
                Path.Combine(programFiles, "Debugging Tools for Windows"),
                Path.Combine(programFilesX86, "Windows Kits", "10", "Debuggers", is64Bit ? "x64" : "x86"),
                Path.Combine(programFilesX86, "Windows Kits", "8.1", "Debuggers", is64Bit ? "x64" : "x86")
            };
            foreach (string folder in folders)
            {
                if (ValidateDbgEngFolder(folder, is64Bit))
                    return folder;
            }

            return null;
        }
    }
}
