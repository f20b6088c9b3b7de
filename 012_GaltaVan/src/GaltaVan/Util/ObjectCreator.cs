/*
 * Declares a delegate and an interface for creating new object instances.
 */
namespace GaltaVan.Util
{
	public delegate object CreateObjectHandler();

	public interface IObjectCreator
	{
		object newInstance();
	}
}
