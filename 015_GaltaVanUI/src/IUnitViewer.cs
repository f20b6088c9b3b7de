/*
 * Receives a unit string and a prefix string separately.
 */
namespace GaltaVan.UI
{
	public interface IUnitViewer
	{
		void SetUnit(string unitStr);

		void SetPrefix(string prefixStr);
	}
}
