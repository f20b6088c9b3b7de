/*
 * Receives mouse move, button down and button up events as FloatMouseEventArgs.
 */
namespace GaltaVan.UI
{
	public interface IMouseCapturer
	{
		void OnMouseMove(FloatMouseEventArgs e);

		void OnMouseDown(FloatMouseEventArgs e);

		void OnMouseUp(FloatMouseEventArgs e);
	}
}
