/*
 * Collection run states, numbered from None 0 to Cancelled 5.
 */
namespace GaltaVan.Profiler
{
	public enum CollectionState
	{
		None,

		Running,

		Success,

		FatalError,

		RecoverableError,

		Cancelled,
	}
}
