/*
 * Holds the GUID identities for registering the profiler package, its command set and two
 * editor-factory/editor pairs. Each is kept both as a string constant and as a parsed Guid.
 */
using System;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    class GuidList
    {
        /// <summary>
        /// String forms are const so they can be used in attribute arguments such as [Guid(...)],
        /// which require compile-time constants. The Guid fields below parse them once, when the
        /// type is initialized.
        /// </summary>
        public const string guidMemProfilerVSPackagePkgString = "ec0e1dad-7a4c-4cce-ab78-9a9f56fe4b43";
        public const string guidMemProfilerVSPackageCmdSetString = "7e0b03f9-66c3-40cd-b8ab-17c37849b355";
        public const string guidEditorFactoryString = "1C42B1DD-B7C3-4FC4-A89C-3620B89F7A35";
        public const string guidEditorString = "20EFEBDF-F6F7-4274-A976-8DA37245D4F4";
        public const string guidProjectEditorFactoryString = "3020f44a-8468-4fe3-9645-23ce6d4cb399";
        public const string guidProjectEditorString = "c6c0d3f4-cfe9-44e3-8194-5b332c61a7ff";

        public static readonly Guid guidMemProfilerVSPackagePkg = new Guid(guidMemProfilerVSPackagePkgString);
        public static readonly Guid guidMemProfilerVSPackageCmdSet = new Guid(guidMemProfilerVSPackageCmdSetString);
        public static readonly Guid guidEditorFactory = new Guid(guidEditorFactoryString);
        public static readonly Guid guidEditor = new Guid(guidEditorString);
        public static readonly Guid guidProjectEditorFactory = new Guid(guidProjectEditorFactoryString);
        public static readonly Guid guidProjectEditor = new Guid(guidProjectEditorString);
    };
}
