/*
 * Wraps a native AVI reader from the NativeGaltaVanUI library, and each public method forwards to
 * one exported function along with the stored handle. The constructor creates the handle from a
 * file name. Callers then query the frame size, buffer size and palette, copy frame bytes into
 * arrays they own, and step through frames with hasMoreFrames and nextFrame. Dispose releases the
 * handle and zeroes it, and the finalizer releases only a handle that is still non-zero.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using GaltaVan.WinInterop;

namespace GaltaVan.UI
{
    public class AVIReader : IDisposable
    {
        /// <summary>
        /// Handle returned by AVIReader_create and passed to every native call; IntPtr.Zero marks
        /// it as released.
        /// </summary>
        private IntPtr hAVIReaderInstance;

        #region DLLImports

        [DllImport("NativeGaltaVanUI", EntryPoint = "AVIReader_getFrameBufferSize")]
        private static extern int AVIReader_getFrameBufferSize(IntPtr hInstance);

        [DllImport("NativeGaltaVanUI", EntryPoint = "AVIReader_getFrameBits")]
        private static extern void AVIReader_getFrameBits(IntPtr hInstance, byte[] buffer, int bufferSize);

        [DllImport("NativeGaltaVanUI", EntryPoint = "AVIReader_getFrameSize")]
        private static extern V_SIZE AVIReader_getFrameSize(IntPtr hInstance);

        [DllImport("NativeGaltaVanUI", EntryPoint = "AVIReader_getNumFrames")]
        private static extern int AVIReader_getNumFrames(IntPtr hInstance);

        [DllImport("NativeGaltaVanUI", EntryPoint = "AVIReader_getPalette")]
        private static extern int AVIReader_getPalette(IntPtr hInstance);

        [DllImport("NativeGaltaVanUI", EntryPoint = "AVIReader_getNumPaletteEntries")]
        private static extern int AVIReader_getNumPaletteEntries(IntPtr hInstance);

        [DllImport("NativeGaltaVanUI", EntryPoint = "AVIReader_getPaletteEntries")]
        private static extern void AVIReader_getPaletteEntries(IntPtr hInstance, int[] entries, int nEntries);

        [DllImport("NativeGaltaVanUI", EntryPoint = "AVIReader_hasMoreFrames")]
        private static extern bool AVIReader_hasMoreFrames(IntPtr hInstance);

        [DllImport("NativeGaltaVanUI", EntryPoint = "AVIReader_nextFrame")]
        private static extern void AVIReader_nextFrame(IntPtr hInstance);

        [DllImport("NativeGaltaVanUI", EntryPoint = "AVIReader_create")]
        private static extern IntPtr AVIReader_create([MarshalAs(UnmanagedType.LPTStr)] String fileName);

        [DllImport("NativeGaltaVanUI", EntryPoint = "AVIReader_release")]
        private static extern void AVIReader_release(IntPtr hInstance);

        #endregion DLLImports

        public AVIReader(String fileName)
        {
            hAVIReaderInstance = AVIReader_create(fileName);
        }

        /// <summary>
        /// Runs only for a handle Dispose has not already zeroed, so a disposed reader is not
        /// released twice by this path.
        /// </summary>
        ~AVIReader()
        {
            if (hAVIReaderInstance != IntPtr.Zero)
                AVIReader_release(hAVIReaderInstance);
        }

        public void Dispose()
        {
            AVIReader_release(hAVIReaderInstance);
            // Zeroing the handle here is what makes the finalizer skip its release.
            hAVIReaderInstance = IntPtr.Zero;
        }

        public int getFrameBufferSize()
        {
            return AVIReader_getFrameBufferSize(hAVIReaderInstance);
        }

        public void getFrameBits(byte[] buffer)
        {
            // Passes buffer.Length as the size argument; getFrameBufferSize reports the native
            // buffer size, and a null buffer throws before the native call.
            AVIReader_getFrameBits(hAVIReaderInstance, buffer, buffer.Length);
        }

        public Size getFrameSize()
        {
            // The native V_SIZE struct comes back by value and is converted to a System.Drawing
            // Size.
            return AVIReader_getFrameSize(hAVIReaderInstance).ToSize();
        }

        public int getNumFrames()
        {
            return AVIReader_getNumFrames(hAVIReaderInstance);
        }

        public int getPalette()
        {
            return AVIReader_getPalette(hAVIReaderInstance);
        }

        public int getNumPaletteEntries()
        {
            return AVIReader_getNumPaletteEntries(hAVIReaderInstance);
        }

        public void getPaletteEntries(int[] entries)
        {
            // Same pattern as getFrameBits: entries.Length is passed as the count, which
            // getNumPaletteEntries reports from the native side.
            AVIReader_getPaletteEntries(hAVIReaderInstance, entries, entries.Length);
        }

        public bool hasMoreFrames()
        {
            return AVIReader_hasMoreFrames(hAVIReaderInstance);
        }

        public void nextFrame()
        {
            // Advances the native reader by one frame; no frame index is taken, so frames are
            // visited forward only.
            AVIReader_nextFrame(hAVIReaderInstance);
        }
    }
}
