/*
 * Delegate that builds a value of type T from a given one.
 */
using System.Runtime.CompilerServices;
using GaltaVan.Diagnostics;

namespace GaltaVan.Internal.Collections
{
    public delegate T KeyCreator<T>(T workKey);
}
