/*
 * Receives the native window handle that has newly gained focus.
 */
using System;

namespace GaltaVan.UI
{
	public interface IFocusTracker
	{
		void NewFocusWindow(IntPtr hWnd);
	}
}
