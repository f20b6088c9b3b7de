/*
 * Exposes a read-only CallStackId for whatever object implements it.
 */
namespace A {
	using GaltaVan.Profiler;
	internal interface ICallStackIdProvider {
		CallStackId CallStackId { get; }
	}
}
