/*
 * Extends IScreenInterface with a RectangleF Invalidate, a float Scroll, and Cursor and
 * MouseCapturer properties; its parameterless Invalidate and Update, and its CreateGraphics,
 * repeat the base signatures, so one public implementation serves both interfaces.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GaltaVan.UI
{
	public interface IScreenInterface2 : IScreenInterface
	{
		void Invalidate();
		void Invalidate(System.Drawing.RectangleF rect);
		void Update();
		void Scroll(float dx, float dy, System.Drawing.RectangleF scrollRect, System.Drawing.RectangleF clipRect);
		GaltaVan.Drawing.HybridGraphics CreateGraphics();
		Cursor Cursor { get; set; }
		IMouseCapturer MouseCapturer { get; set; }

	}
}
