/*
 * Holds the package GUIDs used for out-of-proc integration, some as string constants and some as
 * Guid values. Where a string constant and a Guid field share the same text, change them together.
 */
using System;

namespace A
{
    internal class OutOfProcGuids
    {
        public const string guidMemProfilerExtensionPackageString = "5A8DE6A5-8D4B-4538-8F87-854535F4228F";
        public const string guidProjectEditorPackagePackageString = "94B86F31-C231-4BC4-9C65-85A831BDFEB2";

        public readonly static Guid guidMemProfilerExtensionPackage = new Guid("5A8DE6A5-8D4B-4538-8F87-854535F4228F");
        /// <summary>
        /// ProjectEditorWindow uses this GUID as the command group for its commands.
        /// </summary>
        public static readonly System.Guid guidProjectToolWindowPackage = new Guid("{7E0B03F9-66C3-40CD-B8AB-17C37849B355}");
        public static readonly Guid guidProjectEditorPackagePackage = new Guid("94B86F31-C231-4BC4-9C65-85A831BDFEB2");
    }
}
