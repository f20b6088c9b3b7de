/*
 * Holds the profiler's standard icons as Bitmap objects read from the resources once, when the
 * class is first used, and shared by every user. It also holds the names under which images are
 * referenced as strings.
 */
using System.Drawing;

namespace GaltaVan.NetMemProfiler {
    static class StdProfilerImages
    {
        internal readonly static Bitmap NewBm = GaltaVan.NetMemProfiler.Properties.Resources.NewInstance;

        internal readonly static Bitmap InteropBm = GaltaVan.NetMemProfiler.Properties.Resources.UnmanagedInterop;
        /// <summary>
        /// Field and resource names differ here: ManagedBm holds the ManagedRuntime image and
        /// ManagedRuntimeBm holds the ManagedClass image, and ManagedRuntimeName likewise names a
        /// ManagedClass image.
        /// </summary>
        internal readonly static Bitmap ManagedBm = GaltaVan.NetMemProfiler.Properties.Resources.ManagedRuntime;
        internal readonly static Bitmap ManagedRuntimeBm = GaltaVan.NetMemProfiler.Properties.Resources.ManagedClass;
        internal readonly static Bitmap NativeBm = GaltaVan.NetMemProfiler.Properties.Resources.OtherUnmanaged;
        internal readonly static Bitmap ResourceBm = GaltaVan.NetMemProfiler.Properties.Resources.UnmanagedResource;

        internal readonly static Bitmap DisposedBm = GaltaVan.NetMemProfiler.Properties.Resources.DisposedInstance;
        internal readonly static Bitmap MemLeakBm = GaltaVan.NetMemProfiler.Properties.Resources.MemLeak;

        internal const string NewName = "NewInstance.png";
        internal const string DisposedName = "DisposedInstance.png";
        
        internal const string InteropName = "UnmanagedInteropSmall";
        internal const string ManagedRuntimeName = "ManagedClassSmall";
        internal const string NativeName = "OtherUnmanagedSmall";
    }
}
