/*
 * Named values for the focus, keyboard and left, right and middle mouse-button messages.
 */
namespace GaltaVan.UI
{
	/// <summary>
	/// Win32 window message identifiers, as seen in Message.Msg.
	/// </summary>
	internal static class WindowsMessageConstants
	{
		internal const int WM_SETFOCUS = 0x0007;
		/// <summary>
		/// Each release message is its press message plus one, as in WM_KEYDOWN 0x0100 and WM_KEYUP
		/// 0x0101; the three button pairs below follow the same rule.
		/// </summary>
		internal const int WM_KEYDOWN = 0x0100;
		internal const int WM_KEYUP = 0x0101;
		internal const int WM_LBUTTONDOWN = 0x0201;
		internal const int WM_LBUTTONUP = 0x0202;
		internal const int WM_RBUTTONDOWN = 0x0204;
		internal const int WM_RBUTTONUP = 0x0205;
		internal const int WM_MBUTTONDOWN = 0x0207;
		internal const int WM_MBUTTONUP = 0x0208;
	}
}
