/*
 * Holds two static shared tables: string keys to integer indexes, and raw bytes.
 */
#pragma warning disable 1591

namespace Magnifier {
    internal sealed class LookupTables {
        
        internal static System.Collections.Generic.Dictionary<string, int> KeyIndexes;
        
        internal static byte[] DataBytes;
    }
}
