using GaltaVan.Util;

namespace GaltaVan.Util.Parser.ContextFree {
	/// <summary>
	/// Abstract base class of those concepts that are implemented by primitives.
	/// </summary>
	public abstract class PrimitiveConcept : Concept {
		/// <summary>
    /// Protected constructor for subclasses, defining this class abstract.
		/// </summary>
    protected PrimitiveConcept() {}
	}

}
