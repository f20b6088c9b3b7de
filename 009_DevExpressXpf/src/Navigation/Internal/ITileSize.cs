/*
 * A provider maps each TileSize value to a Size; an owner also gets size-change callbacks.
 */
using System.Windows;

namespace DevExpress.Xpf.Navigation.Internal
{
	public interface ITileSizeManagerOwner : ITileSizeProvider
	{
		void OnSizeChanged();
	}

	public interface ITileSizeProvider
	{
		Size GetSize(TileSize tileSize);
	}

	public enum TileSize { Default, Auto, Small, Medium, Wide }
}
