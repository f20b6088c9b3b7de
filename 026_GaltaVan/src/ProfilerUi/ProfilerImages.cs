/*
 * Gathers image file names and bitmaps in one static class, so the UI refers to them through
 * shared internal fields.
 */
using System.Drawing;

namespace ProfilerUi
{
    internal static class ProfilerImages
    {
        /// <summary>
        /// Being const, these names are compiled into each place that uses them.
        /// </summary>
        internal const string NewInstanceFileName = "NewInstance.png";
        internal const string DisposedInstanceFileName = "DisposedInstance.png";
        internal const string UnmanagedInteropFileName = "UnmanagedInterop.png";
        internal const string ManagedClassFileName = "ManagedClass.png";
        internal const string ManagedRuntimeFileName = "ManagedRuntime.png";
        internal const string OtherUnmanagedFileName = "OtherUnmanaged.png";

        /// <summary>
        /// Each bitmap field is assigned once during type initialization and keeps that reference
        /// afterwards.
        /// </summary>
        internal static readonly Bitmap NewInstanceIcon = ButtonImages.nC;
        internal static readonly Bitmap DisposedInstanceIcon = ButtonImages.Jo;
        internal static readonly Bitmap UnmanagedInteropIcon = ButtonImages.FE;
        internal static readonly Bitmap ManagedClassIcon = ButtonImages.FY;
        internal static readonly Bitmap ManagedRuntimeIcon = ButtonImages.nJ;
        internal static readonly Bitmap OtherUnmanagedIcon = ButtonImages.JQ;

        /// <summary>
        /// These two fields have no matching file-name constant.
        /// </summary>
        internal static readonly Bitmap SelectedIcon = ButtonImages.W;
        internal static readonly Bitmap ProfilerIcon = ButtonImages.FG;
    }
}
