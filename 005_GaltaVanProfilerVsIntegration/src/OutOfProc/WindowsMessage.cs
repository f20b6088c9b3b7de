/*
 * Converts a WPF interop MSG to and from a form that has only 32-bit int fields, so that 32-bit
 * and 64-bit processes serialize it the same way. Through OutOfProcParameter, hwnd is narrowed and
 * widened as signed, while wParam and lParam are handled as unsigned. The remaining fields are
 * copied directly.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Interop;
using GaltaVan.Profiler.VsIntegration.OutOfProc;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    /// <summary>
    /// Serializable data struct with same layout as MSG
    /// </summary>
    [DataContract]
    public struct WindowsMessage
    {
        public WindowsMessage(MSG msg)
        {
            hwnd = OutOfProcParameter.NarrowSigned(msg.hwnd);
            message = msg.message;
            // Only the low 32 bits survive, so a 64-bit value of 0x100000005 arrives as 5.
            wParam = OutOfProcParameter.NarrowUnsigned(msg.wParam);
            lParam = OutOfProcParameter.NarrowUnsigned(msg.lParam);
            time = msg.time;
            pt_x = msg.pt_x;
            pt_y = msg.pt_y;
        }

        public MSG ToMSG()
        {
            return new MSG
                {
                    hwnd = OutOfProcParameter.WidenSigned(hwnd),
                    message = message,
                    wParam = OutOfProcParameter.WidenUnsigned(wParam),
                    lParam = OutOfProcParameter.WidenUnsigned(lParam),
                    time = time,
                    pt_x = pt_x,
                    pt_y = pt_y
                };
        }

        [DataMember]
        public int hwnd;

        [DataMember]
        public int message;

        [DataMember]
        public int wParam;

        [DataMember]
        public int lParam;

        [DataMember]
        public int time;

        [DataMember]
        public int pt_x;

        [DataMember]
        public int pt_y;
    }
}
