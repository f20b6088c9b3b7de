/*
 * Holds the GUIDs the package registers with the shell. Each is kept as a string constant, because
 * attribute arguments such as the Guid attributes on the editor factories, ProjectWrapper and the
 * tool window need compile-time constants. Most also have a parsed Guid field for code that needs
 * a Guid value at run time.
 */
using System;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    /// <summary>
    /// Helper class that exposes all GUIDs used across VS Package.
    /// </summary>
    internal sealed class GuidList
    {
        public GuidList()
        {}

        /// <summary>
        /// String forms, usable in attributes. guidToolWindowPersistanceString has no parsed Guid
        /// field and is referenced only as a string.
        /// </summary>
        public const string guidMemProfilerVSPackagePkgString = "EC0E1DAD-7A4C-4CCE-AB78-9A9F56FE4B43";
        public const string guidMemProfilerVSPackageCmdSetString = "7E0B03F9-66C3-40CD-B8AB-17C37849B355";
        public const string guidToolWindowPersistanceString = "75BE0DED-34D2-4BE6-A787-F017018E0D32";

        public const string guidEditorFactoryString = "1C42B1DD-B7C3-4FC4-A89C-3620B89F7A35";
        public const string guidEditorString = "20EFEBDF-F6F7-4274-A976-8DA37245D4F4";

        public const string guidProjectEditorFactoryString = "3020F44A-8468-4FE3-9645-23CE6D4CB399";

        public const string guidProjectEditorString = "C6C0D3F4-CFE9-44E3-8194-5B332C61A7FF";


        /// <summary>
        /// Parsed once during type initialization. A malformed string would make the first access
        /// to any static field throw a TypeInitializationException.
        /// </summary>
        public static readonly Guid guidMemProfilerVSPackagePkg = new Guid(guidMemProfilerVSPackagePkgString);

        public static readonly Guid guidMemProfilerVSPackageCmdSet = new Guid(guidMemProfilerVSPackageCmdSetString);

        public static readonly Guid guidEditorFactory = new Guid(guidEditorFactoryString);
        public static readonly Guid guidEditor = new Guid(guidEditorString);

        public static readonly Guid guidProjectEditorFactory = new Guid(guidProjectEditorFactoryString);

        public static readonly Guid guidProjectEditor = new Guid(guidProjectEditorString);
    };
}
