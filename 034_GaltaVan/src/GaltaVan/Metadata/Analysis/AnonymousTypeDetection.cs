/*
 * Classifies managed types by name: both checks need a name starting with "<" and the type's own
 * compiler-generated flag, then look for a marker substring.
 */
using System;
using System.Linq;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Metadata.Analysis
{
    internal static class AnonymousTypeDetection
    {
        internal static bool IsAnonymousType(ManagedType type)
        {
            return IsCompilerGenerated(type) && type.IsCompilerGenerated && (type.Name.Contains("DisplayClass") || type.Name.Contains("AnonStorey"));
        }

        internal static bool IsAnonymousMethodType(ManagedType type)
        {
            return IsCompilerGenerated(type) && type.IsCompilerGenerated && type.Name.Contains("d__");
        }

        internal static bool IsCompilerGenerated(ManagedType type)
        {
            // Ordinal comparison, so the current culture cannot change the result.
            return type.Name.StartsWith("<", System.StringComparison.Ordinal);
        }
    }
}
