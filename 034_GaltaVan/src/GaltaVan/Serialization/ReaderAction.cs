using System.Linq;

namespace GaltaVan.Serialization
{
	/// <summary>
	/// Method that takes a single hiearchical reader as an parameter and has no return value.
	/// </summary>
	/// <param name="reader">The reader that the method should read from.</param>
	public delegate void ReaderAction(HierarchicalReader reader);
}
