/*
 * Two byte values, First and Second, carried together as one struct.
 */
namespace A {
    internal struct BytePair {
        internal byte First;
        internal byte Second;        
    }
}
