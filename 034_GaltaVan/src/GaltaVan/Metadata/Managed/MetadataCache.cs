/*
 * Interns assembly names, name strings, versions, public key token arrays and index parameter
 * lists while caching is switched on. Callers bracket work with EnableCache and DisableCache,
 * which keep a shared counter. While that counter is nonzero, each GetCached method passes its
 * input to the matching CachedLazy indexer and returns the result; otherwise it returns the input
 * unchanged. One lock guards the counter and every cache access. The nested comparers decide which
 * inputs count as equal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace GaltaVan.Metadata.Managed
{
    internal static partial class MetadataCache
    {
        /// <summary>
        /// Number of EnableCache calls not yet matched by DisableCache; every GetCached method
        /// checks it against zero.
        /// </summary>
        static int cacheEnableCount;
        /// <summary>
        /// Keyed by FullName through AssemblyNameComparer, so separate AssemblyName instances with
        /// the same full name match.
        /// </summary>
        static CachedLazy<AssemblyName> nameCache = new CachedLazy<AssemblyName>(new AssemblyNameComparer());
        static CachedLazy<string> nameStringCache = new CachedLazy<string>(null);
        static CachedLazy<Version> versionCache = new CachedLazy<Version>(null);
        /// <summary>
        /// Arrays compare by reference by default, so ArrayComparer is needed to match token arrays
        /// element by element.
        /// </summary>
        static CachedLazy<byte[]> pkTokenCache = new CachedLazy<byte[]>(new ArrayComparer<byte>());
        static CachedLazy<ReadOnlyCollection<ManagedParameter>> indexParametersCache = new CachedLazy<ReadOnlyCollection<ManagedParameter>>(new IndexParametersComparer());
        static object syncRoot = new object();
        internal static void EnableCache()
        {
            lock (syncRoot) cacheEnableCount++;
        }
        /// <summary>
        /// Clears only when the count returns to zero, so nested pairs keep entries until the
        /// outermost pair ends: Enable, Enable, Disable leaves the count at 1 and the entries kept,
        /// and a second Disable clears all five caches.
        /// </summary>
        internal static void DisableCache()
        {
            lock (syncRoot)
            {
                cacheEnableCount--;
                if (cacheEnableCount == 0)
                {
                    nameCache.Clear();
                    nameStringCache.Clear();
                    versionCache.Clear();
                    indexParametersCache.Clear();
                    pkTokenCache.Clear();
                }
            }
        }
        internal static AssemblyName GetCachedName(AssemblyName name)
        {
            // Reads the counter and touches the cache under the same lock, so a concurrent
            // DisableCache cannot clear the cache partway through a lookup.
            lock (syncRoot) return cacheEnableCount != 0 ? nameCache[name] : name;
        }
        internal static Version GetCachedVersion(Version version)
        {
            lock (syncRoot) return cacheEnableCount != 0 ? versionCache[version] : version;
        }
        internal static string GetCachedNameString(string name)
        {
            lock (syncRoot) return cacheEnableCount != 0 ? nameStringCache[name] : name;
        }
        internal static byte[] GetCachedPkToken(byte[] pkToken)
        {
            lock (syncRoot) return cacheEnableCount != 0 ? pkTokenCache[pkToken] : pkToken;
        }
        internal static ReadOnlyCollection<ManagedParameter> GetCachedIndexParameters(ReadOnlyCollection<ManagedParameter> indexParameters)
        {
            lock (syncRoot) return cacheEnableCount != 0 ? indexParametersCache[indexParameters] : indexParameters;
        }
        sealed class AssemblyNameComparer : IEqualityComparer<AssemblyName>
        {
            /// <summary>
            /// Two nulls are equal, while null and non-null are not.
            /// </summary>
            public bool Equals(AssemblyName x, AssemblyName y)
            {
                if (x == null) return y == null;
                if (y == null) return false;
                return x.FullName == y.FullName;
            }
            public int GetHashCode(AssemblyName obj)
            {
                if (obj == null) return 0;
                return obj.FullName.GetHashCode();
            }
        }
        /// <summary>
        /// Two lists match when they have the same length and each position holds either two nulls
        /// or two parameters whose ParameterType is the same object. No other parameter data is
        /// compared.
        /// </summary>
        sealed class IndexParametersComparer : IEqualityComparer<ReadOnlyCollection<ManagedParameter>>
        {
            public bool Equals(ReadOnlyCollection<ManagedParameter> x, ReadOnlyCollection<ManagedParameter> y)
            {
                if (x == null) return y == null;
                if (y == null) return false;
                int xLength = x.Count;

                if (xLength == y.Count)
                {
                    for (int i = 0; i < xLength; i++)
                    {
                        ManagedParameter xParam = x[i];
                        ManagedParameter yParam = y[i];
                        if (xParam == null)
                        {
                            if (yParam != null) return false;
                        }
                        else
                        {
                            if (yParam == null) return false;
                            if (!ReferenceEquals(xParam.ParameterType, yParam.ParameterType)) return false;
                        }
                    }
                    return true;
                }
                return false;
            }

            public int GetHashCode(ReadOnlyCollection<ManagedParameter> obj)
            {
                if (obj == null) return 0;
                // Starts from the count and adds each type's hash. Equal lists hold the same type
                // objects, so they hash alike. For example, two parameters whose type hashes are
                // 10 and 20 give 2 + 10 + 20 = 32.
                int hashCode = obj.Count;
                for (int length = obj.Count, i = 0; i < length; i++)
                {
                    ManagedParameter param = obj[i];
                    hashCode += param != null ? param.ParameterType.GetHashCode() : 0;
                }

                return hashCode;
            }
        }
        partial class ArrayComparer<T> : IEqualityComparer<T[]> where T : IEquatable<T>
        {
            public bool Equals(T[] x, T[] y)
            {
                if (x == null) return y == null;
                if (y == null) return false;

                // A length mismatch ends the check before any element is read.
                if (x.Length != y.Length) return false;

                for (int i = 0; i < x.Length; i++)
                {
                    if (!x[i].Equals(y[i])) return false;
                }
                return true;
            }

            public int GetHashCode(T[] obj)
            {
                if (obj == null) return 0;
                int hashCode = obj.Length;
                for (int i = 0; i < obj.Length; i++)
                {
                    // Multiplying by 31 makes the hash depend on element order. For the byte array
                    // {1, 2}, the hash starts at 2, then becomes 2*31+1 = 63, then 63*31+2 = 1955.
                    hashCode = hashCode * 31 + obj[i].GetHashCode();
                }
                return hashCode;
            }
        }
    }
}
