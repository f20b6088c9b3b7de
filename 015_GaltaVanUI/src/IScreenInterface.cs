/*
 * Drawing surface abstraction: invalidate all or a float rectangle, force an update, scroll a
 * region, create drawing and measuring graphics, and report whether it is initialized.
 */
namespace GaltaVan.UI
{
	public interface IScreenInterface
	{
		void Invalidate();
		void Invalidate(float left, float top, float width, float height);
		void Update();
		void Scroll(int dx, int dy, System.Drawing.Rectangle scrollRect,
					System.Drawing.Rectangle clipRect);
		GaltaVan.Drawing.HybridGraphics CreateGraphics();
		GaltaVan.Drawing.HybridGraphics CreateMetricsGraphics();
		bool isInitialized();
	}
}
