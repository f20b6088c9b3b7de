/*
 * Notified with the new type name first and the old one second.
 */
namespace A {
    internal delegate void TypeNameChangedHandler(GaltaVan.Metadata.Managed.TypeName newTypeName, GaltaVan.Metadata.Managed.TypeName oldTypeName);
}
