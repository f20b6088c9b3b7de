/*
 * Declares P/Invoke entry points into uxtheme.dll for querying and drawing with the current visual
 * style, together with the part, state and property numbers those calls take. A caller opens a
 * theme handle with OpenThemeData for a window and class list, passes it with part and state IDs
 * to the drawing and measuring functions, and releases it with CloseThemeData. The class holds
 * only static declarations and cannot be instantiated.
 */
namespace GaltaVan.WinInterop
{
	using System;
	using System.Runtime.InteropServices;
	using GaltaVan.WinInterop;
	using GaltaVan.WinInterop.Gdi;
	/// <summary>
	/// Skips the runtime's per-call security stack walk for these native calls.
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal sealed class UxTheme
	{
		/// <summary>
		/// Bit flags for SetThemeAppProperties, combined with bitwise OR.
		/// </summary>
		internal const int STAP_ALLOW_NONCLIENT  = 1;
		internal const int STAP_ALLOW_CONTROLS = 2;
		internal const int STAP_ALLOW_WEBCONTENT = 4;
		/// <summary>
		/// Part IDs of the header theme class; the HIS, HILS, HIRS and HSAS groups below are the
		/// states of the item, left, right and sort-arrow parts, in that order.
		/// </summary>
		internal const int HP_HEADERITEM =1;
		internal const int HP_HEADERITEMLEFT =2;
		internal const int HP_HEADERITEMRIGHT =3;
		internal const int HP_HEADERSORTARROW =4;
		internal const int HIS_NORMAL=1;
		internal const int HIS_HOT=2;
		internal const int HIS_PRESSED=3;
		internal const int HILS_NORMAL=1;
		internal const int HILS_HOT=2;
		internal const int HILS_PRESSED=3;
		internal const int HIRS_NORMAL=1;
		internal const int HIRS_HOT=2;
		internal const int HIRS_PRESSED=3;
		internal const int HSAS_SORTEDUP=1;
		internal const int HSAS_SORTEDDOWN=2;
		/// <summary>
		/// Property ID passed to GetThemeColor to read a part's fill color.
		/// </summary>
		internal const int TMT_FILLCOLOR=3802;
		[DllImport("uxtheme.dll")]
		public static extern int GetThemeAppProperties();
		[DllImport("uxtheme.dll")]
		internal static extern bool IsAppThemed();
		[DllImport("uxtheme.dll")]
		internal static extern void SetThemeAppProperties(int dwFlags);
		[DllImport("uxtheme.dll")]
		internal static extern void DrawThemeBackground(IntPtr hTheme, IntPtr hdc,int iPartId, int iStateId, ref V_RECT rect, ref V_RECT clipRect);
		[DllImport("uxtheme.dll")]
		internal static extern IntPtr DrawThemeText(IntPtr hTheme,IntPtr hdc,int iPartId,int iStateId,[MarshalAs(UnmanagedType.LPTStr)] string text,int iCharCount,int dwTextFlags, int dwTextFlags2,ref V_RECT rect);
		[DllImport("uxtheme.dll")]
		internal static extern IntPtr GetThemeTextExtent( IntPtr hTheme, IntPtr hdc, int iPartId, int iStateId, [MarshalAs(UnmanagedType.LPTStr)] string text, int iCharCount, int dwTextFlags, ref V_RECT boundingRect,ref V_RECT extentRect);
		[DllImport("uxtheme.dll")]
		internal static extern IntPtr GetThemeBackgroundContentRect( IntPtr hTheme, IntPtr hdc, int iPartId, int iStateId, ref V_RECT boundingRect,ref V_RECT contentRect);
		[DllImport("uxtheme.dll")]
		internal static extern IntPtr GetThemeBackgroundExtent( IntPtr hTheme, IntPtr hdc, int iPartId, int iStateId, ref V_RECT contentRect, ref V_RECT ExtentRect);
		[DllImport("uxtheme.dll")]
		internal static extern int GetThemeBackgroundRegion(IntPtr hTheme,IntPtr hdc,int iPartId, int iStateId,ref V_RECT rect, ref IntPtr region);
		[DllImport("uxtheme.dll")]
		internal static extern IntPtr OpenThemeData(IntPtr hwnd,[MarshalAs(UnmanagedType.LPTStr)] string pszClassList);
		[DllImport("uxtheme.dll")]
		internal static extern IntPtr CloseThemeData(IntPtr hTheme);
		[DllImport("uxtheme.dll")]
		internal static extern bool IsThemeActive();
		[DllImport("uxtheme.dll")]
		internal static extern IntPtr GetWindowTheme(IntPtr hwnd);
		[DllImport("uxtheme.dll")]
		internal static extern IntPtr GetThemePartSize( IntPtr hTheme, IntPtr hdc, int iPartId, int iStateId, IntPtr rect, int eSize, ref SIZE size);
		/// <summary>
		/// Writes the color into pColor as an integer and returns a status code.
		/// </summary>
		[DllImport("uxtheme.dll")]
		internal static extern int GetThemeColor( IntPtr hTheme, int iPartId, int iStateId, int iPropId, out int pColor);
		[DllImport("uxtheme.dll")]
		internal static extern IntPtr DrawThemeBorder( IntPtr hTheme, IntPtr hdc, int iStateId, ref V_RECT pRect);
		[DllImport("uxtheme.dll")]
		internal static extern IntPtr DrawThemeEdge( IntPtr hTheme, IntPtr hdc, int iPartId, int iStateId, ref V_RECT pRect, int uEdge, int uFlags, ref V_RECT pContentRect);
		private UxTheme()
		{
		}
	}
}
