using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GaltaVan.Profiler.Themes;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// The images and cursors of the WPF views, read from the assembly's WPF resources under
    /// <c>Images/</c> and kept once loaded. The images ship in one plain form for every theme.
    /// </summary>
    public static class WpfResources
    {
        /// <summary>
        /// File names are appended as relative paths, so "Warning.png" resolves to
        /// ".../component/Images/Warning.png" in the GaltaVan assembly.
        /// </summary>
        private const string ImagesUri = "pack://application:,,,/GaltaVan;component/Images/";

        /// <summary>
        /// Both caches are locked on themselves, because the getters may be called from any thread.
        /// Entries are never removed.
        /// </summary>
        private static readonly Dictionary<string, ImageSource> bitmaps = new Dictionary<string, ImageSource>();

        private static readonly Dictionary<string, Cursor> cursors = new Dictionary<string, Cursor>();

        /// <summary>
        /// Gets the image stored as <paramref name="fileName"/> (a path under Images/).
        /// </summary>
        public static ImageSource GetBitmap(string fileName)
        {
            lock (bitmaps)
            {
                ImageSource image;
                if (!bitmaps.TryGetValue(fileName, out image))
                {
                    var bitmap = new BitmapImage(new Uri(ImagesUri + fileName, UriKind.Absolute));
                    // Freezing makes the bitmap read-only. This lets the one cached instance be
                    // shared by every caller and used from threads other than the one that created
                    // it.
                    bitmap.Freeze();
                    image = bitmap;
                    bitmaps.Add(fileName, image);
                }

                return image;
            }
        }

        /// <summary>
        /// Gets the image of a named resource (e.g. "AssemblySmall").
        /// </summary>
        public static ImageSource GetResourceBitmap(string name)
        {
            // Appends ".png", so "AssemblySmall" loads Images/AssemblySmall.png. Field and
            // Property use GetBitmap instead, because their files do not follow this naming.
            return GetBitmap(name + ".png");
        }

        public static ThemedImage GetThemedBitmap(string fileName)
        {
            // Wraps the shared cached image, so every theme shows the same bitmap.
            return new ThemedImage(GetBitmap(fileName));
        }

        public static ThemedImage GetSingleThemedBitmap(string fileName)
        {
            return new ThemedImage(GetBitmap(fileName));
        }

        private static Cursor GetCursor(string fileName)
        {
            lock (cursors)
            {
                Cursor cursor;
                if (!cursors.TryGetValue(fileName, out cursor))
                {
                    // The cursor is built from the resource stream on first request only. Later
                    // requests for the same name return that same Cursor instance.
                    var info = System.Windows.Application.GetResourceStream(new Uri(ImagesUri + fileName, UriKind.Absolute));
                    cursor = new Cursor(info.Stream);
                    cursors.Add(fileName, cursor);
                }

                return cursor;
            }
        }

        public static Cursor OpenHandCursor => GetCursor("OpenHand.cur");

        public static Cursor ClosedHandCursor => GetCursor("ClosedHand.cur");

        public static ImageSource Empty => GetResourceBitmap("Empty");

        public static ImageSource EmptyImageSmall => GetResourceBitmap("EmptySmall");

        public static ImageSource IndirectWarning => GetResourceBitmap("IndirectWarning");

        public static ImageSource SeriousWarning => GetResourceBitmap("SeriousWarning");

        public static ImageSource Warning => GetResourceBitmap("Warning");

        public static ImageSource MinorWarning => GetResourceBitmap("MinorWarning");

        public static ImageSource Suggestion => GetResourceBitmap("Suggestion");

        public static ImageSource Information => GetResourceBitmap("Information");

        public static ImageSource IndirectInformation => GetResourceBitmap("IndirectInformation");

        public static ImageSource Pending => GetResourceBitmap("Pending");

        public static ImageSource Field => GetBitmap("Field_None16.png");

        public static ImageSource Method => GetResourceBitmap("MethodSmall");

        public static ImageSource Property => GetBitmap("Property_Public16.png");

        public static ImageSource ManagedClassSmall => GetResourceBitmap("ManagedClassSmall");

        public static ImageSource OtherUnmanagedSmall => GetResourceBitmap("OtherUnmanagedSmall");

        public static ImageSource UnmanagedInteropSmall => GetResourceBitmap("UnmanagedInteropSmall");

        public static ImageSource LeftArrow => GetResourceBitmap("LeftArrow");

        public static ImageSource RightArrow => GetResourceBitmap("RightArrow");

        public static ImageSource OpenGraphElementPopup => GetResourceBitmap("OpenGraphElementPopup");

        public static ImageSource ProjectImageSmall => GetResourceBitmap("ProjectSmall");

        public static ImageSource SessionImageSmall => GetResourceBitmap("SessionSmall");

        public static ImageSource ProcessImageSmall => GetResourceBitmap("ProcessSmall");

        public static ImageSource CollectedSnapshotImageSmall => GetResourceBitmap("CollectedSnapshotSmall");

        public static ImageSource CollectSnapshotImageSmall => GetResourceBitmap("CollectSnapshotSmall");

        public static ImageSource CollectSnapshotImageLarge => GetResourceBitmap("CollectSnapshotLarge");

        public static ImageSource StopProfilingImageSmall => GetResourceBitmap("StopProfilingSmall");

        public static ImageSource StopProfilingImageLarge => GetResourceBitmap("StopProfilingLarge");

        public static ImageSource ShowRealTimeImageLarge => GetResourceBitmap("ShowRealTimeLarge");

        public static ImageSource CheckPeaksnapshotImageSmall => GetResourceBitmap("CheckPeakSnapshotSmall");

        public static ImageSource DeletePeakImageSmall => GetResourceBitmap("DeletePeakSmall");

        public static ImageSource GuideShortcutImageSmall => GetResourceBitmap("GuideShortcutSmall");
    }
}
