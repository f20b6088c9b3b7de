/*
 * Tests call stacks one at a time through Matches, with a separate Reset operation.
 */
namespace A {
	using GaltaVan.Profiler;
	internal interface ICallStackFilter {
		bool Matches(CallStack callStack);
		void Reset();
	}
}
