/*
 * Wraps the Windows uxtheme API to draw themed header items and to read theme colors and sizes. A
 * static flag records whether visual styles apply to controls; it is computed in the static
 * constructor and again by ThemeChanged. Theme handles are opened lazily for each class name and
 * cached in a shared Hashtable until ClearThemes closes them. The drawing helpers map
 * UIElementState to header states, optionally fill the theme background region with a brush, draw
 * the theme through the native device context, and return the content rectangle.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using System.Drawing.Drawing2D;
using GaltaVan.WinInterop;
using static GaltaVan.WinInterop.UxTheme;
using GaltaVan.WinInterop.Gdi;
using UnsafeNativeMethods = GaltaVan.WinInterop.UxTheme;

namespace GaltaVan.UI
{
	public class ThemePaint
	{
		private const int STAP_ALLOW_CONTROLS = 2;
		private const int HP_HEADERITEM = 1;
		private const int HP_HEADERITEMLEFT = 2;
		private const int HIS_NORMAL = 1;
		private const int HIS_HOT = 2;
		private const int HIS_PRESSED = 3;
		private const int TS_FALSE = 0;
		private const int TS_TRUE = 1;

		private static bool themesEnabled;

		private static System.Collections.Hashtable themes;
		static ThemePaint()
		{
			themes = new System.Collections.Hashtable();
			CheckThemesEnabled();
		}

		public ThemePaint(Control control)
		{

		}

		/// <summary>
		/// Systems at version 5.0 or lower report no themes. Calling IsThemeActive first means a
		/// failure to reach the native API leaves themesEnabled false instead of throwing.
		/// </summary>
		protected static void CheckThemesEnabled()
		{
			try
			{
				// Check Operating system version...
				if (Environment.OSVersion.Version.Major < 5 ||
					(Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 0))
				{
					themesEnabled = false;
					return;
				}

				UnsafeNativeMethods.IsThemeActive();
			}
			catch
			{
				themesEnabled = false;
				return;
			}


			// Themes count as enabled only when the application is themed and its theme properties
			// allow themed controls.
			if (UnsafeNativeMethods.IsAppThemed() && (UnsafeNativeMethods.GetThemeAppProperties() & STAP_ALLOW_CONTROLS) != 0)
				themesEnabled = true;
			else
				themesEnabled = false;
		}

		public static bool IsApplicationThemed
		{
			get { return themesEnabled; }
		}

		public static bool ThemesEnabled
		{
			get { return themesEnabled; }
		}


		public static Color GetTabFillColor(TabThemeParts partId)
		{
			IntPtr hTheme = GetTheme("tab");
			int color = 0;
			if (hTheme != IntPtr.Zero)
			{
				UnsafeNativeMethods.GetThemeColor(hTheme, (int)partId, 0,
					TMT_FILLCOLOR, out color);
			}

			// Theme colors arrive as COLORREF with red in the low byte: 0x00336699 gives R 0x99, G
			// 0x66, B 0x33. With no theme handle, color stays 0, which gives black.
			return Color.FromArgb(color & 0xFF, (color >> 8) & 0xFF, (color >> 16) & 0xFF);
		}



		public static IntPtr GetTheme(string name)
		{
			// Returns IntPtr.Zero whenever themes are disabled, so the drawing calls may receive a
			// zero handle.
			if (!themesEnabled)
				return IntPtr.Zero;

			// Each class name is opened once with no window; the cached handle, even a zero one,
			// is reused until ClearThemes runs.
			if (!themes.ContainsKey(name))
				themes[name] = UnsafeNativeMethods.OpenThemeData(IntPtr.Zero, name);
			return (IntPtr)themes[name];
		}

		public static void ThemeChanged()
		{
			// Handles are closed before the flag is recomputed, so the next GetTheme call reopens
			// data for the current theme.
			ClearThemes();
			CheckThemesEnabled();
		}

		public static void ClearThemes()
		{
			// Free all themes
			foreach (IntPtr themeHandle in themes.Values)
			{
				UnsafeNativeMethods.CloseThemeData(themeHandle);
			}

			themes.Clear();
		}

		public static Size GetThemeSize(IntPtr hTheme, bool bestSize)
		{
			SIZE size = new SIZE();
			// The preset 25 by 25 is returned if the call leaves the size untouched.
			size.cx = 25;
			size.cy = 25;

			// Second parameter is a hDC which is only used to scale bitmaps.
			UnsafeNativeMethods.GetThemePartSize(hTheme, IntPtr.Zero,
				3, 1,
				IntPtr.Zero, bestSize ? TS_TRUE : TS_FALSE, ref size);

			return new System.Drawing.Size(size.cx, size.cy);
		}

		private static GaltaVan.Drawing.HybridRegion GetThemeBackgroundRegion(IntPtr theme, Rectangle bounds, int part, int state)
		{
			GaltaVan.Drawing.HybridRegion rgn = null;

			V_RECT rect = new V_RECT(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
			IntPtr rgnHandle = IntPtr.Zero;

			UnsafeNativeMethods.GetThemeBackgroundRegion(theme, IntPtr.Zero, part, state, ref rect, ref rgnHandle);
			// When the theme gives no region, there is nothing to fill and the caller gets null.
			if (rgnHandle == IntPtr.Zero)
				return rgn;

			// Combine mode 1 intersects the theme region with the bounds, clipping it to the
			// rectangle.
			IntPtr hWndRgn = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods.CreateRectRgn(rect.left, rect.top, rect.right, rect.bottom);
			GaltaVan.WinInterop.Gdi.UnsafeNativeMethods.CombineRgn(rgnHandle, rgnHandle, hWndRgn, 1);

			rgn = GaltaVan.Drawing.HybridRegion.FromHrgn(rgnHandle);

			// Both native regions are deleted here; the caller owns only the returned
			// HybridRegion, which DrawTheme disposes.
			GaltaVan.WinInterop.Gdi.UnsafeNativeMethods.DeleteObject(rgnHandle);
			GaltaVan.WinInterop.Gdi.UnsafeNativeMethods.DeleteObject(hWndRgn);

			return rgn;
		}


		private static Rectangle GetThemeContentRect(IntPtr hTheme, IntPtr hDC, Rectangle bounds, int part, int state)
		{
			V_RECT rootRect = new V_RECT(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
			V_RECT cRect = new V_RECT();

			UnsafeNativeMethods.GetThemeBackgroundContentRect(hTheme, hDC, part, state, ref rootRect, ref cRect);

			// Converts edges to a size: left 2, top 3, right 50, bottom 20 gives a 48 by 17
			// rectangle.
			return new Rectangle(cRect.left, cRect.top, cRect.right - cRect.left, cRect.bottom - cRect.top);
		}

		public static Rectangle DrawHeader(GaltaVan.Drawing.HybridGraphics g, Rectangle bounds, UIElementState state, GaltaVan.Drawing.HybridBrush backBrush)
		{
			IntPtr hTheme = GetTheme("header");
			int part = HP_HEADERITEM;
			int uiState;
			// Hover and Active draw as hot, and Selected and Pushed as pressed; Normal, Pulled,
			// HoverSelected and Disabled all draw as normal.
			switch (state)
			{
				case UIElementState.Hover:
				case UIElementState.Active:
					uiState = HIS_HOT;
					break;
				case UIElementState.Selected:
				case UIElementState.Pushed:
					uiState = HIS_PRESSED;
					break;
				default:
					uiState = HIS_NORMAL;
					break;
			}

			return DrawTheme(g, hTheme, bounds, part, uiState, backBrush);
		}

		public static Rectangle DrawHeaderFiller(GaltaVan.Drawing.HybridGraphics g, Rectangle bounds, GaltaVan.Drawing.HybridBrush backBrush)
		{
			IntPtr hTheme = GetTheme("header");

			// The filler uses the left header item part in its normal state.
			int part = HP_HEADERITEMLEFT;
			int uiState = HIS_NORMAL;

			return DrawTheme(g, hTheme, bounds, part, uiState, backBrush);
		}

		private static Rectangle DrawTheme(GaltaVan.Drawing.HybridGraphics g, IntPtr hTheme, Rectangle bounds, int part, int state, GaltaVan.Drawing.HybridBrush backBrush)
		{
			Rectangle rcContent = Rectangle.Empty;

			V_RECT rootRect = new V_RECT(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);

			// The brush fill comes first, so the theme background is drawn over it.
			if (backBrush != null)
			{
				using (GaltaVan.Drawing.HybridRegion bgRgn = GetThemeBackgroundRegion(hTheme, bounds, part, state))
				{
					if (bgRgn != null)
						g.FillRegion(backBrush, bgRgn);
				}
			}


			// The finally block returns the HDC to g even when a native call throws.
			IntPtr hDC = g.GetHdc();
			try
			{
				// The bounds serve as both the drawing rectangle and the clipping rectangle.
				UnsafeNativeMethods.DrawThemeBackground(hTheme, hDC, part, state, ref rootRect, ref rootRect);

				rcContent = GetThemeContentRect(hTheme, hDC, bounds, part, state);
			}
			finally
			{
				g.ReleaseHdc(hDC);
			}

			return rcContent;
		}
	}

}
