/*
 * Subclasses decide how a managed type's nested name is written.
 */
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Metadata
{
    public abstract class SyntaxProvider
    {
        public abstract string GetNestedName(ManagedType type);
    }
}
