// Stand-in for Ninject's Ninject.Activation and Ninject.Activation.Blocks namespaces, which the project names in using directives only.
namespace Ninject.Activation
{
    internal static class NamespaceMarker { }
}

namespace Ninject.Activation.Blocks
{
    internal static class NamespaceMarker { }
}
