/*
 * Declares an empty internal class whose only member is a parameterless constructor.
 */
namespace A
{
    internal class InternalMarker
    {
        public InternalMarker()
        {
        }
    }
}
