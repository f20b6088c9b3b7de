/*
 * Collection class categories, Normal 0 to String 5, same order as the serialized form.
 */
namespace GaltaVan.Profiler.Memory
{
    public enum CollectionClassType
    {
		Normal, 

		Any,

		Array,

		ValueTypeArray,

		ReferenceArray,

		String
    }
}
