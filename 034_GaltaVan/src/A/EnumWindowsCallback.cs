/*
 * Window enumeration callback shape: a window handle, caller data, and a Boolean result.
 */
using System;

namespace A {
    internal delegate Boolean EnumWindowsCallback(IntPtr hWnd, IntPtr lParam);
}
