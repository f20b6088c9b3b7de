using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace A {
    /// <summary>
    /// Provides managed wrappers for the native performance counters API.
    /// </summary>
    internal class SCH : YCH {
        internal SCH() {
        }
        /// <summary>
        /// Gets all counters.
        /// </summary>
        private void R() {
            uint length = 0u;
            // The first call passes no buffer and a zero length to learn the size it needs. The
            // code goes on only when that call returns this exact status.
            if (FHH.C(null, null, IntPtr.Zero, ref length, 300u, true) == -2147481646) {
                // The buffer is freed in the finally block, even if the second call throws.
                IntPtr buffer = Marshal.AllocHGlobal((int)length);
                try {
                    FHH.C(null, null, buffer, ref length, 300u, false);
                    Marshal.PtrToStringUni(buffer);
                } finally {
                    if (buffer != IntPtr.Zero) {
                        Marshal.FreeHGlobal(buffer);
                    }
                }
            }
        }
        /// <summary>
        /// Splits a pm-sz block into individual strings.
        /// </summary>
        /// <param name="counters">The pm-sz block to be split.</param>
        /// <param name="length">The length of the block, in bytes.</param>
        /// <returns>An <see cref="T:System.Collections.Generic.IList`1"/> containing the strings from the block.</returns>
        private static IList<string> W(IntPtr counters, int length) {
            List<string> stringList = new List<string>();
            IntPtr current = counters;
            IntPtr end = counters + length;
            // The block holds UTF-16 strings, each ending in a null, so each step advances (length
            // + 1) * 2 bytes. For example, "abc" moves 8 bytes. An empty string ends the list, and
            // so does reaching the end of the block.
            while ((long)current < (long)end) {
                string value = Marshal.PtrToStringUni(current);
                if (value.Length <= 0) {
                    break;
                }
                current = current + (value.Length + 1) * 2;
                stringList.Add(value);
            }
            return stringList;
        }
    }
}
