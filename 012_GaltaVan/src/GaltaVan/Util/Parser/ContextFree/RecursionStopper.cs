namespace GaltaVan.Util.Parser.ContextFree
{
	/// <summary> Used by various rules to abort the current
	/// alt in the current production (pop current PDA stack).
	/// Used currently to avoid infinite left recursion
	/// and to avoid a reentrant call to a rule by the
	/// same instance in the same grammar with the same input.
	/// </summary>
	internal class RecursionStopper
	{

		/// <summary>
		/// Set once and never cleared; a new instance is needed to track another attempt.
		/// </summary>
		private bool pendingRecursion=false;

		internal void markRecursion()
		{
			pendingRecursion=true;
		}

		internal bool didRecurse()
		{
			return pendingRecursion;
		}
	}
}
