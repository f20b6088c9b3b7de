/*
 * Declares one native function that fills two caller-supplied wide-character string buffers and
 * returns three integer outputs; the private constructor prevents instances.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace GaltaVan.ExIstEd {
    internal sealed class CLR {
        [DllImport("ProfilerCallBack", EntryPoint = "GetRegName")]
        internal extern static bool GetRegName(
            [MarshalAs(UnmanagedType.LPWStr)]StringBuilder GuId,
            [MarshalAs(UnmanagedType.LPWStr)]StringBuilder Name,
            out int ContainsNet,
            out int UsesProfilingAPI,
            out int Lm);

        private CLR() {
        }
    }
}
